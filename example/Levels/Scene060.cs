/*
 * Builds the tractor level under a TractorTransport root and hands everything to the
 * TractorTransport component: the intro clip, a landscape root holding ten layer clips, the
 * tractor and wagon clips with wheel pivots, a plane, a fader that starts hidden, and the looping
 * and one-shot sounds.
 */
using UnityEngine;

// scene_060_TractorTransport: intro, then the tractor (mc_tractorside, held down = fast) pulls the wagon through
// a parallax landscape (five layers, each an A and a B copy 1024 apart) to the fade. Camera at (512,384): world = screen.
public static class Scene060
{
	public static void Build()
	{
		GameObject root = Art.Go("TractorTransport", null);
		Art.Camera("Camera", root.transform, 512, 384);
		FlashAnimationManager m = Art.Manager("flash", root.transform, "anim 150 intro_cut@0 start_gameplay@90",
			"plane 40 flying_regular@0", "tractor 20 tractor_normal@0 tractor_fast@10", "wagon 20 wagoncycle@0",
			"landscape 1", "layer 1", "fader 30");
		TractorTransport s = Art.Add<TractorTransport>(root);
		s.mcAnim = Art.Clip(m, "mc_anim", "anim", root.transform, 512, 384);
		s.mcLandscapeRoot = Art.Clip(m, "mc_landscape", "landscape", root.transform);
		FlashMovieClip[] layers = new FlashMovieClip[10];
		string[] names = { "Far", "Mid", "Near", "Front", "Overlay" };
		for (int i = 0; i < 10; i++)
		{
			// Index i gives both the layer and the copy: i / 2 picks the name and i % 2 the A or B
			// copy, so i = 5 is mc_landscapeNearB at x 512 + 1024 = 1536, y 620 - 130 * 2 = 360,
			// and each deeper name sits 130 lower.
			layers[i] = Art.Clip(m, "mc_landscape" + names[i / 2] + (i % 2 == 1 ? "B" : ""), "layer", s.mcLandscapeRoot.transform,
				512 + 1024 * (i % 2), 620 - 130 * (i / 2));
			layers[i].transform.localScale = new Vector3(10.24f, 1.2f, 1);
		}
		// Even indices are the A copies and odd ones the B copies.
		s.mcLandscapeFar = layers[0];
		s.mcLandscapeFarB = layers[1];
		s.mcLandscapeMid = layers[2];
		s.mcLandscapeMidB = layers[3];
		s.mcLandscapeNear = layers[4];
		s.mcLandscapeNearB = layers[5];
		s.mcLandscapeFront = layers[6];
		s.mcLandscapeFrontB = layers[7];
		s.mcLandscapeOverlay = layers[8];
		s.mcLandscapeOverlayB = layers[9];
		s.mcTractor = Art.Clip(m, "mc_tractorside", "tractor", root.transform, 620, 260, 300, 200);
		s.mcWagon = Art.Clip(m, "mc_wagon", "wagon", root.transform, 330, 250);
		// Wheel pivots are local to their clips: back and front under the tractor, the third under
		// the wagon.
		s.pivotWheels = new Transform[] { Art.Go("pivotWheelBack", s.mcTractor.transform, -60, -70).transform,
			Art.Go("pivotWheelFront", s.mcTractor.transform, 90, -80).transform, Art.Go("pivotWheelWagon", s.mcWagon.transform, 0, -80).transform };
		s.mcPlane = Art.Clip(m, "mc_plane", "plane", root.transform, 800, 680);
		s.mcFader = Art.Clip(m, "mc_fader", "fader", root.transform, 512, 384);
		s.mcFader.gameObject.SetActive(false);
		s.sndMusic = Art.Sound("snd_music_tractor", root.transform);
		s.sndTractorSlow = Art.Sound("snd_tractor_slow", root.transform);
		s.sndTractorFast = Art.Sound("snd_tractor_fast", root.transform);
		s.sndTractorSlow.loop = s.sndTractorFast.loop = s.sndMusic.loop = true;
		s.sndTractorStart = Art.Sound("snd_tractor_start", root.transform);
		s.sndTractorStop = Art.Sound("snd_tractor_stop", root.transform);
		s.sndTractorJump = Art.Sound("snd_tractor_jump", root.transform);
		Art.End();
	}
}
