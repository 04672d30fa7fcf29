using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SplashTests
{
	static FlashMovieClip Clip(string name)
	{
		return Host.Objects().First(g => g.name == name).GetComponent<FlashMovieClip>();
	}

	// Job 3: splash (first-time delay, then idle), cross-promotion banner, Play down/up, outro, jump to scene_020.
	[Fact]
	public void PlayGoesFromTheSplashToBuildBoat()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "splash-" + Guid.NewGuid());
			Game.Start("scene_010_Splash");
			Game.Command("wait 1");
			Assert.False(Clip("mc_splashAnim").isPlaying);
			Game.Command("wait 5");
			Assert.Equal("idle", Clip("mc_splashAnim").curPlayingSequenceName);
			Assert.Contains("Analytics: session started", output.ToString());
			Assert.Contains("tap mc_btnMoreApps", Game.Look());

			Game.Command("press 512 184");
			Assert.Equal("down", Clip("mc_play").curPlayingSequenceName);
			Game.Command("release");
			Assert.Equal("up", Clip("mc_play").curPlayingSequenceName);
			Assert.Equal("end", Clip("mc_splashAnim").curPlayingSequenceName);
			Game.Command("wait 3");
			Assert.Contains("Loaded level: scene_020_BuildBoat", output.ToString());
		}
		finally
		{
			Console.SetOut(console);
		}
	}
}
