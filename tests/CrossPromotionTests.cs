/*
 * Plays the splash level's cross-promotion through the scripted engine host, then checks the rules
 * it rests on. Each test starts "scene_010_Splash" or builds a few objects by hand, drives it with
 * Do commands (clicks, presses, drags, keys, waits), and reads the result from the shared Out log,
 * PlayerPrefs, saved files in dir and object state. The settings switches are static and shared,
 * so the fields capture them on construction and Dispose puts them back after every test. Most
 * tests that reach a page first pass the parents' gate through Gate, which reads the sum from the
 * screen and taps the answer up to it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Page = crossPromotionController.eCurrentPage;

// The cross-promotion of the splash level played as a player would, then the rules they rest on.
// Screen points are the example's (Scene010): parent button 72,717, gate answer field 512,352, page buttons at y 624.
[Collection("engine")]
public class CrossPromotionTests : GameTest
{
	/// <summary>
	/// Local copies of the config, content XMLs and icons that the fake server in the online test
	/// serves and the tests edit before writing into dir.
	/// </summary>
	static readonly string Res = Path.Combine(AppContext.BaseDirectory, "Resources");
	/// <summary>
	/// Snapshots of the static settings a test may change, taken when xUnit builds the class for
	/// each test so Dispose can restore them.
	/// </summary>
	readonly string version = CrossPromotionSettings.BUNDLEVERSION, url = CrossPromotionSettings.SINGLE_CONFIGFILE_URL;
	readonly bool local = CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES, online = CrossPromotionSettings.DEBUG_IS_ONLINE, overridden = CrossPromotionSettings.DEBUG_OVERRIDE_IS_ONLINE;

	// The switches a test changes go back to the code's values.
	public override void Dispose()
	{
		// The base teardown runs first, then the static switches are reset so the next test in the
		// "engine" collection starts from the code's values.
		base.Dispose();
		CrossPromotionSettings.BUNDLEVERSION = version;
		CrossPromotionSettings.SINGLE_CONFIGFILE_URL = url;
		CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES = local;
		CrossPromotionSettings.DEBUG_IS_ONLINE = online;
		CrossPromotionSettings.DEBUG_OVERRIDE_IS_ONLINE = overridden;
	}

	/// <summary>
	/// Counts occurrences in the log. Splitting on s gives one more piece than there are matches,
	/// so "x a x" split on "x" gives 3 pieces, which is 2 matches.
	/// </summary>
	int Count(string s) => Out.Split(s).Length - 1;
	/// <summary>
	/// The same day stamp the game stores in lastDateOnline: year × 1000 plus day of year, so day
	/// 45 of year Y is Y045. Subtracting 1000 goes back one year.
	/// </summary>
	static int Today => DateTime.Now.Year * 1000 + DateTime.Now.DayOfYear;
	static crossPromotionController Cp => crossPromotionController.Instance;
	static string Text(string name) => G(name).GetComponent<TextMesh>().text;
	/// <summary>
	/// The first live object whose TextMesh shows exactly this text. First throws if none matches,
	/// which fails the test.
	/// </summary>
	static GameObject Shown(string text) => Host.Objects().First(g => g.GetComponent<TextMesh>() && g.GetComponent<TextMesh>().text == text);
	static Texture Icon(GameObject g) => g.renderer.material.mainTexture;
	/// <summary>
	/// Tolerance of ±0.1 for float positions, scales and colour channels.
	/// </summary>
	static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.1f, expected + 0.1f);

	/// <summary>
	/// Starts the splash and lets five seconds of game time pass by default, which is enough for
	/// the banner to start (see the first test).
	/// </summary>
	static void Start(float wait = 5)
	{
		Game.Start("scene_010_Splash");
		Host.Run(wait);
	}

	// The gate's sum, read from the screen.
	static int Sum()
	{
		// The question reads "a op b ?", so after splitting on spaces q[0] and q[2] are the
		// operands and q[1] is the operator.
		string[] q = Text("textQuestion").Split(' ');
		int a = int.Parse(q[0]), b = int.Parse(q[2]);
		// Any operator other than + or - is taken as *.
		return q[1] == "+" ? a + b : q[1] == "-" ? a - b : a * b;
	}

	// Opens the gate with a banner button (null: it is open), taps the count up to the sum and lets it be judged.
	static void Gate(string button = "click 72 717")
	{
		// When the caller passes null, the gate is already on screen, so no banner button is
		// pressed.
		if (button != null)
			Do(button, "wait 0.6");
		// Each tap on the answer field raises the count by one and 9 wraps to 0, so the number of
		// taps needed is the distance modulo 10. For a sum of 3 with 7 shown: (3 − 7) % 10 = −4,
		// plus 10 gives 6, % 10 gives 6 taps (8, 9, 0, 1, 2, 3). The added 10 keeps C#'s negative
		// remainder in range.
		int taps = ((Sum() - int.Parse(Text("textAnswer"))) % 10 + 10) % 10;
		for (int i = 0; i < taps; i++)
			Do("click 512 352");
		// Five seconds outlasts the 4 s the gate waits after the last tap before judging the
		// answer.
		Do("wait 5");
	}

	[Fact]
	public void FirstRunLoadsTheBuildsConfigAndContentThenTheBannerShowsAndHides()
	{
		// After three seconds the banner has not started; two more seconds later it is playing its
		// appear sequence.
		Start(3);
		Assert.False(Clip("mc_splashBanner").isPlaying);
		Do("wait 2");
		Assert.Equal("splash_appear", Clip("mc_splashBanner").curPlayingSequenceName);
		Assert.Contains("IsOnline: False", Out);
		// With DEBUG_FORCE_LOCALRESOURCES on, the build's config is copied into dir on the first
		// run.
		Assert.Contains("<config type=\"killSwitch\">0</config>", File.ReadAllText(Path.Combine(dir, "config.xml")));
		Assert.Equal(7, PlayerPrefs.GetInt("maxAge"));
		Assert.Equal(Today, PlayerPrefs.GetInt("lastDateOnline"));
		Assert.True(Cp.informationReady && Cp.productsReady && Cp.moreAppsReady);
		// The build's promo icon is 1 pixel wide, and tests use that width to tell which copy of
		// an icon was loaded.
		Assert.Equal(1, Icon(G("textureSplashIconPromo")).width);
		Assert.True(CrossPromotionSettings.isVisibleOnScreen);

		// hide and show are called directly on the controller singleton. hide takes the banner and
		// menus off screen and clears isVisibleOnScreen, and show brings the banner's appear
		// sequence back.
		Cp.hide();
		Do("wait 1");
		Assert.False(G("mc_splashBanner").activeSelf || G("gob_informationMenu").activeSelf);
		Assert.False(CrossPromotionSettings.isVisibleOnScreen);
		Cp.show();
		Do("wait 3");
		Assert.True(CrossPromotionSettings.isVisibleOnScreen);
		Assert.Equal("splash_appear", Clip("mc_splashBanner").curPlayingSequenceName);
		Assert.Contains("tap mc_btnParent", Game.Look());
	}

	[Fact]
	public void ParentButtonAskedASumAnsweredRightOpensTheInformationPage()
	{
		Start();
		Do("click 72 717", "wait 0.6");
		Assert.Equal(Page.unlockParents, Cp.currentPage);
		// The question is a single digit, an operator, a single digit and a question mark.
		Assert.Matches(@"Text textQuestion: \d [-+*] \d \?", Out);
		Assert.Contains("tap btnAnswer", Game.Look());
		Gate(null);
		Assert.Equal(Page.information, Cp.currentPage);
		Assert.False(G("textQuestion").activeSelf);
		Assert.True(G("mc_moreGames").activeSelf);
		Assert.Equal("information", Clip("mc_moreGames").currentFrameLabel);
		Assert.Equal(Cp.informationPos, G("gob_informationMenu").transform.position);
		Assert.True(CrossPromotionSettings.isActive);
	}

	[Fact]
	public void InformationPageLaysOutTheXmlAndCustomLinkOneOpensItsUrl()
	{
		Start();
		Gate();
		// The text is passed as the assertion message so a failure names the missing item.
		foreach (string t in new[] { "For parents", "About the game", "Build a boat, sail to the farm and help out.", "The farm", "Visit us", "Our website", "Privacy" })
			Assert.True(Shown(t).activeInHierarchy, t);
		Assert.False(G("textCustomLinkBtn3").activeSelf);
		// Custom link 2's text starts hidden and only appears when its button is toggled on (see
		// the layout test).
		Assert.False(Shown("We collect no personal data.").activeSelf);
		Assert.Equal(1, Icon(G("texturePicture(Clone)")).width);
		// Point 800,563 is custom link 1, which opens its URL instead of toggling a text.
		Do("click 800 563");
		Assert.Contains("OpenURL: http://promo.example/website", Out);
	}

	[Fact]
	public void ProductsPageShowsTheTilesAndATileOpensItsLink()
	{
		Start();
		Gate();
		// The middle page button at x 512 switches to products, moving that menu to productsPos
		// and the information menu off screen.
		Do("click 512 624", "wait 0.5");
		Assert.Equal(Page.products, Cp.currentPage);
		Assert.Equal(Cp.productsPos, G("gob_productsMenu").transform.position);
		Assert.Equal(Cp.offScreenPos, G("gob_informationMenu").transform.position);
		// "Tractor\ntoy" shows that tile headlines are wrapped by the line breaker.
		Assert.Equal(new[] { "Farm book", "Tractor\ntoy", "Boat toy" }, G("gob_productsMenu").GetComponentsInChildren<appTile>().Select(t => t.transform.Find("text").GetComponent<TextMesh>().text));
		Assert.All(G("gob_productsMenu").GetComponentsInChildren<appTile>(), t => Assert.NotNull(Icon(t.transform.Find("textureIconProductTile").gameObject)));
		Do("click 712 504");
		Assert.Contains("OpenURL: http://promo.example/products/tractor", Out);
	}

	[Fact]
	public void MoreAppsButtonThroughTheGateOpensTheFeaturedAppAndTiles()
	{
		Start();
		// Passing the more-apps button to Gate makes the gate lead to the more-apps page instead
		// of information.
		Gate("click 856 115");
		Assert.Equal(Page.moreApps, Cp.currentPage);
		Assert.Equal("more_apps", Clip("mc_moreGames").currentFrameLabel);
		Assert.Equal("Ice cream truck", Text("featuredHeadlineText"));
		Assert.Equal(1, Icon(G("textureIcon")).width);
		Assert.Equal(3, Host.Objects().Count(g => g.name == "appTile(Clone)"));
		// The first click hits the featured app and the second hits a tile, so both links must
		// appear in the log.
		Do("click 400 500", "click 385 216");
		Assert.Contains("OpenURL: http://promo.example/apps/icecream", Out);
		Assert.Contains("OpenURL: http://promo.example/apps/garbagetruck", Out);
	}

	[Fact]
	public void ShortTapOpensALinkAfterItsSoundAHeldOneDoesNotAndDraggingScrolls()
	{
		Start();
		Gate();
		Do("click 115 205");
		string o = Out;
		// The URL must be logged after the last button sound, meaning the link opens only after
		// its sound has played.
		int url = o.IndexOf("OpenURL: http://promo.example/visit");
		Assert.True(url > o.LastIndexOf("Sound: play snd_btn1"));
		// A press held 0.6 s before release counts as a hold, not a tap, so the count of opened
		// links stays at one.
		Do("press 115 205", "wait 0.6", "release");
		Assert.Equal(1, Count("OpenURL: http://promo.example/visit"));
		float y = G("gob_informationMenu").transform.position.y;
		Do("press 115 205", "drag 115 215", "release", "wait 1");
		// A 10-point drag moves the page by 10 × 1200 / 768 ≈ 15.6 units in y.
		Near(y + 10 * 1200f / 768, G("gob_informationMenu").transform.position.y);
	}

	[Fact]
	public void PageButtonsSwitchPagesOneLitAtATimeAndCloseReturnsToTheBanner()
	{
		Start();
		Gate();
		// The right page button at x 784 goes to more apps, leaving products off screen.
		Do("click 512 624", "wait 0.5", "click 784 624", "wait 0.5");
		Assert.Equal(Page.moreApps, Cp.currentPage);
		Assert.Equal(Cp.moreAppsPos, G("gob_moreAppsMenu").transform.position);
		Assert.Equal(Cp.offScreenPos, G("gob_productsMenu").transform.position);
		// A page button's state is read from the red channel of its text colour: about 0.3125 when
		// lit and 1 when not.
		Func<string, float> red = b => G(b).transform.Find("text").renderer.material.color.r;
		Near(0.3125f, red("mc_btnMoreAppsMenu"));
		Near(1, red("mc_btnProducts"));
		Near(1, red("mc_btnInformation"));
		// Clicking the button of the page already shown must play no sound.
		int sounds = Count("Sound: play");
		Do("click 784 624", "wait 0.5");
		Assert.Equal(sounds, Count("Sound: play"));
		Do("click 240 624", "wait 0.5");
		Assert.Equal(Page.information, Cp.currentPage);
		// Point 962,634 is the close button. It returns to the banner's splash_on frame and clears
		// isActive.
		Do("click 962 634", "wait 0.5");
		Assert.Equal(Page.none, Cp.currentPage);
		Assert.False(G("mc_moreGames").activeSelf);
		Assert.Equal("splash_on", Clip("mc_splashBanner").currentFrameLabel);
		Assert.False(CrossPromotionSettings.isActive);
	}

	[Fact]
	public void OldVersionAsksForTheUpdateOkOpensTheStoreCancelLetsTheBannerOn()
	{
		CrossPromotionSettings.BUNDLEVERSION = "1.3"; // fewer parts than the config's 1.0.0, and newer
		Start();
		Assert.DoesNotContain("Version outdated!", Out);
		CrossPromotionSettings.BUNDLEVERSION = "0.9.0";
		Start();
		Assert.Contains("Version outdated!", Out);
		Assert.Contains("Text text: A new version of this app is out. Please update it.", Out);
		// While the update dialog is up, the banner does not play.
		Assert.False(Clip("mc_splashBanner").isPlaying);
		// OK at 384,224 opens the store link from the config, and Cancel at 640,224 closes the
		// dialog and lets the banner appear.
		Do("click 384 224");
		Assert.Contains("OpenURL: http://promo.example/apps/foodapp", Out);
		Do("click 640 224", "wait 4");
		Assert.Equal("kill_disapper", Clip("mc_killDialog").curPlayingSequenceName);
		Assert.Equal("splash_appear", Clip("mc_splashBanner").curPlayingSequenceName);
		Assert.False(CrossPromotionSettings.isActive);
		// Unlike the kill switch, cancelling the update prompt never quits.
		Assert.DoesNotContain("Quit", Out);
	}

	[Fact]
	public void EscapeOpensTheQuitDialogEscapeOrCancelClosesItQuitQuits()
	{
		Start();
		Do("key Escape");
		// Escape brings up the quit dialog and switches the cross-promotion off (enabled false)
		// while it is shown.
		Assert.Equal("appear", Clip("mc_quitDialog").curPlayingSequenceName);
		Assert.False(CrossPromotionSettings.enabled);
		// Cancel is at 640,288 and quit at 384,288. The one-second waits keep each Escape past the
		// half-second debounce checked in the last test.
		Do("wait 1", "click 640 288", "wait 1");
		Assert.Equal("disapper", Clip("mc_quitDialog").curPlayingSequenceName);
		Assert.True(CrossPromotionSettings.enabled);
		Do("key Escape", "wait 1", "key Escape", "wait 1");
		Assert.Equal("disapper", Clip("mc_quitDialog").curPlayingSequenceName);
		Do("key Escape", "wait 1", "click 384 288");
		Assert.Contains("Quit accepted", Out);
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void TextsWrapToTheirWidthAndThePagesFitTheScreen()
	{
		Start();
		// Checks the line breaker wrapping the featured text.
		Assert.Equal("Drive the truck and serve ice\ncream.", Text("featuredText"));
		// The pages are scaled by the screen's aspect over 1.775, so 1024 / 768 / 1.775 ≈ 0.751.
		// The x check works out to 10000 − 1065 + 0.249 × 1065 ≈ 9200.
		float s = 1024f / 768 / 1.775f;
		Near(s, G("mc_moreGames").transform.localScale.x);
		Near(10000 - 1065 + (1 - s) * 1065, G("mc_moreGames").transform.position.x);
		Camera cam = G("CrossPromotionCamera").GetComponent<Camera>();
		// The banner buttons must land on the screen points the other tests click.
		Near(72, cam.WorldToScreenPoint(G("mc_btnParent").transform.position).x);
		Near(856, cam.WorldToScreenPoint(G("mc_btnMoreApps").transform.position).x);
		Color c = G("textCustomLinkBtn2").renderer.material.color;
		// Custom link 2's text colour has blue at 120/255 ≈ 0.47 and red at full.
		Near(120 / 255f, c.b);
		Near(1, c.r);
	}

	[Fact]
	public void ButtonPressesPlayTheirSounds()
	{
		Start();
		Gate();
		// Gate already played snd_btn1 for the banner button and the taps. Page buttons add one
		// snd_btn1 each, and close adds one snd_btn2.
		int one = Count("Sound: play snd_btn1"), two = Count("Sound: play snd_btn2");
		Assert.True(one > 0);
		Do("click 512 624", "wait 0.5");
		Assert.Equal(one + 1, Count("Sound: play snd_btn1"));
		Do("click 962 634", "wait 0.5");
		Assert.Equal(two + 1, Count("Sound: play snd_btn2"));
	}

	// loadConfigFile, offline with DEBUG_FORCE_LOCALRESOURCES off and a copy younger than maxAge: the copy, not saved again.
	// killSwitch 1: the kill text with no way on, OK and Cancel both quit.
	[Fact]
	public void SavedConfigWithTheKillSwitchOnShowsTheKillTextAndBothButtonsQuit()
	{
		CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES = false;
		// Every ">0</config>" in the build's config becomes ">1</config>", which turns on the
		// killSwitch, and the kill text is shortened so it can be found in the log.
		File.WriteAllText(Path.Combine(dir, "config.xml"), File.ReadAllText(Path.Combine(Res, "config.xml"))
			.Replace(">0</config>", ">1</config>").Replace("This app is no longer available.", "Closed."));
		PlayerPrefs.SetInt("maxAge", 7);
		// Yesterday's stamp and a max age of 7 make the saved copy 1 day old, so it is used as it
		// is and lastDateOnline is not moved.
		PlayerPrefs.SetInt("lastDateOnline", Today - 1);
		Start();
		Assert.Contains("The used config-file is 1 days old", Out);
		Assert.DoesNotContain("Saving config file", Out);
		Assert.Equal(Today - 1, PlayerPrefs.GetInt("lastDateOnline"));
		Assert.Contains("Text text: Closed.", Out);
		// OK and Cancel each log one quit line and request a quit.
		Do("click 384 224", "click 640 224", "wait 1");
		Assert.Equal(2, Count("Application \tQuit!!"));
		Assert.True(Host.QuitRequested);
		// The kill dialog stays in its appear sequence and the banner never plays.
		Assert.Equal("kill_appear", Clip("mc_killDialog").curPlayingSequenceName);
		Assert.False(Clip("mc_splashBanner").isPlaying);
	}

	// An age past maxAge (within the year, and over years) saves the config again and dates it today.
	[Fact]
	public void ConfigOlderThanMaxAgeIsSavedAgainAndDatedToday()
	{
		string saved = Path.Combine(dir, "config.xml");
		// Today − 10 is past maxAge within the stamp's arithmetic, and Today − 2000 is two years
		// back.
		foreach (int last in new[] { Today - 10, Today - 2000 })
		{
			// The placeholder makes the killSwitch check pass only if the config was written
			// again.
			File.WriteAllText(saved, "<old />");
			PlayerPrefs.SetInt("maxAge", 7);
			PlayerPrefs.SetInt("lastDateOnline", last);
			// A tenth of a second is enough here because the config is loaded at start.
			Start(0.1f);
			Assert.Equal(Today, PlayerPrefs.GetInt("lastDateOnline"));
			Assert.Contains("<config type=\"killSwitch\">0</config>", File.ReadAllText(saved));
		}
		// Only the first pass logs a 10-day age. The save count covers both passes.
		Assert.Contains("The used config-file is 10 days old", Out);
		Assert.Equal(2, Count("Saving config file"));
	}

	// Online: the config from a server on 127.0.0.1 (max-age from Cache-Control), the three content XMLs and icons fetched and saved.
	// Then the server fails (error pages, an empty info): the saved copies stand in and the banner still comes.
	// Last, with no debug override, a probe still unanswered after its 2 s leaves the device offline.
	[Fact]
	public void OnlineConfigReadsMaxAgeFromTheHeaderAndTheFetchedContentIsSaved()
	{
		// Binding a listener to port 0 gets a free port from the OS, then frees it so HttpListener
		// can take it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add(site);
		server.Start();
		// A backstop that closes the server after 30 s even if the test never reaches its finally
		// block.
		Task.Delay(30000).ContinueWith(_ => server.Close());
		// Requests arrive on the server loop's thread-pool thread, so the requested names go into
		// a concurrent queue.
		ConcurrentQueue<string> asked = new ConcurrentQueue<string>();
		bool failing = false;
		Task.Run(async () =>
		{
			while (server.IsListening)
			{
				HttpListenerContext x;
				// Closing the listener makes GetContextAsync throw, which ends the loop.
				try { x = await server.GetContextAsync(); } catch { return; }
				// "_online" is stripped from the requested name, so info_online.xml is served from
				// Res's info.xml.
				string name = x.Request.Url.AbsolutePath.Trim('/'), file = Path.Combine(Res, name.Replace("_online", ""));
				asked.Enqueue(name);
				if (failing)
				{
					// In failing mode every request gets a 500 with a text body, except
					// info_online.xml, which gets an empty 200.
					if (name != "info_online.xml") // an error page; the info an empty answer
					{
						x.Response.StatusCode = 500;
						x.Response.OutputStream.Write(Encoding.UTF8.GetBytes("Server error"));
					}
					x.Response.Close();
					continue;
				}
				// Text files have the build's content base URL and the bare promoIcon value
				// rewritten to this server, so the game fetches everything from 127.0.0.1. PNGs
				// are sent byte for byte.
				byte[] body = name.EndsWith(".png") ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(File.ReadAllText(file)
					.Replace("http://promo.example/crosspromotiontest/", site).Replace(">promoIcon<", ">" + site + "promoIcon.png<"));
				if (name == "config.xml")
					x.Response.Headers["Cache-Control"] = "public, max-age=259200"; // 3 days in seconds
				x.Response.OutputStream.Write(body);
				x.Response.Close();
			}
		});
		// The splash, run until the banner plays while the server answers in the background.
		void StartUntilTheBanner()
		{
			Game.Start("scene_010_Splash");
			// Frames run with short sleeps until the banner plays, giving the background fetches
			// real time: at most 1000 frames, at least about 5 s of sleep.
			for (int i = 0; i < 1000 && !Clip("mc_splashBanner").isPlaying; i++)
			{
				Host.Frame();
				Thread.Sleep(5);
			}
		}
		try
		{
			CrossPromotionSettings.SINGLE_CONFIGFILE_URL = site + "config.xml";
			CrossPromotionSettings.DEBUG_IS_ONLINE = true;
			StartUntilTheBanner();
			Assert.Contains("IsOnline: True", Out);
			Assert.Equal(3, PlayerPrefs.GetInt("maxAge"));
			// Subset checks that every name the game asked for is among these five.
			Assert.Subset(asked.ToHashSet(), new HashSet<string> { "config.xml", "info_online.xml", "products_online.xml", "applinks_online.xml", "promoIcon.png" });
			Assert.Contains(site + "info_online.xml", File.ReadAllText(Path.Combine(dir, "config.xml")));
			Assert.Contains("Our website", File.ReadAllText(Path.Combine(dir, "info.xml")));
			Assert.Contains("Farm book", File.ReadAllText(Path.Combine(dir, "products.xml")));
			Assert.Contains("Fire engine", File.ReadAllText(Path.Combine(dir, "applinks.xml")));
			Assert.True(File.Exists(Path.Combine(dir, "promoIcon.png")));
			Assert.Equal(1, Icon(G("textureSplashIconPromo")).width);
			Assert.True(Clip("mc_splashBanner").isPlaying);

			failing = true;
			asked.Clear();
			// Turning local resources off and dating the copy ten days back (past the 3-day max
			// age) makes the game fetch the content again from the saved config's URLs.
			CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES = false;
			PlayerPrefs.SetInt("lastDateOnline", Today - 10); // past max-age: content is being updated
			StartUntilTheBanner();
			// The config request itself fails, so the info URL can only come from the saved
			// config.
			Assert.Contains("info_online.xml", asked); // from the saved config
			// Despite the error pages and the empty info, the saved XMLs still fill the pages.
			Assert.NotNull(Shown("Our website"));
			Assert.Contains("Farm book", G("gob_productsMenu").GetComponentsInChildren<appTile>().Select(t => t.transform.Find("text").GetComponent<TextMesh>().text));
			Assert.True(Clip("mc_splashBanner").isPlaying);

			// This listener is never accepted from, so a connection to it gets no answer.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			CrossPromotionSettings.SINGLE_CONFIGFILE_URL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/config.xml";
			// With the debug override off, the game probes the config URL itself. Three seconds
			// outlast the probe's 2 s, so the last IsOnline line must report False.
			CrossPromotionSettings.DEBUG_OVERRIDE_IS_ONLINE = false;
			Start(3);
			silent.Stop();
			Assert.EndsWith("False", Out.Split('\n').Last(l => l.StartsWith("IsOnline")).Trim());
		}
		finally
		{
			// Closing the server ends its request loop.
			server.Close();
		}
	}

	// Ten taps come round to the count they started from (9 wraps to 0); each tap restarts the 4 s; a wrong count closes the gate.
	[Fact]
	public void GateCountWrapsEachTapRestartsTheWaitAndAWrongAnswerCloses()
	{
		Start();
		Do("click 72 717", "wait 0.6");
		// The starting count is never the sum, so coming back to it after ten taps is a wrong
		// answer.
		string first = Text("textAnswer");
		for (int i = 0; i < 10; i++)
			Do(i == 5 ? "wait 3" : "wait 0", "click 512 352");
		Assert.Equal(first, Text("textAnswer"));
		Do("wait 3");
		Assert.True(G("textQuestion").activeSelf);
		Assert.Equal(Page.unlockParents, Cp.currentPage);
		Do("wait 1.2");
		Assert.False(G("textQuestion").activeSelf || G("btnAnswer").activeSelf);
		Assert.Equal(Page.none, Cp.currentPage);
		Assert.Equal("unlock_dissapear", Clip("mc_unlock").curPlayingSequenceName);
	}

	// overrideQuiz lets the parent through with no sum; the sums: + and - within 0..9, * of 0..4 by at most 9, 4, 3, 2; never the count shown.
	[Fact]
	public void GateSumsStayInEachOperatorsRangeAndOverrideQuizLetsThrough()
	{
		Start();
		unlockScreen gate = Cp.unlockScreen;
		// overrideQuiz is set on the controller's unlockScreen before the banner button, so the
		// gate passes straight to information without showing a question.
		gate.overrideQuiz = true;
		Do("click 72 717", "wait 1.5");
		Assert.Equal(Page.information, Cp.currentPage);
		Assert.DoesNotContain("Text textQuestion", Out);
		gate.overrideQuiz = false;
		HashSet<string> ops = new HashSet<string>();
		for (int i = 0; i < 300; i++)
		{
			// Each requestUnlock draws a new question. Three hundred draws are enough to expect
			// all three operators.
			gate.requestUnlock();
			string[] q = Text("textQuestion").Split(' ');
			int a = int.Parse(q[0]), b = int.Parse(q[2]);
			ops.Add(q[1]);
			Assert.InRange(a, 0, q[1] == "*" ? 4 : 9);
			// The table gives the largest second factor for each first factor of *, keeping the
			// product at most 9. For a = 3, b ≤ 3, so the product is at most 9. For + the bound 9
			// − a caps the sum, and for - the bound a keeps the result non-negative.
			Assert.InRange(b, 0, q[1] == "+" ? 9 - a : q[1] == "-" ? a : new[] { 0, 9, 4, 3, 2 }[a]);
			// The result is also never 0, so a draw that would give 0 must not occur.
			Assert.InRange(Sum(), 1, 9);
		}
		Assert.Equal(3, ops.Count);
	}

	// Layout steps: texts their height and 40, an image its height then its label, the link its height; a custom link's text
	// toggles with the rest; the close first closes an open custom link, on another page it closes both.
	[Fact]
	public void InformationLayoutStepsCustomLinkTogglingAndTheCloseThatClosesItFirst()
	{
		Start();
		Gate();
		Vector3 h1 = Shown("For parents").transform.position;
		// The subheading sits 90 below the h1. The body sits 170 below the h1.
		Near(h1.y - 90, Shown("About the game").transform.position.y);
		float body = Shown("Build a boat, sail to the farm and help out.").transform.position.y;
		Near(h1.y - 170, body);
		// The image is 170 below the body and 150 to the right of the texts' x. Its label is 270
		// below the body, and the link is 390 below it.
		Near(body - 170, G("texturePicture(Clone)").transform.position.y);
		Near(h1.x + 150, G("texturePicture(Clone)").transform.position.x);
		Near(body - 270, Shown("The farm").transform.position.y);
		Near(body - 390, Shown("Visit us").transform.position.y);

		GameObject privacy = Shown("We collect no personal data.");
		// Custom link 2's button at 800,525 toggles its text on and hides the rest of the page.
		// Its label lights to red ≈ 0.3125.
		Do("click 800 525");
		Assert.True(privacy.activeSelf);
		Assert.False(Shown("For parents").activeSelf || Shown("Visit us").activeSelf);
		Near(0.3125f, G("textCustomLinkBtn2").renderer.material.color.r);
		Do("click 800 525");
		Assert.False(privacy.activeSelf);
		Assert.True(Shown("For parents").activeSelf);
		Near(1, G("textCustomLinkBtn2").renderer.material.color.r);

		// With a custom link open, close only closes the link and stays on information.
		Do("click 800 525", "click 962 634", "wait 0.5");
		Assert.False(privacy.activeSelf);
		Assert.True(Shown("For parents").activeSelf);
		Assert.Equal(Page.information, Cp.currentPage);
		// After moving to products with the link open, close closes both the link and the pages.
		Do("click 800 525", "click 512 624", "wait 0.5", "click 962 634", "wait 0.5");
		Assert.False(privacy.activeSelf);
		Assert.Equal(Page.none, Cp.currentPage);
		Assert.False(G("mc_moreGames").activeSelf);
	}

	static string Items(string root, string item, string link, string icons, string head = "")
	{
		string[] icon = icons.Split(' ');
		return "<" + root + ">" + head + string.Concat(Enumerable.Range(0, 18).Select(i => "<" + item + "><headline>T" + i + "</headline><iconUrl>"
			+ icon[i % icon.Length] + "</iconUrl>" + (i > 0 ? "<" + link + ">http://p/" + i + "</" + link + ">" : "") + "</" + item + ">")) + "</" + root + ">";
	}

	// Tiles n >= first: in the columns of the first row, rows apart as the first tile of the second row is from the first.
	static void Grid(Vector3[] p, int first, int cols)
	{
		// row2 is the index of the first tile of the second row, so with 2 columns and first = 3,
		// row2 = 2.
		int row2 = first - 1;
		for (int n = first; n < p.Length; n++)
		{
			Near(p[n % cols].x, p[n].x);
			// Integer division counts whole rows after row2. With 2 columns, n = 3 gives 1 / 2 = 0
			// (same row as tile 2), and n = 4 gives 2 / 2 = 1, one row step of p[2].y − p[0].y
			// further.
			Near(p[row2].y + (p[row2].y - p[0].y) * ((n - row2) / cols), p[n].y);
		}
	}

	// Content from the saved copies (DEBUG_FORCE_LOCALRESOURCES off): an image scaled by its XML; 18 products and 18 apps
	// give 16 tiles each, the later ones in the grid; no link: the tap opens nothing; icons from the saved copy (URL's last
	// name as .png), the build, or none.
	[Fact]
	public void SavedContentScalesImagesCapsTheTileGridsAndTakesIconsFromTheCopyOrTheBuild()
	{
		CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES = false;
		byte[] png = File.ReadAllBytes(Path.Combine(Res, "promoIcon.png"));
		// Byte 19 is the low byte of the PNG's width in its IHDR header, so the 1-pixel icon
		// becomes 3 wide. This lets the assertions tell the saved copies apart from the build's
		// icon.
		png[19] = 3;
		File.WriteAllBytes(Path.Combine(dir, "tileA.png"), png);
		// Two names are saved because the image and icon URLs are matched by their last name with
		// .png: tileA and tile.A.
		File.WriteAllBytes(Path.Combine(dir, "tile.A.png"), png);
		File.WriteAllText(Path.Combine(dir, "info.xml"), "<information><item type=\"h1\">Top</item><item type=\"image\"><imageUrl>http://h/pics/tile.A.jpg</imageUrl>"
			+ "<imageWidthScale>50.0</imageWidthScale><imageHeightScale>200</imageHeightScale></item><item type=\"body\">Under</item></information>");
		File.WriteAllText(Path.Combine(dir, "products.xml"), Items("products", "product", "linkUrl", "http://h/x/tileA"));
		// The app icons cycle through a saved copy (width 3), the build's promoIcon (width 1) and
		// "none" (no texture), matching the i % 3 table below.
		File.WriteAllText(Path.Combine(dir, "applinks.xml"), Items("appLinks", "appLink", "linkUrlAndroid", "http://h/icons/tile.A.jpg promoIcon none",
			"<appLinkFeatured><headline>F</headline><body>B</body><iconUrl>promoIcon</iconUrl><linkUrlAndroid>http://p/f</linkUrlAndroid></appLinkFeatured>"));
		// Under this culture '.' is the group separator, so the expected scale of 0.5 from "50.0"
		// (and 2 from 200) holds only if the XML numbers are not read with CurrentCulture.
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone(); // a device whose numbers are written 50,0
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		Start();
		GameObject image = G("texturePicture(Clone)");
		Assert.Equal(new Vector3(0.5f, 1, 2), image.transform.localScale);
		Assert.Equal(3, Icon(image).width);
		Vector3 top = Shown("Top").transform.position;
		Near(top.x + 75, image.transform.position.x);
		// The image step here is its scaled height of 200 plus 40 below the 90 from the h1.
		Near(top.y - 90 - 200 - 40, Shown("Under").transform.position.y);

		appTile[] products = G("gob_productsMenu").GetComponentsInChildren<appTile>(), apps = G("gob_moreAppsMenu").GetComponentsInChildren<appTile>();
		// 18 items give 16 tiles each. The products grid has 2 columns with tile 2 starting the
		// second row, and the apps grid has 4 columns with tile 4 starting it.
		Assert.Equal(16, products.Length);
		Assert.Equal(16, apps.Length);
		Grid(products.Select(t => t.transform.position).ToArray(), 3, 2);
		Grid(apps.Select(t => t.transform.position).ToArray(), 5, 4);
		Assert.All(products, t => Assert.Equal(3, Icon(t.transform.Find("textureIconProductTile").gameObject).width));
		for (int i = 0; i < 16; i++)
			Assert.Equal(new int?[] { 3, 1, null }[i % 3], Icon(apps[i].transform.Find("textureIconAppTile").gameObject)?.width);

		Gate();
		Do("click 512 624", "wait 0.5", "click 312 504", "click 712 504", "click 784 624", "wait 0.5", "click 168 216", "click 385 216");
		Assert.Equal(new[] { "OpenURL: http://p/1", "OpenURL: http://p/1" }, Out.Split('\n').Where(l => l.StartsWith("OpenURL")).Select(l => l.Trim()));
	}

	// A drag follows the pointer, not above the top; a swipe glides on, stopping at the bottom of the page going up and at its top going down.
	[Fact]
	public void DragFollowsWithinTheBoundsAndASwipeGlidesOnToEitherEnd()
	{
		Start();
		Gate();
		Transform page = G("gob_informationMenu").transform;
		// end is where the page rests when scrolled to its bottom: the top plus the distance from
		// the h1 to the lower edge of the last link's bounds.
		float top = page.position.y, end = top + Shown("For parents").transform.position.y - Shown("Visit us").renderer.bounds.min.y;
		// A drag of 50 points the other way is held at the top.
		Do("press 500 300", "drag 500 250", "release");
		Near(top, page.position.y);
		Do("press 500 300", "drag 500 500");
		// 200 points of drag move the page 200 × 1200 / 768 = 312.5 units while the press is held.
		Near(top + 200 * 1200f / 768, page.position.y);
		// Releasing after the fast drag lets it glide on until it stops at end, and a swipe back
		// glides up to the top.
		Do("release", "wait 1");
		Near(end, page.position.y);
		Do("press 500 300", "drag 500 200", "release", "wait 1");
		Near(top, page.position.y);
	}

	// A tiny text of one unit a letter, 15 wide.
	[Fact]
	public void LineBreakerBreaksAtTheLastSpaceAndALongWordAtTwentyLetters()
	{
		// Built without the splash: a bare TextMesh and renderer with the breaker given a width of
		// 15.
		Host.Reset();
		GameObject g = new GameObject("text");
		g.AddComponent<TextMesh>().characterSize = 2;
		g.AddComponent<MeshRenderer>();
		textLineBreaker b = g.AddComponent<textLineBreaker>();
		b.setBoundsX(15);
		b.setText("abcdefghij klmnopq rstuvwxyz");
		Assert.Equal("abcdefghij klmnopq\nrstuvwxyz", g.GetComponent<TextMesh>().text);
		b.setText("abcdefghijklmnopqrstuvwxyz");
		// A word with no space is cut after its twentieth letter.
		Assert.Equal("abcdefghijklmnopqrst\nuvwxyz", g.GetComponent<TextMesh>().text);
	}

	class Receiver : MonoBehaviour
	{
		public List<GameObject> got = new List<GameObject>();
		/// <summary>
		/// Records the sender argument of each onTap message it receives.
		/// </summary>
		void onTap(GameObject sender) { got.Add(sender); }
	}

	static closeButton Toggle(Transform parent)
	{
		GameObject g = new GameObject("button");
		g.transform.parent = parent;
		g.AddComponent<TextMesh>();
		g.AddComponent<MeshRenderer>();
		// Green 0 makes the button's off colour (1, 0, 1).
		g.AddComponent<textColor>().g = 0;
		closeButton b = g.AddComponent<closeButton>();
		b.text = g;
		b.toggleButton = true;
		b.msg = "onTap";
		return b;
	}

	// Toggle on: its on text (or its on colour), message sent up or relayed with the sender, sisters forced off; off: its off text and colour.
	[Fact]
	public void ToggleButtonsShowOnAndOffTextsAndColoursForceSistersOffAndRelay()
	{
		Host.Reset();
		Receiver r = new GameObject("receiver").AddComponent<Receiver>();
		closeButton a = Toggle(null), b = Toggle(r.transform);
		a.toggledOnText = "on";
		a.toggledOffText = "off";
		a.relayingReceiver = r.gameObject;
		a.btnSister1 = b;
		// b's on colour is pure blue, given per channel on 0..255.
		b.onR = 0;
		b.onG = 0;
		b.onB = 255;
		// One frame lets the new components start before their mouse handlers are called by
		// message.
		Host.Frame();
		Func<closeButton, Color> colour = x => x.renderer.material.color;
		// b has no relay receiver, so its message goes up to its parent r with no sender, which is
		// the null first entry in r.got.
		b.SendMessage("OnMouseDown");
		Assert.Equal(new Color(0, 0, 1), colour(b));
		// Toggling a on shows its on text, relays onTap to r with a as sender, and forces sister b
		// back to its off colour.
		a.SendMessage("OnMouseDown");
		Assert.Equal("on", a.GetComponent<TextMesh>().text);
		Assert.Equal(new Color(1, 0, 1), colour(b));
		// Toggling a off again shows its off text and colour and relays a second time.
		a.SendMessage("OnMouseDown");
		Assert.Equal("off", a.GetComponent<TextMesh>().text);
		Assert.Equal(new Color(1, 0, 1), colour(a));
		Assert.Equal(new GameObject[] { null, a.gameObject, a.gameObject }, r.got);
	}

	// Escape does nothing within half a second of the start or of the last Escape, nor once the cross-promotion is off screen.
	[Fact]
	public void EscapeIsIgnoredSoonAfterTheLastAndWhileTheCrossPromotionIsOffScreen()
	{
		// The first Escape comes within half a second of the start and is ignored.
		Start(0.1f);
		Do("key Escape");
		Assert.True(CrossPromotionSettings.enabled);
		// The second of two back-to-back Escapes falls inside the half second and is ignored, so
		// the dialog stays open instead of closing.
		Do("wait 5", "key Escape", "key Escape");
		Assert.Equal("appear", Clip("mc_quitDialog").curPlayingSequenceName);
		Do("wait 1", "click 640 288", "wait 1");
		// Once hide has taken the cross-promotion off screen, Escape neither opens the dialog nor
		// disables the settings.
		Cp.hide();
		Do("wait 1", "key Escape");
		Assert.False(CrossPromotionSettings.isVisibleOnScreen);
		Assert.Equal("disapper", Clip("mc_quitDialog").curPlayingSequenceName);
		Assert.True(CrossPromotionSettings.enabled);
	}
}
