// The start: launches the scene, then runs the commands read from standard input until it ends or the game quits.
using System;
using UnityEngine;

var game = new Game();
Console.WriteLine(game.Status());
string line;
while (!Application.quit && (line = Console.ReadLine()) != null)
{
	game.Command(line);
	Console.WriteLine(game.Status());
}
