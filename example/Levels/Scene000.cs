using UnityEngine;

// scene_000_SplashLoader: Main and all it shows, under one root kept across loads: curtain, intro fade, scene-select button
// (snapped to the top-right corner, 840..940 x 680..768) and menu. Its camera mycam sees what the levels' cameras at (512,384)
// see; Main's colliders lie nearer (z -300..-340), so the open menu takes the taps before the level. Menu, when open: scene_020
// at screen (212,484), 030 (412,484), 040 (612,484), 050 (812,484), 060 (212,284), 070 (412,284), 080 (612,284),
// 090 (812,284), each 160x160; a tap elsewhere closes it.
public static class Scene000
{
	static readonly string[] levels = { "scene_020_BuildBoat", "scene_030_SailBoat", "scene_040_PickupHay", "scene_050_Crane",
		"scene_060_TractorTransport", "scene_070_PickupGroceries", "scene_080_OffloadGroceries", "scene_090_IceCream" };

	public static void Build()
	{
		GameObject root = Art.Go("Main", null);
		Transform t = root.transform;
		FlashAnimationManager m = Art.Manager("anim_000", t, "curtain 40 open@0 close@20", "fade 60 fadein@0 in@10 out@30 fadeout@45",
			"black 30", "button 20 static@0 click@10", "lock 2 visited@0 locked@1",
			"menu 94 enter@0 exit@15 sc020_button@30 sc030_button@38 sc040_button@46 sc050_button@54 sc060_button@62 sc070_button@70"
			+ " sc080_button@78 sc090_button@86 +lock@1-26 +lock@30-93");
		Main main = Art.Add<Main>(root);
		main.mycam = Art.Camera("mycam", t, 512, 384, "Untagged", 1);
		Host.SetField(main, "loader", Art.Clip(m, "loader", "curtain", t, 512, 384));
		Host.SetField(main, "greenFadeLayer", Art.Clip(m, "greenFadeLayer", "fade", t, 512, 384));
		Host.SetField(main, "blackFadeLayer", Art.Clip(m, "blackFadeLayer", "black", t, 512, 384));
		Host.SetField(main, "icons", Art.Clip(m, "icons", "fade", t, 512, 384));
		main.sndCurtainOpen = Art.Sound("snd_curtain_open", t);
		main.sndCurtainClose = Art.Sound("snd_curtain_close", t);
		main.mcSceneSelectButton = Art.Clip(m, "mcSceneSelectButton", "button", t, 890, 730, 100, 100);
		main.mcSceneSelect = Art.Clip(m, "mcSceneSelect", "menu", t, 512, 384);
		// In front of the corner button (z -300): the screen-wide collider that closes the menu, the level buttons before it.
		main.pivotSceneSelectColliders = Art.Go("pivotSceneSelectColliders", t, 512, 384).transform;
		main.pivotSceneSelectColliders.localPosition = new Vector3(512, 384, -320);
		Art.Box(main.pivotSceneSelectColliders.gameObject, 1024, 768);
		for (int i = 0; i < levels.Length; i++)
		{
			float x = -300 + 200 * (i % 4), y = i < 4 ? 100 : -100;
			Art.Box(Art.Go(levels[i], main.pivotSceneSelectColliders, x, y), 160, 160).center = new Vector3(0, 0, -20);
			// mc_btn30..90: frame 0 visited, frame 1 locked; shown on the menu's frames that hold them
			if (i > 0)
				Art.Clip(m, "mc_btn" + (20 + 10 * i), "lock", main.mcSceneSelect.transform, x, y).mcparent = main.mcSceneSelect;
		}
		Art.End();
	}
}
