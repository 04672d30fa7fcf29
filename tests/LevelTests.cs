/*
 * Plays the scene menu, boat building and sailing as a player would. Each test starts a level,
 * sends timed input through Do, and checks clip sequences, objects, static Main state and the
 * console output. Loaded looks for the loader's "Loaded level:" line anywhere in the output so
 * far.
 */
using UnityEngine;
using Xunit;

// The scene loader and menu, building the boat and sailing, played through the example's levels as a player would.
[Collection("engine")]
public class LevelTests : GameTest
{
	bool Loaded(string level)
	{
		return Out.Contains("Loaded level: " + level);
	}

	[Fact]
	public void MenuShowsVisitedScenesAndJumpsThereBehindTheCurtain()
	{
		Game.Start("scene_020_BuildBoat");
		Do("wait 5");
		Assert.Equal("out", Clip("greenFadeLayer").curPlayingSequenceName);
		Assert.Equal("fadeout", Clip("icons").curPlayingSequenceName);
		// Marking scene_030 as visited before the menu opens makes its button appear on frame 0;
		// the unvisited scene_040 button shows frame 1.
		PlayerPrefs.SetInt("scene_030_SailBoat", 1);
		Do("click 890 730", "wait 1");
		Assert.Equal("sc020_button", Clip("mcSceneSelect").curPlayingSequenceName);
		Assert.Equal(0, (int)Clip("mc_btn30").curFrame);
		Assert.Equal(1, (int)Clip("mc_btn40").curFrame);
		// Tapping the visited scene's button closes the curtain, loads the scene and then opens
		// the loader again.
		Do("click 412 484", "wait 3");
		Assert.True(Loaded("scene_030_SailBoat"));
		Assert.Contains("Sound: play snd_curtain_close", Out);
		Assert.Equal("open", Clip("loader").curPlayingSequenceName);
		Assert.Equal("scene_030_SailBoat", Main.currentScene);
	}

	[Fact]
	public void FrontAndBackBlockMakeTheBoatTypeThenSail()
	{
		Game.Start("scene_020_BuildBoat");
		AudioSource music = G("snd_music_boat").GetComponent<AudioSource>();
		Do("wait 3");
		Assert.Equal("float", Clip("mc_front_1").curPlayingSequenceName);
		// Tapping the front block hides its alternative; the back block tap that follows completes
		// the boat as type 2.
		Do("click 724 500", "wait 2");
		Assert.False(G("mc_front_0").activeSelf);
		Do("click 300 250", "wait 3");
		Assert.Equal(2, Main.boatType);
		Assert.True(Loaded("scene_030_SailBoat"));
		// In the sailing level the boat music carries on, but at under half volume.
		Assert.True(music.volume < 0.5f);
		Assert.Equal(3, (int)Clip("mcIntroBoat").curFrame);
	}

	[Fact]
	public void SteerTapAnAnimalAndReachTheEndZone()
	{
		Game.Start("scene_030_SailBoat");
		// Holding and dragging toward the right for one second steers the boat past x 600.
		Do("wait 7", "press 512 150", "drag 900 400", "wait 1");
		Assert.True(G("boat").transform.position.x > 600);
		Assert.Contains(Clip("mc_boat0").curPlayingSequenceName, new[] { "right", "straight_right" });
		Do("release");
		Vector3 p = G("mc_abe").transform.position;
		// The tap lands on the monkey's current position, wherever it has drifted to.
		Do("click " + (int)p.x + " " + (int)p.y);
		Assert.Equal("active", Clip("mc_abe").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_monkeys", Out);
		Do("wait 12");
		Assert.True(Loaded("scene_040_PickupHay"));
	}

	[Fact]
	public void BumpingAnAnimalPlaysIt()
	{
		Game.Start("scene_030_SailBoat");
		// Holding at (310, 250) for two seconds steers the boat into the monkey, which plays it
		// just as a tap would.
		Do("wait 7", "press 310 250", "wait 2", "release");
		Assert.Equal("active", Clip("mc_abe").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_monkeys", Out);
	}

	[Fact]
	public void EscapeInBuildBoatGoesBackToTheSplash()
	{
		Game.Start("scene_020_BuildBoat");
		Do("wait 1", "key Escape", "wait 2");
		Assert.True(Loaded("scene_010_Splash"));
		Assert.False(Main.main.mcSceneSelectButton.gameObject.activeSelf);
	}

	[Fact]
	public void LockedSceneDoesNotJumpAndATapElsewhereClosesTheMenu()
	{
		Game.Start("scene_020_BuildBoat");
		// The tap at (612, 484) hits a button whose scene isn't marked visited, so nothing loads
		// and the menu's colliders stay active.
		Do("wait 1", "click 890 730", "wait 1", "click 612 484", "wait 2");
		Assert.False(Loaded("scene_040_PickupHay"));
		Assert.True(G("pivotSceneSelectColliders").activeSelf);
		Do("click 100 100", "wait 1");
		Assert.Equal("exit", Clip("mcSceneSelect").curPlayingSequenceName);
		Assert.False(G("pivotSceneSelectColliders").activeSelf);
	}

	[Fact]
	public void TheLevelScrollsTwiceAsFastInTheCurrent()
	{
		Game.Start("scene_030_SailBoat");
		Do("wait 7");
		Transform level = G("mcLevel").transform;
		float y = level.position.y;
		Do("wait 1");
		// Before the current, the level scrolls 140 to 160 units per second.
		Assert.InRange(y - level.position.y, 140, 160);
		Do("wait 3");
		y = level.position.y;
		Do("wait 0.5");
		// In the current the same distance passes in half a second, so the scroll is twice as
		// fast.
		Assert.InRange(y - level.position.y, 140, 160);
	}

	[Fact]
	public void KindleFlipsPortraitThenAutoRotates()
	{
		Game.Start("scene_050_Crane");
		// The KFOT device model, loaded with the splash loader, turns portrait upside down at once
		// and then switches to auto-rotation within two seconds.
		Host.DeviceModel = "Amazon KFOT";
		Screen.orientation = ScreenOrientation.Portrait;
		Application.LoadLevelAdditive("scene_000_SplashLoader");
		Do("wait 0.1");
		Assert.Equal(ScreenOrientation.PortraitUpsideDown, Screen.orientation);
		Do("wait 2");
		Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
	}
}
