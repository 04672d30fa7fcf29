/*
 * Plays the farm levels the way a player would. Each test starts a level with Game.Start and sends
 * timed commands (wait, press, drag, release, click) through Do. It then checks clip sequence
 * names, whether objects are active, their positions, and the console lines the game writes, such
 * as "Sound: play …" and "Loaded level: …". Every test shares the "engine" collection, so xUnit
 * never runs any two of them in parallel.
 */
using UnityEngine;
using Xunit;

// The farm levels, click-to-animate and confetti driven through the example's levels as a player would (see example/Levels/Scene040..080.cs for the layout).
[Collection("engine")]
public class FarmLevelTests : GameTest
{
	// Presses on the pile, drags to (x, y) and lets go.
	static void Offload(float x, float y)
	{
		// The pile sits at (170, 220); the drag target is where the good is dropped, and the level
		// decides by distance whether it snaps to an anchor or goes back.
		Do("press 170 220", "drag " + x + " " + y, "release");
	}

	static void TapAllGroceries()
	{
		Game.Start("scene_070_PickupGroceries");
		Do("wait 3.5");
		// The taps run along y 560 at x = 120 + 110·i, which gives 120, 230, 340, 450, 560 and
		// 670: one tap per grocery.
		for (int i = 0; i < 6; i++)
			Do("click " + (120 + 110 * i) + " 560");
	}

	[Fact]
	public void PickupHay_SevenBalesThenCraneWithMusicKept()
	{
		Game.Start("scene_040_PickupHay");
		// Twelve seconds lets the intro end, so the level is in its "gameplay" sequence before any
		// input.
		Do("wait 12");
		Assert.Equal("gameplay", Clip("mc_anim").curPlayingSequenceName);
		Assert.Equal("crossfade", Clip("mc_fader").curPlayingSequenceName);
		// The first bale at (100, 180) is dragged onto the wagon at (880, 480); it hides and
		// mc_anim moves to label "1".
		Do("press 100 180", "drag 880 480", "release");
		Assert.False(G("mc_bale1").activeSelf);
		Assert.Equal("1", Clip("mc_anim").currentFrameLabel);
		// These are bales 2 to 7, tapped at x 210 to 760, one second apart, which makes seven
		// bales counting the dragged one.
		for (int i = 1; i < 7; i++)
			Do("click " + (100 + 110 * i) + " 180", "wait 1");
		Assert.Contains("Sound: play snd_hay_land", Out);
		Do("wait 6");
		Assert.Contains("Loaded level: scene_050_Crane", Out);
		// The hay music carries on into the crane level and only stops once the tractor level has
		// loaded.
		Assert.True(G("snd_music_hay").GetComponent<AudioSource>().isPlaying);
		Main.main.JumpToScene("scene_060_TractorTransport");
		Do("wait 8");
		Assert.Contains("Sound: stop snd_music_hay", Out);
	}

	[Fact]
	public void Tractor_HoldingGoesFastThenJumpsToGroceries()
	{
		Game.Start("scene_060_TractorTransport");
		Do("wait 3.5");
		Transform near = G("mc_landscapeNear").transform, wheel = G("pivotWheelBack").transform;
		float x = near.position.x;
		Do("wait 1");
		// At normal speed the near landscape scrolls about 150 to 170 units in one second.
		Assert.InRange(x - near.position.x, 150, 170);
		Assert.NotEqual(Quaternion.identity, wheel.rotation);
		Do("press 620 260");
		Assert.Equal("tractor_fast", Clip("mc_tractorside").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_tractor_fast", Out);
		x = near.position.x;
		Do("wait 1");
		// While the press is held it scrolls about 600 to 680 units a second, roughly four times
		// as fast.
		Assert.InRange(x - near.position.x, 600, 680);
		Do("wait 22");
		Assert.Contains("Sound: play snd_tractor_stop", Out);
		Assert.Contains("Loaded level: scene_070_PickupGroceries", Out);
	}

	[Fact]
	public void Groceries_SixTapsFillTheWagonThenOffload()
	{
		TapAllGroceries();
		// Splitting on the text and subtracting one counts how often it occurs, so exactly six fly
		// sounds are expected.
		Assert.Equal(6, Out.Split("Sound: play snd_item_fly").Length - 1);
		Do("wait 1.2");
		Assert.Equal("wagon_full", Clip("mc_wagon").curPlayingSequenceName);
		Do("wait 6");
		Assert.Contains("Loaded level: scene_080_OffloadGroceries", Out);
	}

	[Fact]
	public void Offload_PileOneThenFruitStandThenIceCream()
	{
		Game.Start("scene_080_OffloadGroceries");
		Do("wait 3.5");
		// These are six anchor (x, y) pairs: (420,560), (560,560), (700,560), (420,420),
		// (560,420), (700,420).
		float[] xy = { 420, 560, 560, 560, 700, 560, 420, 420, 560, 420, 700, 420 };
		for (int i = 0; i < 6; i++)
			Offload(xy[2 * i] + 20, xy[2 * i + 1] - 20);
		Assert.Equal(new Vector3(700, 420, 0), G("mc_eggs").transform.position);
		Assert.Equal("bunke_02", Clip("mc_anim").curPlayingSequenceName);
		Do("wait 2.5");
		Assert.True(G("mc_fruitstand").activeSelf);
		Offload(830, 330);
		Offload(930, 330);
		Assert.Equal("gameplay_slut", Clip("mc_anim").curPlayingSequenceName);
		Do("wait 2");
		Assert.False(G("mc_milk").activeSelf);
		Do("wait 16");
		Assert.Contains("Loaded level: scene_090_IceCream", Out);
	}

	[Fact]
	public void ClickToAnimate_CowPlaysThenResumesItsLoop()
	{
		Game.Start("scene_040_PickupHay");
		Do("wait 12", "click 150 600");
		FlashMovieClip cow = Clip("mc_cow");
		Assert.Equal("click", cow.curPlayingSequenceName);
		Assert.Contains("Sound: play snd_moo", Out);
		Do("wait 1.5");
		Assert.Equal("idle", cow.curPlayingSequenceName);
		Assert.True(cow.isPlaying && cow.loop);
		G("mc_cow").GetComponent<PlayAnimOnClick>().sndClick = null; // no sound: the loop still resumes
		Do("click 150 600", "wait 1.5");
		Assert.Equal("idle", cow.curPlayingSequenceName);
		Assert.DoesNotContain("Exception", Out);
	}

	[Fact]
	public void Confetti_FallsAndAnimatesInTheOutroThenResets()
	{
		TapAllGroceries();
		Assert.False(G("mc_confetti").activeInHierarchy);
		Do("wait 2");
		Confetti c = G("mc_confetti").GetComponent<Confetti>();
		Assert.True(c.gameObject.activeInHierarchy);
		Assert.Equal(20, c.allConf.Count);
		Assert.All(c.allConf, f => Assert.True(f.isPlaying));
		float y = c.allConf[5].transform.position.y;
		Do("wait 0.5");
		// Piece 5 must fall more than 40 units in half a second, which shows the confetti actually
		// moves downward.
		Assert.True(c.allConf[5].transform.position.y < y - 40);
		c.Reset();
		// After Reset every piece sits back at a local y between 0 and 500.
		Assert.All(c.allConf, f => Assert.InRange(f.transform.localPosition.y, 0, 500));
	}

	[Fact]
	public void BaleDroppedAwayFromTheWagonTweensBack()
	{
		Game.Start("scene_040_PickupHay");
		Do("wait 12", "press 210 180", "drag 500 400");
		// During the drag the bale follows the pointer's x to within 1.
		Assert.Equal(500, G("mc_bale2").transform.position.x, 1);
		Do("release", "wait 0.5");
		// Released away from the wagon, the bale tweens back to its start within 0.5 s.
		Assert.Equal(new Vector3(210, 180, 0), G("mc_bale2").transform.position);
		Do("press 210 180", "drag 880 480");
		Assert.False(G("mc_bale2").activeSelf);
	}

	[Fact]
	public void OffloadDropFartherThan70FromAnAnchorPutsTheGoodBack()
	{
		Game.Start("scene_080_OffloadGroceries");
		Do("wait 3.5");
		// An offset of (60, 40) is √(3600+1600) ≈ 72.1 from the anchor, past 70, so the milk goes
		// back to the pile.
		Offload(420 + 60, 560 + 40);
		Assert.False(G("mc_milk").activeSelf);
		Assert.Equal("6", Clip("mc_pile1").curPlayingSequenceName);
		// An offset of (40, 40) is ≈ 56.6, within 70, so the milk is placed and snapped to the
		// anchor.
		Offload(420 + 40, 560 + 40);
		Assert.True(G("mc_milk").activeSelf);
		Assert.Equal(new Vector3(420, 560, 0), G("mc_milk").transform.position);
	}

	[Fact]
	public void GlowHintOnlyAfterTenSecondsWithoutATap()
	{
		Game.Start("scene_070_PickupGroceries");
		FlashMovieClip glow = Clip("mc_glow");
		// Three seconds of intro plus 9 idle seconds is not yet enough for the hint; the next 1.5
		// s pass the ten-second mark.
		Do("wait 3", "wait 9");
		Assert.False(glow.isPlaying);
		Do("wait 1.5");
		Assert.Contains(glow.curPlayingSequenceName, new[] { "start", "loop" });
		Do("click 120 560");
		Assert.False(glow.isPlaying);
		// A tap stops the glow and rewinds it to frame 0.
		Assert.Equal(0, (int)glow.curFrame);
	}
}
