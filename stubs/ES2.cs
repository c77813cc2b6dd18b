// Stand-in for Easy Save 2: each key is kept as text in a file of its own under save/ in the working directory.
using System;
using System.Globalization;
using System.IO;

public static class ES2
{
	static string PathOf(string key) => Path.Combine("save", key);

	public static void Save<T>(T value, string key)
	{
		Directory.CreateDirectory("save");
		File.WriteAllText(PathOf(key), Convert.ToString(value, CultureInfo.InvariantCulture));
	}

	public static T Load<T>(string key) => (T)Convert.ChangeType(File.ReadAllText(PathOf(key)), typeof(T), CultureInfo.InvariantCulture);

	public static bool Exists(string key) => File.Exists(PathOf(key));
}
