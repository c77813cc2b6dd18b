// Stand-in for the game's ad server: serves the files of this folder over HTTP on 127.0.0.1 only, also when asked as
// a proxy (GET http://adserver.example/...). Run from this folder: dotnet run AdServer.cs -- PORT
#:sdk Microsoft.NET.Sdk.Web
using Microsoft.Extensions.FileProviders;

var app = WebApplication.Create();
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Directory.GetCurrentDirectory()) });
app.Run("http://127.0.0.1:" + args[0]);
