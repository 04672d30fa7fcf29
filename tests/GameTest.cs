using System;
using System.IO;
using System.Linq;
using UnityEngine;

// What the tests of the levels share: the console read as the player's output, a fresh folder for saved
// data, a player's input commands, and the level's objects by name.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// Kept so Dispose can put the console back for later tests once this one has captured it.
	/// </summary>
	readonly TextWriter stdout = Console.Out;
	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// A fresh folder per test keeps one test's saved data from being read by another.
	/// </summary>
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Console.SetOut(output);
		Host.PersistentDataPath = dir;
		Directory.CreateDirectory(dir);
	}

	public virtual void Dispose()
	{
		Console.SetOut(stdout);
		// A file still held open must not fail an otherwise passing test.
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	protected string Out => output.ToString();

	protected static void Do(params string[] commands)
	{
		foreach (string c in commands)
			Game.Command(c);
	}

	/// <summary>
	/// First throws if no object has this name.
	/// </summary>
	protected static GameObject G(string name) => Host.Objects().First(g => g.name == name);
	protected static FlashMovieClip Clip(string name) => G(name).GetComponent<FlashMovieClip>();
}
