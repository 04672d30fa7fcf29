using System;
using System.IO;
using Xunit;

/// <summary>
/// Tests in one collection never run at once, since they share the console and Host.
/// </summary>
[Collection("engine")]
public class SplashTests : GameTest
{
	// The splash (first-time delay, then idle), cross-promotion banner, Play down/up, outro, jump to scene_020.
	[Fact]
	public void PlayGoesFromTheSplashToBuildBoat()
	{
		Game.Start("scene_010_Splash");
		Game.Command("wait 1");
		// On a first run the splash waits before it starts, so it is still idle after one second.
		Assert.False(Clip("mc_splashAnim").isPlaying);
		Game.Command("wait 5");
		Assert.Equal("idle", Clip("mc_splashAnim").curPlayingSequenceName);
		Assert.Contains("Analytics: session started", Out);
		Assert.Contains("tap mc_btnMoreApps", Game.Look());

		Game.Command("press 512 184");
		Assert.Equal("down", Clip("mc_play").curPlayingSequenceName);
		// Letting go of Play starts the outro, and the load follows about three seconds later.
		Game.Command("release");
		Assert.Equal("up", Clip("mc_play").curPlayingSequenceName);
		Assert.Equal("end", Clip("mc_splashAnim").curPlayingSequenceName);
		Game.Command("wait 3");
		Assert.Contains("Loaded level: scene_020_BuildBoat", Out);

		// The start reading a player's input: a misspelt key or missing or wrong numbers are reported, and it reads on.
		Console.SetIn(new StringReader("key Escap\nclick 5\ndrag a b\nlook\n"));
		// Game.Main reads commands from standard input until the end of the text.
		Game.Main(new[] { "scene_020_BuildBoat" });
		Assert.Contains("Bad command: key Escap", Out);
		Assert.Contains("Bad command: click 5", Out);
		Assert.Contains("Bad command: drag a b", Out);
		Assert.Contains("clip mcAnim", Out);
	}
}
