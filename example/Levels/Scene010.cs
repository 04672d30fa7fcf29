using UnityEngine;

// scene_010_Splash: the splash (Splash: animation, Play button at screen 512,184) and the cross-promotion, which
// lives at world x 10000 under its own CrossPromotionCamera (orthographic size 600, as the 16:9 layout that
// scaleToScreen and alignIt fit to the screen): banner with the parent and more-apps buttons, parental gate,
// more-games page (information, products, more-apps menus and their templates), kill dialog, quit dialog.
public static class Scene010
{
	// In place of the renderer for the gate's and the kill dialog's texts: prints a text when it shows or changes.
	class ShownText : MonoBehaviour
	{
		string last;
		void OnEnable() { last = null; }
		void LateUpdate()
		{
			string t = GetComponent<TextMesh>().text;
			if (t != last && t != "")
				System.Console.WriteLine("Text " + name + ": " + (last = t).Replace('\n', ' '));
		}
	}

	static TextMesh Text(string name, Transform parent, float x, float y, float size, string text, bool breaker = true)
	{
		TextMesh t = Art.Add<TextMesh>(Art.Go(name, parent, x, y));
		Art.Add<MeshRenderer>(t.gameObject);
		t.characterSize = size;
		t.text = text;
		if (breaker)
			Art.Add<textLineBreaker>(t.gameObject);
		return t;
	}

	static closeButton Button(GameObject go, string msg, bool close = false)
	{
		closeButton b = Art.Add<closeButton>(go);
		b.msg = msg;
		b.typeCloseButton = close;
		return b;
	}

	// A clip shown only on the frames of its parent clip that hold it (a subsequence of the same name).
	static FlashMovieClip Child(FlashAnimationManager m, string name, string seq, FlashMovieClip parent, float x, float y, float w, float h)
	{
		FlashMovieClip mc = Art.Clip(m, name, seq, parent.transform, x, y, w, h);
		mc.mcparent = parent;
		return mc;
	}

	static GameObject Picture(string name, Transform parent, float x, float y, float w, float h)
	{
		GameObject go = Art.Go(name, parent, x, y);
		Art.Add<MeshFilter>(go).mesh.bounds = new Bounds(Vector3.zero, new Vector3(w, h, 0));
		Art.Add<MeshRenderer>(go);
		return go;
	}

	static void Z(Component c, float z)
	{
		Vector3 p = c.transform.localPosition;
		c.transform.localPosition = new Vector3(p.x, p.y, z);
	}

	// A menu page: dragButton and a tall drag area behind its content; the page (z 2) behind the page buttons (z 0).
	static GameObject Menu(string name, Transform parent)
	{
		GameObject go = Art.Go(name, parent);
		Z(go.transform, 2);
		Art.Add<dragButton>(go);
		Art.Box(go, 1500, 2900).center = new Vector3(0, -1120, 20);
		return go;
	}

	static appTile Tile(string name, Transform menu, string icon, string spr, GameObject moreGames)
	{
		GameObject go = Art.Go(name, menu);
		Art.Box(go, 300, 250);
		appTile t = Art.Add<appTile>(go);
		t.dragOwner = menu.gameObject;
		t.mcMoreGames = moreGames;
		t.sprPosName = spr;
		Text("text", go.transform, -140, -90, 30, "XXXXXXXXXXXXXXXXXXXX");
		Picture(icon, go.transform, 0, 30, 150, 150);
		return t;
	}

	public static void Build()
	{
		// The built game's state at start: offline, local resources (the DEBUG switches keep their values from the code).
		CrossPromotionSettings.enabled = true;
		CrossPromotionSettings.isOnline = CrossPromotionSettings.isActive = false;
		CrossPromotionSettings.isUpdatingContent = CrossPromotionSettings.isVisibleOnScreen = false;

		FlashAnimationManager m = Art.Manager("flash_splash", null,
			"splashBg 30 splash@0", "splashAnim 150 enter_first@0 enter@45 idle@90 end@120", "play 20 down@0 up@10",
			"banner 31 splash_appear@0 splash_on@15 splash_end@30 +btnParent@14-29 +btnMoreApps@14-29",
			"btnParent 10 press@0", "btnMoreApps 10 press@0", "unlock 31 unlock_appear@0 unlock_dissapear@15",
			"moreGames 3 information@0 products@1 more_apps@2", "btnPage 10 press@0", "btnClose 10 press@0",
			"kill 31 kill_appear@0 kill_disapper@15 +btnDialog@10-14", "quit 31 appear@1 disapper@16 +btnDialog@10-15",
			"btnDialog 10 press@0");

		// The splash: camera at the origin, one world unit a pixel.
		GameObject splash = Art.Go("gob_splash", null);
		Art.Camera("Main Camera", splash.transform, 0, 0);
		Splash s = Art.Add<Splash>(splash);
		s.mcAnim = Art.Clip(m, "mc_splash", "splashBg", splash.transform);
		s.mcSplashAnim = Art.Clip(m, "mc_splashAnim", "splashAnim", splash.transform);
		s.mcPlay = Art.Clip(m, "mc_play", "play", splash.transform, 0, -200, 220, 120);
		s.sndMusic = Art.Sound("snd_music_splash", splash.transform);
		s.sndMusic.loop = true;

		// The cross-promotion: screen = (512 + 0.64 * (x - 10000), 384 + 0.64 * y).
		Art.Camera("CrossPromotionCamera", null, 10000, 0, "Untagged", 1).orthographicSize = 600;
		GameObject cp = Art.Go("crossPromotionController", null, 10000, 0);
		Transform t = cp.transform;
		// scaleToScreen first: it fits the more-games page before the controller hides it and reads where its tiles go.
		FlashMovieClip moreGames = Art.Clip(m, "mc_moreGames", "moreGames", t, -1065, 0);
		Art.Add<scaleToScreen>(moreGames.gameObject);
		crossPromotionController c = Art.Add<crossPromotionController>(cp);
		c.mcMoreGames = moreGames;
		c.offScreenPos = new Vector3(10000, 10000, 0);
		crossPromotionSounds snd = Art.Add<crossPromotionSounds>(cp);
		snd.btnSound1 = Art.Sound("snd_btn1", t);
		snd.btnSound2 = Art.Sound("snd_btn2", t);

		// Banner: the parent button top left, the featured app (more apps) bottom right, both moved in by alignIt.
		c.mcSplashBanner = Art.Clip(m, "mc_splashBanner", "banner", t);
		FlashMovieClip parent = Child(m, "mc_btnParent", "btnParent", c.mcSplashBanner, -1000, 520, 160, 120);
		Art.Add<btnParent>(parent.gameObject);
		alignIt a = Art.Add<alignIt>(parent.gameObject);
		a.xAdd = 200;
		FlashMovieClip more = Child(m, "mc_btnMoreApps", "btnMoreApps", c.mcSplashBanner, 850, -420, 300, 220);
		Art.Add<btnMoreApps>(more.gameObject);
		a = Art.Add<alignIt>(more.gameObject);
		a.xAdd = 200;
		a.left = false;
		c.textureSplashIconPromo = Picture("textureSplashIconPromo", more.transform, 0, 0, 250, 180);

		// Parental gate: the sum, the answer counted up by taps on the field, a close button (in front, z -20).
		c.mcUnlock = Art.Clip(m, "mc_unlock", "unlock", t);
		c.unlockScreen = Art.Add<unlockScreen>(Art.Go("gob_unlockScreen", c.mcUnlock.transform));
		Transform u = c.unlockScreen.transform;
		c.unlockScreen.textQuestion = Text("textQuestion", u, -150, 250, 60, "", false).gameObject;
		c.unlockScreen.textAnswer = Text("textAnswer", u, -30, 0, 80, "0", false).gameObject;
		Art.Add<ShownText>(c.unlockScreen.textQuestion);
		Art.Add<ShownText>(c.unlockScreen.textAnswer);
		c.unlockScreen.btnAnswer = Art.Go("btnAnswer", u, 0, -50);
		Art.Box(c.unlockScreen.btnAnswer, 400, 300);
		Art.Add<btnAnswerField>(c.unlockScreen.btnAnswer);
		c.unlockScreen.btnClose = Art.Go("btnClose", u, 600, 400);
		Art.Box(c.unlockScreen.btnClose, 150, 150);
		Button(c.unlockScreen.btnClose, "onUnlockClose", true);
		for (int i = 0; i < u.childCount; i++)
			Z(u.GetChild(i), -20);
		c.unlockScreen.textQuestion.SetActive(false);
		c.unlockScreen.textAnswer.SetActive(false);
		c.unlockScreen.btnAnswer.SetActive(false);

		// More-games page, laid out for 16:9 from its left edge and fitted by scaleToScreen:
		// screen = (0.4808 * x, 384 + 0.4808 * y) in its local coordinates.
		Transform mg = moreGames.transform;
		string[] pages = { "mc_btnInformation", "Information", "onInformationMenu", "mc_btnProducts", "Products", "onProductsMenu",
			"mc_btnMoreAppsMenu", "More apps", "onMoreAppsMenu" };
		closeButton[] pb = new closeButton[3];
		for (int i = 0; i < 3; i++)
		{
			FlashMovieClip b = Art.Clip(m, pages[i * 3], "btnPage", mg, 500 + 565 * i, 500, 400, 120);
			pb[i] = Button(b.gameObject, pages[i * 3 + 2]);
			pb[i].toggleButton = pb[i].toggleOnOnly = true;
			pb[i].text = Text("text", b.transform, -150, 30, 50, pages[i * 3 + 1], false).gameObject;
			Art.Add<textColor>(pb[i].text);
		}
		for (int i = 0; i < 3; i++)
		{
			pb[i].btnSister1 = pb[(i + 1) % 3];
			pb[i].btnSister2 = pb[(i + 2) % 3];
		}
		closeButton close = Button(Art.Clip(m, "mc_btnClose", "btnClose", mg, 2000, 520, 150, 150).gameObject, "onMoreGamesClose", true);
		for (int i = 0; i < 5; i++)
			Z(Art.Go("spr_appTile" + i, mg, 350 + 450 * (i % 4), -350 - 500 * (i / 4)).transform, 2);
		for (int i = 0; i < 3; i++)
			Z(Art.Go("spr_productTile" + i, mg, i == 1 ? 1480 : 650, i == 2 ? -300 : 250).transform, 2);

		// Information menu: templates for each item type, three custom link buttons at the top right.
		GameObject info = Menu("gob_informationMenu", t);
		close.relayingReceiver = info;
		Art.Add<informationMenu>(info);
		Transform it = info.transform;
		Text("textH1", it, -700, 300, 50, new string('X', 36));
		Text("textH2", it, -700, 300, 40, new string('X', 45));
		Text("textBody", it, -700, 300, 30, new string('X', 60));
		TextMesh link = Text("textLink", it, -700, 300, 40, new string('X', 45));
		Art.Add<linkButton>(link.gameObject);
		CapsuleCollider cc = Art.Add<CapsuleCollider>(link.gameObject);
		cc.direction = 0;
		cc.radius = 40;
		cc.center = new Vector3(63, -20, 0);
		Picture("texturePicture", it, -700, 300, 300, 200);
		for (int i = 1; i <= 3; i++)
		{
			TextMesh b = Text("textCustomLinkBtn" + i, it, 250, 360 - 60 * i, 40, new string('X', 20));
			Art.Box(b.gameObject, 400, 50).center = new Vector3(200, -20, 0);
			closeButton cb = Button(b.gameObject, "onShowCustomLink" + i);
			cb.toggleButton = true;
			cb.text = b.gameObject;
			Art.Add<textColor>(b.gameObject).b = 120;
			Text("textCustomLink" + i, it, -700, 300, 30, new string('X', 60));
		}

		// Products menu: the first tile is the template; tiles go where spr_productTile0.. sit in the page.
		GameObject prod = Menu("gob_productsMenu", t);
		Art.Go("startPosition", prod.transform, -700, 300);
		Art.Add<productsMenu>(prod).productTileOrig = Tile("productTile", prod.transform, "textureIconProductTile", "spr_productTile", moreGames.gameObject).gameObject;

		// More-apps menu: the featured app (texts, icon, link) on top, app tiles where spr_appTile0.. sit.
		GameObject apps = Menu("gob_moreAppsMenu", t);
		Transform at = apps.transform;
		Text("featuredHeadlineText", at, -300, 330, 50, "", false);
		Text("featuredText", at, -300, 260, 30, new string('X', 30));
		Picture("textureIcon", at, -500, 200, 250, 200);
		GameObject feat = Art.Go("gob_moreAppsMenuFeatured", at);
		Art.Box(feat, 1100, 240).center = new Vector3(-100, 200, 0);
		Art.Add<linkButton>(feat).parentMenu = "gob_moreAppsMenu";
		Art.Add<appLinksMenu>(apps).appTileOrig = Tile("appTile", at, "textureIconAppTile", "spr_appTile", moreGames.gameObject).gameObject;

		// Kill dialog: OK and Cancel shown once it has appeared; the clip is scaled so its bounds give the text width.
		GameObject kill = Art.Go("gob_killDialog", t);
		killMenu km = Art.Add<killMenu>(kill);
		c.gobKillDialog = kill;
		km.mcDialog = Art.Clip(m, "mc_killDialog", "kill", kill.transform);
		km.mcDialog.transform.localScale = new Vector3(12, 8, 1);
		Button(Child(m, "mc_btnKillOk", "btnDialog", km.mcDialog, -200 / 12f, -250 / 8f, 250, 120).gameObject, "onOk");
		Button(Child(m, "mc_btnKillCancel", "btnDialog", km.mcDialog, 200 / 12f, -250 / 8f, 250, 120).gameObject, "onCancel", true);
		Art.Add<ShownText>(Text("text", kill.transform, -240, 200, 30, "").gameObject);
		Z(kill.transform, -30);

		// Quit dialog (Escape while the cross-promotion is on screen): Quit and Cancel, in front of everything.
		FlashMovieClip quit = Art.Clip(m, "mc_quitDialog", "quit", t);
		Art.Add<quitMenu>(quit.gameObject);
		Button(Child(m, "mc_btnQuit", "btnDialog", quit, -200, -150, 250, 120).gameObject, "onQuit");
		Button(Child(m, "mc_btnQuitCancel", "btnDialog", quit, 200, -150, 250, 120).gameObject, "onCancel", true);
		Z(quit, -40);
		Art.End();
	}
}
