/*
 * Builds the offload level: the OffloadGroceries component receives the main and overlay
 * animations, the shopkeeper, two piles, two sets of shelf anchors, two sets of goods and the
 * fader, with Goods and Anchors filling its arrays.
 */
using UnityEngine;

// scene_080_OffloadGroceries: intro, then take goods from the pile (PileCollider at 170,220) and drag each to a shelf
// anchor (6 on the shelves, then 2 on the fruit stand for pile 2); outro with fades. Camera at (512,384): world = screen.
public static class Scene080
{
	/// <summary>
	/// Fills clips in place, one clip per slot named from names, parked at (10000, 10000) and
	/// inactive; names needs at least as many entries as clips.
	/// </summary>
	static void Goods(FlashAnimationManager m, Transform parent, FlashMovieClip[] clips, string[] names)
	{
		for (int i = 0; i < clips.Length; i++)
		{
			clips[i] = Art.Clip(m, names[i], "good", parent, 10000, 10000);
			clips[i].gameObject.SetActive(false);
		}
	}

	static Transform[] Anchors(Transform parent, params float[] xy)
	{
		// Takes x, y pairs; an odd count drops the last value, since xy.Length / 2 rounds down.
		Transform[] a = new Transform[xy.Length / 2];
		for (int i = 0; i < a.Length; i++)
			a[i] = Art.Go("anchor" + (i + 1), parent, xy[2 * i], xy[2 * i + 1]).transform;
		return a;
	}

	public static void Build()
	{
		GameObject root = Art.Go("OffloadGroceries", null);
		Art.Camera("Camera", root.transform, 512, 384);
		FlashAnimationManager m = Art.Manager("flash", root.transform,
			"anim 1021 intro_cut@0 bunke_01@90 bunke_02@120 wait@180 gameplay_slut@610", "overlay 240 intro_cut@0 bunke_01@90 bunke_02@120 gameplay_slut@180",
			"fader 90 fade_in@0 crossfade@30 fade_out@60", "shopkeeper 60 idle@0 point@30",
			"pile1 35 0@0 1@5 2@10 3@15 4@20 5@25 6@30", "pile2 35 enter@0 0@20 1@25 2@30", "good 11 idle@0 snap@1", "stand 1");
		OffloadGroceries s = Art.Add<OffloadGroceries>(root);
		s.mcAnim = Art.Clip(m, "mc_anim", "anim", root.transform, 512, 384);
		s.mcShopKeeper = Art.Clip(m, "mc_shopkeeper", "shopkeeper", root.transform, 880, 560);
		GameObject shop = Art.Go("pivotShop", root.transform);
		s.mcPile1 = Art.Clip(m, "mc_pile1", "pile1", shop.transform, 170, 220);
		// Unlike mc_pile1, this pile sits under the root, outside pivotShop, which is the only
		// object in objDisableDuringCutScene.
		s.mcPile2 = Art.Clip(m, "mc_pile2", "pile2", root.transform, 170, 220);
		Art.Box(Art.Go("PileCollider", shop.transform, 170, 220), 160, 120);
		// Two rows of three: x 420, 560, 700 at y 560, then the same at y 420.
		s.mcAnchors1 = Anchors(shop.transform, 420, 560, 560, 560, 700, 560, 420, 420, 560, 420, 700, 420);
		GameObject stand = Art.Clip(m, "mc_fruitstand", "stand", root.transform, 880, 300).gameObject;
		// These anchors are local to the stand at (880,300), so they land at world (830,330) and
		// (930,330).
		s.mcAnchors2 = Anchors(stand.transform, -50, 30, 50, 30);
		s.objDisableDuringCutScene = new GameObject[] { shop };
		s.objDisableUntilFruitStand = new GameObject[] { stand };
		// Each array is assigned to its field inside the call, then filled by Goods.
		Goods(m, root.transform, s.mcGoods1 = new FlashMovieClip[6], new string[] { "mc_milk", "mc_bread", "mc_cheese", "mc_apples", "mc_flour", "mc_eggs" });
		Goods(m, root.transform, s.mcGoods2 = new FlashMovieClip[2], new string[] { "mc_bananas", "mc_pears" });
		s.mcAnimOverlay = Art.Clip(m, "mc_anim_overlay", "overlay", root.transform, 512, 384);
		s.mcFader = Art.Clip(m, "mc_fader", "fader", root.transform, 512, 384);
		s.sndMusic = Art.Sound("snd_music_offload", root.transform);
		s.sndMusic.loop = true;
		s.sndItemGrab = Art.Sound("snd_item_grab", root.transform);
		s.sndItemSnap = Art.Sound("snd_item_snap", root.transform);
		Art.End();
	}
}
