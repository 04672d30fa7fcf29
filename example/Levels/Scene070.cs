using UnityEngine;

// scene_070_PickupGroceries: intro, then 6 goods on the shelf (y 560) to tap into the wagon; a glow hint after 10 s;
// wagon full, then the outro with confetti (a child clip of mc_anim shown on the outro's frames). Camera at (512,384).
public static class Scene070
{
	static readonly string[] goods = { "mc_milk", "mc_bread", "mc_cheese", "mc_apples", "mc_flour", "mc_eggs" };

	public static void Build()
	{
		GameObject root = Art.Go("PickupGroceries", null);
		Art.Camera("Camera", root.transform, 512, 384);
		FlashAnimationManager m = Art.Manager("flash", root.transform,
			"anim 240 intro_cut@0 gameplay@90 gameplay~over@150 +confetti@150-239", "confetti 1", "confetto 12",
			"wagon 40 empty@0 wagon_full@10", "glow 51 off@0 start@1 loop@21", "good 21 idle@0 click@1");
		m.timeline = new TextAsset(m.timeline.text.Replace('~', ' '));
		PickupGroceries s = Art.Add<PickupGroceries>(root);
		s.mcAnim = Art.Clip(m, "mc_anim", "anim", root.transform, 512, 384);
		GameObject shelf = Art.Go("pivotGoods", root.transform);
		s.mcGoods = new FlashMovieClip[6];
		for (int i = 0; i < 6; i++)
			s.mcGoods[i] = Art.Clip(m, goods[i], "good", shelf.transform, 120 + 110 * i, 560, 90, 90);
		s.mcGlow = Art.Clip(m, "mc_glow", "glow", shelf.transform, 395, 560);
		s.mcWagon = Art.Clip(m, "mc_wagon", "wagon", root.transform, 850, 250);
		s.objDisableDuringCutScene = new GameObject[] { shelf, s.mcWagon.gameObject };

		FlashMovieClip holder = Art.Clip(m, "mc_confetti", "confetti", s.mcAnim.transform, 0, -384);
		holder.mcparent = s.mcAnim;
		Confetti c = Art.Add<Confetti>(holder.gameObject);
		c.nbConf = 20;
		c.sources = new FlashMovieClip[3];
		for (int i = 0; i < 3; i++)
			c.sources[i] = Art.Clip(m, "mc_confetto" + i, "confetto", holder.transform);

		s.sndMusic1 = Art.Sound("snd_music_groceries", root.transform);
		s.sndMusic1.loop = true;
		s.sndItemFly = Art.Sound("snd_item_fly", root.transform);
		s.sndItemLand = Art.Sound("snd_item_land", root.transform);
		Art.End();
	}
}
