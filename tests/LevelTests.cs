using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 2, 4, 5 (scene loader and menu, build the boat, sail) played through the example's levels as a player would.
[Collection("engine")]
public class LevelTests : IDisposable
{
	readonly TextWriter stdout = Console.Out;
	readonly StringWriter output = new StringWriter();

	public LevelTests()
	{
		Console.SetOut(output);
	}

	public void Dispose()
	{
		Console.SetOut(stdout);
	}

	static void Start(string level)
	{
		Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "leveltests-" + Guid.NewGuid().ToString("N"));
		Game.Start(level);
	}

	static void Do(params string[] commands)
	{
		foreach (string c in commands)
			Game.Command(c);
	}

	static GameObject Obj(string name)
	{
		return Host.Objects().First(g => g.name == name);
	}

	static FlashMovieClip Clip(string name)
	{
		return Obj(name).GetComponent<FlashMovieClip>();
	}

	bool Loaded(string level)
	{
		return output.ToString().Contains("Loaded level: " + level);
	}

	[Fact]
	public void Job2_MenuShowsVisitedScenesAndJumpsThereBehindTheCurtain()
	{
		Start("scene_020_BuildBoat");
		Do("wait 5");
		Assert.Equal("out", Clip("greenFadeLayer").curPlayingSequenceName);
		Assert.Equal("fadeout", Clip("icons").curPlayingSequenceName);
		PlayerPrefs.SetInt("scene_030_SailBoat", 1);
		Do("click 890 730", "wait 1");
		Assert.Equal("sc020_button", Clip("mcSceneSelect").curPlayingSequenceName);
		Assert.Equal(0, (int)Clip("mc_btn30").curFrame);
		Assert.Equal(1, (int)Clip("mc_btn40").curFrame);
		Do("click 412 484", "wait 3");
		Assert.True(Loaded("scene_030_SailBoat"));
		Assert.Contains("Sound: play snd_curtain_close", output.ToString());
		Assert.Equal("open", Clip("loader").curPlayingSequenceName);
		Assert.Equal("scene_030_SailBoat", Main.currentScene);
	}

	[Fact]
	public void Job4_FrontAndBackBlockMakeTheBoatTypeThenSail()
	{
		Start("scene_020_BuildBoat");
		AudioSource music = Obj("snd_music_boat").GetComponent<AudioSource>();
		Do("wait 3");
		Assert.Equal("float", Clip("mc_front_1").curPlayingSequenceName);
		Do("click 724 500", "wait 2");
		Assert.False(Obj("mc_front_0").activeSelf);
		Do("click 300 250", "wait 3");
		Assert.Equal(2, Main.boatType);
		Assert.True(Loaded("scene_030_SailBoat"));
		Assert.True(music.volume < 0.5f);
		Assert.Equal(3, (int)Clip("mcIntroBoat").curFrame);
	}

	[Fact]
	public void Job5_SteerTapAnAnimalAndReachTheEndZone()
	{
		Start("scene_030_SailBoat");
		Do("wait 7", "press 512 150", "drag 900 400", "wait 1");
		Assert.True(Obj("boat").transform.position.x > 600);
		Assert.Contains(Clip("mc_boat0").curPlayingSequenceName, new[] { "right", "straight_right" });
		Do("release");
		Vector3 p = Obj("mc_abe").transform.position;
		Do("click " + (int)p.x + " " + (int)p.y);
		Assert.Equal("active", Clip("mc_abe").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_monkeys", output.ToString());
		Do("wait 12");
		Assert.True(Loaded("scene_040_PickupHay"));
	}

	[Fact]
	public void Job5_BumpingAnAnimalPlaysIt()
	{
		Start("scene_030_SailBoat");
		Do("wait 7", "press 310 250", "wait 2", "release");
		Assert.Equal("active", Clip("mc_abe").curPlayingSequenceName);
		Assert.Contains("Sound: play snd_monkeys", output.ToString());
	}

	[Fact]
	public void EscapeInBuildBoatGoesBackToTheSplash()
	{
		Start("scene_020_BuildBoat");
		Do("wait 1", "key Escape", "wait 2");
		Assert.True(Loaded("scene_010_Splash"));
		Assert.False(Main.main.mcSceneSelectButton.gameObject.activeSelf);
	}

	[Fact]
	public void LockedSceneDoesNotJumpAndATapElsewhereClosesTheMenu()
	{
		Start("scene_020_BuildBoat");
		Do("wait 1", "click 890 730", "wait 1", "click 612 484", "wait 2");
		Assert.False(Loaded("scene_040_PickupHay"));
		Assert.True(Obj("pivotSceneSelectColliders").activeSelf);
		Do("click 100 100", "wait 1");
		Assert.Equal("exit", Clip("mcSceneSelect").curPlayingSequenceName);
		Assert.False(Obj("pivotSceneSelectColliders").activeSelf);
	}

	[Fact]
	public void TheLevelScrollsTwiceAsFastInTheCurrent()
	{
		Start("scene_030_SailBoat");
		Do("wait 7");
		Transform level = Obj("mcLevel").transform;
		float y = level.position.y;
		Do("wait 1");
		Assert.InRange(y - level.position.y, 140, 160);
		Do("wait 3");
		y = level.position.y;
		Do("wait 0.5");
		Assert.InRange(y - level.position.y, 140, 160);
	}

	[Fact]
	public void KindleFlipsPortraitThenAutoRotates()
	{
		Start("scene_050_Crane");
		Host.DeviceModel = "Amazon KFOT";
		Screen.orientation = ScreenOrientation.Portrait;
		Application.LoadLevelAdditive("scene_000_SplashLoader");
		Do("wait 0.1");
		Assert.Equal(ScreenOrientation.PortraitUpsideDown, Screen.orientation);
		Do("wait 2");
		Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
	}
}
