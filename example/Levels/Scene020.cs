using UnityEngine;

// scene_020_BuildBoat: the intro cut (2 s), then two front blocks at screen (300,500) and (724,500), after one is tapped two
// back blocks at (300,250) and (724,250), each 240x160; boat type = front*2+back. Camera at (512,384): world = screen.
public static class Scene020
{
	public static void Build()
	{
		GameObject root = Art.Go("BuildBoat", null);
		Transform t = root.transform;
		Art.Camera("Main Camera", t, 512, 384);
		FlashAnimationManager m = Art.Manager("anim_020", t, "intro 60 intro_cut@0", "block 75 enter@0 float@20 click@50");
		BuildBoat b = Art.Add<BuildBoat>(root);
		b.mcAnim = Art.Clip(m, "mcAnim", "intro", t, 512, 384);
		b.mcFrontBlocks = new FlashMovieClip[] { Art.Clip(m, "mc_front_0", "block", t, 300, 500, 240, 160), Art.Clip(m, "mc_front_1", "block", t, 724, 500, 240, 160) };
		b.mcBackBlocks = new FlashMovieClip[] { Art.Clip(m, "mc_back_0", "block", t, 300, 250, 240, 160), Art.Clip(m, "mc_back_1", "block", t, 724, 250, 240, 160) };
		b.sndMusic = Art.Sound("snd_music_boat", t);
		b.sndAmbience = Art.Sound("snd_ambience_boat", t);
		b.sndMusic.loop = b.sndAmbience.loop = true;
		b.sndClick = Art.Sound("snd_click", t);
		Art.End();
	}
}
