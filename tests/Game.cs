using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the host does: the host's scene, frames of game time, typed commands.</summary>
public static class Game
{
	/// <summary>Starts the game in a data folder (a fresh one when none is given) and lets the loading screen fade.</summary>
	public static string Start(string folder = null)
	{
		// A fresh temp folder for each run keeps one test's save out of the next; passing a folder
		// back in restarts on that save.
		folder = folder ?? Path.Combine(Path.GetTempPath(), "ck-test-" + Guid.NewGuid().ToString("N"));
		SceneBuilder.Build(folder);
		SceneBuilder.Run(2f);
		return folder;
	}

	/// <summary>Types one host command, then runs its frames.</summary>
	public static void Do(string command)
	{
		// Execute returns how much game time the command needs, and Run lets exactly that much
		// pass before the next command.
		SceneBuilder.Run(Program.Execute(command.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
	}

	/// <summary>Main menu -> Play: a new or continued game on the world map.</summary>
	public static void Play()
	{
		Do("tap Screen_MainMenu OnPlay");
		SceneBuilder.Run(2f);
	}

	public static T Find<T>(string name) where T : Component { return Program.Find(name).GetComponent<T>(); }
}
