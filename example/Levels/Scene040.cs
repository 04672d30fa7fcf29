/*
 * Builds the hay level under one root named PickupHay: a camera, one animation manager that every
 * clip draws its sequence from, and the PickupHay component with the clips, pivots, disable lists
 * and sounds it is given, and Art.End closes the build.
 */
using UnityEngine;

// scene_040_PickupHay: the boat lands (intro, cross-fade at frames 310/319), then 7 bales to throw or drag
// onto the wagon (target at 880,480); a cow plays its animation when tapped. Camera at (512,384): world = screen.
public static class Scene040
{
	public static void Build()
	{
		GameObject root = Art.Go("PickupHay", null);
		Art.Camera("Camera", root.transform, 512, 384);
		FlashAnimationManager m = Art.Manager("flash", root.transform,
			"anim 437 intro_cut@0 gameplay@340 1@370 2@371 3@372 4@373 5@374 6@375 7@376 gameplay_done@377",
			"fader 30 fade_in@0 crossfade@15", "boatland 60", "boat 5", "bg 60", "bale 21 idle@0 click@1", "cow 60 idle@0 click@30");
		PickupHay s = Art.Add<PickupHay>(root);
		s.mcAnim = Art.Clip(m, "mc_anim", "anim", root.transform, 512, 384);
		s.mcBgAnimated = Art.Clip(m, "mc_bg", "bg", root.transform, 512, 384);
		s.mcBoatLand = Art.Clip(m, "mc_boatland", "boatland", root.transform, 300, 300);
		s.mcBoat = Art.Clip(m, "mc_boat", "boat", s.mcBoatLand.transform);
		s.pivotTarget = Art.Go("pivotTarget", root.transform, 880, 480).transform;
		GameObject bales = Art.Go("pivotBales", root.transform);
		// Seven bales sit in a row at y 180, 110 apart, and bale i+1 is at x 100 + 110 * i, so
		// mc_bale1 is at 100 and mc_bale7 at 760; as children of mc_anim they show only on its
		// frames that hold them.
		for (int i = 0; i < 7; i++)
			Art.Clip(m, "mc_bale" + (i + 1), "bale", bales.transform, 100 + 110 * i, 180, 80, 60).mcparent = s.mcAnim;

		FlashMovieClip cow = Art.Clip(m, "mc_cow", "cow", root.transform, 150, 600, 120, 100);
		cow.autoPlay = cow.loop = true;
		PlayAnimOnClick p = Art.Add<PlayAnimOnClick>(cow.gameObject);
		p.anim_frame = "click";
		// A tap plays the cow's click label, and both override_frame and resume_loop_frame point
		// at idle.
		p.override_frame = p.resume_loop_frame = "idle";
		p.sndClick = Art.Sound("snd_moo", cow.transform);

		s.objDisableDuringCutScene = new GameObject[] { bales, cow.gameObject };
		s.objDisableDuringOutro = new GameObject[] { bales };
		s.mcFader = Art.Clip(m, "mc_fader", "fader", root.transform, 512, 384);
		s.sndMusic = Art.Sound("snd_music_hay", null);
		s.sndMusic.loop = true;
		s.sndHayFly = Art.Sound("snd_hay_fly", root.transform);
		s.sndHayLand = Art.Sound("snd_hay_land", root.transform);
		Art.End();
	}
}
