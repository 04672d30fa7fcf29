using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 6-11 driven through the example's levels as a player would (see example/Levels/Scene040..080.cs for the layout).
[Collection("engine")]
public class FarmLevelTests : IDisposable
{
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	public FarmLevelTests()
	{
		Console.SetOut(output);
		Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
	}

	public void Dispose()
	{
		Console.SetOut(console);
	}

	static void Play(params string[] commands)
	{
		foreach (string c in commands)
			Game.Command(c);
	}

	static GameObject Find(string name)
	{
		return Host.Objects().First(g => g.name == name);
	}

	static FlashMovieClip Clip(string name)
	{
		return Find(name).GetComponent<FlashMovieClip>();
	}

	// Presses on the pile, drags to (x, y) and lets go.
	static void Offload(float x, float y)
	{
		Play("press 170 220", "drag " + x + " " + y, "release");
	}

	static void TapAllGroceries()
	{
		Game.Start("scene_070_PickupGroceries");
		Play("wait 3.5");
		for (int i = 0; i < 6; i++)
			Play("click " + (120 + 110 * i) + " 560");
	}

	[Fact]
	public void PickupHay_SevenBalesThenCraneWithMusicKept()
	{
		Game.Start("scene_040_PickupHay");
		Play("wait 12");
		Assert.Equal("gameplay", Clip("mc_anim").curPlayingSequenceName);
		Assert.Equal("crossfade", Clip("mc_fader").curPlayingSequenceName);
		Play("press 100 180", "drag 880 480", "release");
		Assert.False(Find("mc_bale1").activeSelf);
		Assert.Equal("1", Clip("mc_anim").currentFrameLabel);
		for (int i = 1; i < 7; i++)
			Play("click " + (100 + 110 * i) + " 180", "wait 1");
		Assert.Contains("Sound: play snd_hay_land", output.ToString());
		Play("wait 6");
		Assert.Contains("Loaded level: scene_050_Crane", output.ToString());
		Assert.True(Find("snd_music_hay").GetComponent<AudioSource>().isPlaying);
		Main.main.JumpToScene("scene_060_TractorTransport");
		Play("wait 8");
		Assert.Contains("Sound: stop snd_music_hay", output.ToString());
	}

	[Fact]
	public void Tractor_HoldingGoesFastThenJumpsToGroceries()
	{
		Game.Start("scene_060_TractorTransport");
		Play("wait 3.5");
		Transform near = Find("mc_landscapeNear").transform, wheel = Find("pivotWheelBack").transform;
		float x = near.position.x;
		Play("wait 1");
		Assert.InRange(x - near.position.x, 150, 170);
		Assert.NotEqual(Quaternion.identity, wheel.rotation);
		Play("press 620 260");
		Assert.Equal("tractor_fast", Clip("mc_tractorside").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_tractor_fast", output.ToString());
		x = near.position.x;
		Play("wait 1");
		Assert.InRange(x - near.position.x, 600, 680);
		Play("wait 22");
		Assert.Contains("Sound: play snd_tractor_stop", output.ToString());
		Assert.Contains("Loaded level: scene_070_PickupGroceries", output.ToString());
	}

	[Fact]
	public void Groceries_SixTapsFillTheWagonThenOffload()
	{
		TapAllGroceries();
		Assert.Equal(6, output.ToString().Split("Sound: play snd_item_fly").Length - 1);
		Play("wait 1.2");
		Assert.Equal("wagon_full", Clip("mc_wagon").curPlayingSequenceName);
		Play("wait 6");
		Assert.Contains("Loaded level: scene_080_OffloadGroceries", output.ToString());
	}

	[Fact]
	public void Offload_PileOneThenFruitStandThenIceCream()
	{
		Game.Start("scene_080_OffloadGroceries");
		Play("wait 3.5");
		float[] xy = { 420, 560, 560, 560, 700, 560, 420, 420, 560, 420, 700, 420 };
		for (int i = 0; i < 6; i++)
			Offload(xy[2 * i] + 20, xy[2 * i + 1] - 20);
		Assert.Equal(new Vector3(700, 420, 0), Find("mc_eggs").transform.position);
		Assert.Equal("bunke_02", Clip("mc_anim").curPlayingSequenceName);
		Play("wait 2.5");
		Assert.True(Find("mc_fruitstand").activeSelf);
		Offload(830, 330);
		Offload(930, 330);
		Assert.Equal("gameplay_slut", Clip("mc_anim").curPlayingSequenceName);
		Play("wait 2");
		Assert.False(Find("mc_milk").activeSelf);
		Play("wait 16");
		Assert.Contains("Loaded level: scene_090_IceCream", output.ToString());
	}

	[Fact]
	public void ClickToAnimate_CowPlaysThenResumesItsLoop()
	{
		Game.Start("scene_040_PickupHay");
		Play("wait 12", "click 150 600");
		FlashMovieClip cow = Clip("mc_cow");
		Assert.Equal("click", cow.curPlayingSequenceName);
		Assert.Contains("Sound: play snd_moo", output.ToString());
		Play("wait 1.5");
		Assert.Equal("idle", cow.curPlayingSequenceName);
		Assert.True(cow.isPlaying && cow.loop);
	}

	[Fact]
	public void Confetti_FallsAndAnimatesInTheOutroThenResets()
	{
		TapAllGroceries();
		Assert.False(Find("mc_confetti").activeInHierarchy);
		Play("wait 2");
		Confetti c = Find("mc_confetti").GetComponent<Confetti>();
		Assert.True(c.gameObject.activeInHierarchy);
		Assert.Equal(20, c.allConf.Count);
		Assert.All(c.allConf, f => Assert.True(f.isPlaying));
		float y = c.allConf[5].transform.position.y;
		Play("wait 0.5");
		Assert.True(c.allConf[5].transform.position.y < y - 40);
		c.Reset();
		Assert.All(c.allConf, f => Assert.InRange(f.transform.localPosition.y, 0, 500));
	}

	[Fact]
	public void BaleDroppedAwayFromTheWagonTweensBack()
	{
		Game.Start("scene_040_PickupHay");
		Play("wait 12", "press 210 180", "drag 500 400");
		Assert.Equal(500, Find("mc_bale2").transform.position.x, 1);
		Play("release", "wait 0.5");
		Assert.Equal(new Vector3(210, 180, 0), Find("mc_bale2").transform.position);
		Play("press 210 180", "drag 880 480");
		Assert.False(Find("mc_bale2").activeSelf);
	}

	[Fact]
	public void OffloadDropFartherThan70FromAnAnchorPutsTheGoodBack()
	{
		Game.Start("scene_080_OffloadGroceries");
		Play("wait 3.5");
		Offload(420 + 60, 560 + 40);
		Assert.False(Find("mc_milk").activeSelf);
		Assert.Equal("6", Clip("mc_pile1").curPlayingSequenceName);
		Offload(420 + 40, 560 + 40);
		Assert.True(Find("mc_milk").activeSelf);
		Assert.Equal(new Vector3(420, 560, 0), Find("mc_milk").transform.position);
	}

	[Fact]
	public void GlowHintOnlyAfterTenSecondsWithoutATap()
	{
		Game.Start("scene_070_PickupGroceries");
		FlashMovieClip glow = Clip("mc_glow");
		Play("wait 3", "wait 9");
		Assert.False(glow.isPlaying);
		Play("wait 1.5");
		Assert.Contains(glow.curPlayingSequenceName, new[] { "start", "loop" });
		Play("click 120 560");
		Assert.False(glow.isPlaying);
		Assert.Equal(0, (int)glow.curFrame);
	}
}
