using UnityEngine;

// scene_030_SailBoat: the intro cut (frame 197 starts the sailing, 6.6 s), then the boat (SailBoat, Rigidbody, collider) starts
// at screen (512,150) and follows a held finger; the level (Rigidbody) scrolls down at 150 px/s, twice that in the current,
// bringing islands with a monkey (abe), a palm (palme), a hippo (flodhest), a turtle (padde) and a crocodile (krok), each
// tappable or bumpable (`look` shows where they are), then the end zone, which jumps to scene_040. Camera at (512,384).
public static class Scene030
{
	public static void Build()
	{
		GameObject root = Art.Go("SailBoatLevel", null);
		Transform t = root.transform;
		Art.Camera("Main Camera", t, 512, 384);
		FlashAnimationManager m = Art.Manager("anim_030", t, "intro 230 intro_cut@0 gameplay@200", "introboat 5 none@0 boat0@1 boat1@2 boat2@3 boat3@4",
			"boat 50 straight@0 straight_left@10 left@20 straight_right@30 right@40", "wave 15", "animal 40 idle@0 active@20", "island 1", "level 1");
		GameObject boat = Art.Go("boat", t);
		boat.transform.localPosition = new Vector3(512, 150, -200);
		SailBoat s = Art.Add<SailBoat>(boat);
		s.bodyBoat = Art.Add<Rigidbody>(boat);
		s.bodyBoat.useGravity = false;
		s.bodyBoat.mass = 10;
		s.bodyBoat.drag = 6;
		Art.Box(boat, 120, 120);
		s.mcBoatTypes = new FlashMovieClip[4];
		for (int i = 0; i < 4; i++)
		{
			s.mcBoatTypes[i] = Art.Clip(m, "mc_boat" + i, "boat", boat.transform);
			s.mcBoatTypes[i].gameObject.SetActive(false);
		}
		s.mcBoat = s.mcBoatTypes[0];
		s.mcAnim = Art.Clip(m, "mcAnim", "intro", t, 512, 384);
		s.mcIntro = Art.Clip(m, "mcIntro", "intro", t, 512, 384);
		s.mcIntroBoat = Art.Clip(m, "mcIntroBoat", "introboat", s.mcIntro.transform, 0, -150);
		s.mcBoatWave = Art.Clip(m, "mcBoatWave", "wave", t);

		// The level: world y = 1800 - scrolled, z -200 as the boat; the end zone meets the boat before the level reaches y 0.
		s.mcLevel = Art.Clip(m, "mcLevel", "level", t);
		Transform lv = s.mcLevel.transform;
		lv.localPosition = new Vector3(0, 1800, -200);
		Art.Add<Rigidbody>(lv.gameObject).useGravity = false;
		Transform i1 = Art.Clip(m, "island_1", "island", lv, 200, -1300).transform;
		Transform i2 = Art.Clip(m, "island_2", "island", lv, 820, -500).transform;
		Transform i3 = Art.Clip(m, "island_3", "island", lv, 250, -100).transform;
		s.mcAnimalAnims = new FlashMovieClip[] { Animal(m, "mc_abe", i1, 110, 0), Animal(m, "mc_palme", i1, -80, 80),
			Animal(m, "mc_flodhest", i2, -150, 0), Animal(m, "mc_padde", i2, 0, 90), Animal(m, "mc_krok", i3, 160, 0) };
		Art.Box(Art.Go("current", lv, 512, -900), 300, 400).isTrigger = true;
		s.colliderEndZone = Art.Box(Art.Go("endzone", lv, 512, 150), 1024, 200);
		s.colliderEndZone.isTrigger = true;

		s.sndMusic = Art.Sound("snd_music_sail", t);
		s.sndAmbience = Art.Sound("snd_ambience_sea", t);
		s.sndMusic.loop = s.sndAmbience.loop = true;
		s.sndCrocodile = Art.Sound("snd_crocodile", t);
		s.sndHippo = Art.Sound("snd_hippo", t);
		s.sndMonkeys = Art.Sound("snd_monkeys", t);
		s.sndTurtle = Art.Sound("snd_turtle", t);
		s.sndWave = Art.Sound("snd_wave", t);
		Art.End();
	}

	// An animal 100x100, its box deeper than the others' so a tap finds it first.
	static FlashMovieClip Animal(FlashAnimationManager m, string name, Transform island, float x, float y)
	{
		FlashMovieClip mc = Art.Clip(m, name, "animal", island, x, y, 100, 100);
		mc.GetComponent<BoxCollider>().size = new Vector3(100, 100, 40);
		return mc;
	}
}
