/*
 * Runs the cross-promotion overlay. On Start it records where the three menus sit in the scene,
 * moves them off-screen and decides whether the device is online. loadConfigFile then reads a
 * config XML from a download, a saved copy or a bundled resource. That config can set a kill or
 * minimum-version state and can replace the three menu XML URLs, so the menu XML loads start only
 * afterwards. show() starts startIt, which waits for the config step, shows the kill dialog when
 * needed, and waits until all three public ready flags are true before the splash banner appears.
 * currentPage decides which menu is placed on-screen and, through Update, sets the shared
 * CrossPromotionSettings.isActive flag, which makes hide() do nothing while a page is open.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Linq;

public class crossPromotionController : MonoBehaviour {
	/// <summary>
	/// Outcome of the config step. It is online only when a connection was found; versionOld and
	/// killApp come from config entries and make startIt show the kill dialog.
	/// </summary>
	private enum eSinglefileUrlResult {
		online,
		offline,
		versionOld,
		killApp
	}
	
	/// <summary>
	/// none means no page is open; any other value makes Update set CrossPromotionSettings.isActive
	/// to true.
	/// </summary>
	public enum eCurrentPage {
		none,
		unlockParents,
		unlockMoreApps,
		parents,
		information,
		moreApps,
		products,
		campaign
	}
	/// <summary>
	/// Seconds that waitSplashBanner waits, after the featured icon is ready, before the banner
	/// plays its appear animation.
	/// </summary>
	public float spawnTime = 2.0f;

	public Vector3 offScreenPos;  
	public FlashMovieClip mcSplashBanner;  
	public FlashMovieClip mcUnlock;  
	public FlashMovieClip mcMoreGames;  
	public GameObject gobKillDialog;  
	private bool killDialogOn = false;  
	public unlockScreen unlockScreen;
	public GameObject textureSplashIconPromo;
	public eCurrentPage currentPage = eCurrentPage.none;
	private eCurrentPage lastPage;
	private bool unlocked = false;
	
	private GameObject gobInformation; 
	private GameObject gobProducts; 
	private GameObject gobMoreApps;
	/// <summary>
	/// On-screen positions of the three menus, recorded in Start and restored by switchMenu; at all
	/// other times the menus sit at offScreenPos.
	/// </summary>
	public Vector3 informationPos;  
	public Vector3 productsPos;  
	public Vector3 moreAppsPos;
	
	private string killText = string.Empty;
	private string minimumVersionText = string.Empty;
	private string thisAppLink = string.Empty;
	private string linkTagName = string.Empty;
	
	private bool iconReady = false;
	/// <summary>
	/// startIt polls these public flags once a second, and this class only reads them, so the
	/// splash banner cannot appear until all three are true.
	/// </summary>
	public bool informationReady = false;
	public bool moreAppsReady = false;
	public bool productsReady = false;
	
	// Config file URL's
	private string xmlSingleFileConfigUrl = "config"; 
	/// <summary>
	/// Default menu XML locations. loadConfigFile replaces each one when the config has infoXmlUrl,
	/// productsXmlUrl or moreAppsXmlUrl, which is why the menu loads start only after it finishes.
	/// </summary>
	private string xmlInformationUrl = "http://promo.example/crosspromotiontest/info_online.xml";
	private string xmlProductsUrl = "http://promo.example/crosspromotiontest/products_online.xml";
	private string xmlMoreAppsUrl = "http://promo.example/crosspromotiontest/applinks_online.xml";
	/// <summary>
	/// Stays offline unless loadConfigFile runs with a connection; config entries can then change
	/// it to versionOld or killApp.
	/// </summary>
	private eSinglefileUrlResult singlefileUrlResult = eSinglefileUrlResult.offline;
	/// <summary>
	/// Set when config handling ends; startIt waits on it frame by frame.
	/// </summary>
	private bool onlineCheckDone = false;
	
	private string debugString;
	
	private static crossPromotionController instance;
	/// <summary>
	/// Returns the registered instance, or creates a new GameObject with this component if there is
	/// none. Awake overwrites instance, so the component that woke most recently wins.
	/// </summary>
	public static crossPromotionController Instance
	{
		get {
			if (instance == null) {
				instance = new GameObject("crossPromotionController").AddComponent<crossPromotionController>();
			}
			return instance;
		}
	}
	
	private void Awake () {
		instance = this;
		linkTagName = "linkUrlAndroid";
	}
	    
	private void Start () {	
		print (" !  !  !  !  CrossPromotionSettings.BUNDLEVERSION is: " + CrossPromotionSettings.BUNDLEVERSION + " !  !  !  !");
		// Start off with the unlock movieclip not visible.
		mcUnlock.gotoAndStop(30);
		
	    gobInformation = GameObject.Find( "gob_informationMenu");
	    gobProducts = GameObject.Find( "gob_productsMenu");
	    gobMoreApps = GameObject.Find( "gob_moreAppsMenu");
	    
	    // Positions are recorded before the menus are moved away, because switchMenu puts them
	    // back at exactly these points.
	    informationPos = gobInformation.transform.position;
	    productsPos = gobProducts.transform.position;
	    moreAppsPos = gobMoreApps.transform.position;
	    
	    gobInformation.transform.position = offScreenPos; 
	    gobProducts.transform.position = offScreenPos; 
	    gobMoreApps.transform.position = offScreenPos; 
	    
	    mcMoreGames.gameObject.SetActive(false);
	    
	    StartCoroutine("startWaitCheckForOnline");
	}
	
	/// <summary>
	/// Sets CrossPromotionSettings.isOnline, waits for loadConfigFile to finish, then starts the
	/// three menu loads. The debug override skips the probe. No reachability and carrier data both
	/// count as offline, so only a non-carrier connection is probed.
	/// </summary>
	private IEnumerator startWaitCheckForOnline () {

	    if (CrossPromotionSettings.DEBUG_OVERRIDE_IS_ONLINE) {
		   CrossPromotionSettings.isOnline = CrossPromotionSettings.DEBUG_IS_ONLINE;
		} else {
			if (Application.internetReachability == NetworkReachability.NotReachable || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
				CrossPromotionSettings.isOnline = false;
			} else {
				// make a dummy call, to see if we are online or offline
				xmlSingleFileConfigUrl = CrossPromotionSettings.SINGLE_CONFIGFILE_URL;
				// The probe gets a fixed 2 seconds. A request still running after that, or one
				// that failed, means offline; the request is not awaited any longer than that.
				WWW wwwDummy = new WWW( xmlSingleFileConfigUrl );
				yield return new WaitForSeconds(2);
				CrossPromotionSettings.isOnline = (wwwDummy.isDone && wwwDummy.error==null);
			}
		}

	    print ("IsOnline: " + CrossPromotionSettings.isOnline);

		yield return StartCoroutine("loadConfigFile");

		print(" Singlefileconfigfile result: " + singlefileUrlResult);

		switch (singlefileUrlResult) {
			case eSinglefileUrlResult.online:
				break;
			case eSinglefileUrlResult.offline:
				break;
			case eSinglefileUrlResult.versionOld:
				break;
			case eSinglefileUrlResult.killApp:
				break;
			default:
				break;
		}
		
		// The menu loads come after the config step so that they use any URLs the config replaced.
		onlineCheckDone = true;
		loadXMLMoreApps();
		loadXMLInformation();
		loadXMLProducts();
	}
    
    /// <summary>
    /// Gets the config XML text, saves it when its age calls for that, then applies its config
    /// entries. Sources are tried in order: a download when online, then the saved config.xml in
    /// persistentDataPath, then the bundled resource.
    /// </summary>
    private IEnumerator loadConfigFile() {
    	
		string _singleFileConfigUrl = "config";		
		string _xmlUnparsedConfig = string.Empty;
		XDocument _xmlDoc;

		// Day stamp computed as year*1000 plus day of year, so day 45 of year Y gives Y*1000+45.
		// PlayerPrefs.GetInt returns 0 when lastDateOnline was never saved.
		int currentDate = (System.DateTime.Now.Year * 1000) + System.DateTime.Now.DayOfYear;
		int lastDateOnline = PlayerPrefs.GetInt("lastDateOnline");
		int maxAge = 7;
		bool maxKeyDefined = true;
		bool updateConfigFile = false;    	

    	// With no stored maxAge, no saved copy is relied on, and the config is saved during this
    	// run.
    	if (!PlayerPrefs.HasKey("maxAge")) {
	    	maxKeyDefined = false;
	    	updateConfigFile = true;
	    }    	
    	
    	if (maxKeyDefined) {
	    	maxAge = PlayerPrefs.GetInt ("maxAge");
	    	int age = 0;
	    	// A gap larger than 366 means the year changed. Example: stored day 360 of year Y,
	    	// today day 10 of Y+1. The gap is 650 and years is 1, so lastDateOnline becomes
	    	// (Y+1)*1000+360 and age = 10 + (366-360) + 0 = 16.
	    	if ((currentDate-lastDateOnline) > 366) {
	    		int years = (currentDate/1000)-(lastDateOnline/1000);
		    	lastDateOnline += years*1000;
	    		age = System.DateTime.Now.DayOfYear + (((System.DateTime.Now.Year*1000)+366) - lastDateOnline) + (years>1?(years)*365:0);
	    		if (age > maxAge) {
	    			updateConfigFile = true;
	    		}
	    	} else {
		    	// Within one year, today day 45 against a stored day 40 gives age 5. A stored
		    	// stamp later than today gives a negative age, which also forces a save.
		    	age = currentDate - lastDateOnline;
		    	if (age < 0 || age > maxAge) {
		    		updateConfigFile = true;
		    	}
	    	}
			print ("The used config-file is " + age + " days old");
	    }
	 
	 	if (CrossPromotionSettings.DEBUG_FORCE_UPDATE_CONFIGFILE) {
	 		updateConfigFile = true;
	 	}
	 	
	    if (CrossPromotionSettings.isOnline) {
    		singlefileUrlResult = eSinglefileUrlResult.online;
		    _singleFileConfigUrl = CrossPromotionSettings.SINGLE_CONFIGFILE_URL;
	 		WWW wwwConfig = new WWW(_singleFileConfigUrl);		    	
	    	yield return wwwConfig;
	    	
	    	string maxAgeFromHeader = string.Empty;
	    	// max-age is given in seconds and is turned into whole days. For the header "public,
	    	// max-age=604800", the split yields " max-age=604800", which gives 604800/86400 = 7.
	    	// int.Parse throws on a value it cannot read.
	    	if (wwwConfig.responseHeaders.TryGetValue("CACHE-CONTROL", out maxAgeFromHeader)) {
				// get max-age, and try to convert it into an int
				string[] delimt = maxAgeFromHeader.Split(',', ';');
				for (int i = 0; i<delimt.Length; i++) {
					if (delimt[i].Contains("max-age")) {
						string[] maxageVal = delimt[i].Split('=');
						maxAge = int.Parse(maxageVal[1]) / 86400;
						break;
					}
				}
			}

		    // A download error leaves the text empty, which sends control into the local fallbacks
		    // below.
		    _xmlUnparsedConfig = wwwConfig.error == null ? wwwConfig.text : string.Empty;	
	    }
	    // offline, or the download failed: the saved copy or the build's config
	    if (_xmlUnparsedConfig == string.Empty) {
		    if (!CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES) {
				// The saved copy is read only when maxAge is stored, and maxAge is written
				// together with config.xml.
				if (maxKeyDefined) {
			   		string filepath = Application.persistentDataPath+"/config.xml";
			   		if( System.IO.File.Exists( filepath )) {
						XmlDocument localeConfig = new System.Xml.XmlDocument();
						// A null XmlResolver stops Load from fetching external entities or DTDs.
						localeConfig.XmlResolver = null;
						localeConfig.Load(filepath);
						_xmlUnparsedConfig = localeConfig.InnerXml;
					} else {
			   			print (" Couldn't find local config file ("+Application.persistentDataPath+"/config.xml), loading config.xml included in build");
			   		}
		    	}
		    }
	    	if (_xmlUnparsedConfig == string.Empty) { 	
		     	TextAsset xmlFile = Resources.Load(_singleFileConfigUrl) as TextAsset;
		     	if (xmlFile == null) {
					Debug.LogError("Couldn't find xml-recource named: " + _singleFileConfigUrl);
		     	} else {
				    _xmlUnparsedConfig = xmlFile.text;
				}
			}
		}
			
		// Throws when every source left the text empty.
		_xmlDoc = XDocument.Parse(_xmlUnparsedConfig);

		// Saving records today's stamp and the current maxAge (the header value, if one was read).
		// It also sets isUpdatingContent, which tells loadXml to save the menu files it downloads;
		// startIt clears the flag once all menus are ready.
		if (updateConfigFile) {			
			PlayerPrefs.SetInt("lastDateOnline", currentDate);
			PlayerPrefs.SetInt("maxAge", maxAge);
			print (" Saving config file, CurrentDate: " + currentDate);
			print (" Setting max-age: " + maxAge);
			
			_xmlDoc.Save (Application.persistentDataPath+"/config.xml");
			CrossPromotionSettings.isUpdatingContent = true;
		}
		
		// The type attribute of each config element picks the setting; unknown types are ignored,
		// and a missing type attribute throws. When both minimumVersion and killSwitch trigger,
		// whichever comes later in the document sets singlefileUrlResult.
		foreach (XElement _linkNode in _xmlDoc.Root.Descendants("config")) {
			string _type = _linkNode.Attribute("type").Value;
			switch (_type) {
			case "minimumVersion":
				string strMinimumVersion = _linkNode.Value; 
				System.Version minimumVersion = new System.Version(strMinimumVersion);
				print (" MinimumVersion: " + minimumVersion);

		        string strCurrentVersion = CrossPromotionSettings.BUNDLEVERSION;
		        // System.Version compares each component as a number. A bundle version of 1.2.0
		        // against a minimum of 1.10 compares 2 < 10, so the app counts as outdated.
		        if (new System.Version(strCurrentVersion) < minimumVersion) {
		        	singlefileUrlResult = eSinglefileUrlResult.versionOld;
		        	print ("Version outdated!");
		        }
				break;
			case "minimumVersionText":
				minimumVersionText = _linkNode.Value;
				print ("minumumVersionText: " + minimumVersionText);
				break;
			case "linkUrlAndroid":
				thisAppLink = _linkNode.Value;
				break;
			case "linkUrlIOs":
				break;
			case "killSwitch":
				int killSwitch = int.Parse(_linkNode.Value);
				print (" killSwitch: " + killSwitch);
				if (killSwitch == 1) {
		        	singlefileUrlResult = eSinglefileUrlResult.killApp;
				}
				break;
			case "killText":
				killText = _linkNode.Value;
				break;
			
			case "infoXmlUrl":
				xmlInformationUrl = _linkNode.Value;
				print (" infoXmlUrl: " + xmlInformationUrl);
				break;
			case "productsXmlUrl":
				xmlProductsUrl = _linkNode.Value;
				print (" productsXmlUrl: " + xmlProductsUrl);
				break;
			case "moreAppsXmlUrl":
				xmlMoreAppsUrl = _linkNode.Value;
				print (" moreAppsXmlUrl: " + xmlMoreAppsUrl);
				break;
			default:
				// we don't care
				break;
			}
		}
	}
	   
   	/// <summary>
   	/// Show sequence started by show(). It waits for the config step, then holds at the kill dialog
   	/// until onKillDialogClose clears killDialogOn. It then loads the featured icon, polls the
   	/// three ready flags every second, clears isUpdatingContent and starts the banner wait.
   	/// </summary>
   	private IEnumerator startIt() {

	    while (!onlineCheckDone) {
	    	yield return null;
	    }
    	
    	if (singlefileUrlResult == eSinglefileUrlResult.killApp || singlefileUrlResult == eSinglefileUrlResult.versionOld) {
    		killDialogOn = true;
    		showKilldialog(true);
    	} else {
    		showKilldialog(false);
    	}

    	
    	while (killDialogOn) {
    		yield return null;
    	}
    	
		StartCoroutine("loadIconImage");

    	while (!informationReady || !productsReady || !moreAppsReady) {
    		print("Info: " + informationReady + " Products: " + productsReady + " moreApps: " + moreAppsReady);
    		yield return new WaitForSeconds(1);
    	}

   		print("Info: " + informationReady + " Products: " + productsReady + " moreApps: " + moreAppsReady);
   		print("Yep! - Everything is loaded");
   		
   		CrossPromotionSettings.isUpdatingContent = false;

		StartCoroutine("waitSplashBanner");
	}

	/// <summary>
	/// Returns early while the banner is animating or already at splash_on, so repeated calls do
	/// not start startIt twice.
	/// </summary>
	public void show() {
		if (mcSplashBanner.isPlaying || mcSplashBanner.currentFrameLabel == "splash_on") {
			return;
		}
		
		mcSplashBanner.framerate = 30;
		gobInformation.SetActive(true);
	    gobMoreApps.SetActive(true);
	    gobProducts.SetActive(true);
		mcSplashBanner.gameObject.SetActive(true);
		mcUnlock.gameObject.SetActive(true);
		StartCoroutine("startIt");
		CrossPromotionSettings.isVisibleOnScreen = true;	
	}
	
	/// <summary>
	/// Does nothing while a page is open (isActive); otherwise it stops the show sequence and plays
	/// the banner back out.
	/// </summary>
	public void hide() {
		if (CrossPromotionSettings.isActive) {
			return;
		}
		StopCoroutine("startIt");
		StopCoroutine("waitSplashBanner");
		StartCoroutine("waitHideSplashBanner");
	}
	
	
	/// <summary>
	/// Writes CrossPromotionSettings.isActive only when currentPage changes, so a value set
	/// elsewhere, for example by showKilldialog, stays until the page next changes.
	/// </summary>
	private void Update () {
		if (currentPage != lastPage) {
			if (currentPage == eCurrentPage.none) {
				// Not active
				CrossPromotionSettings.isActive = false; 
			} else {
				// Active
				CrossPromotionSettings.isActive = true;
			}
			lastPage = currentPage;
		}
	}
	
	/// <summary>
	/// The open handlers act only when no page is open, so a second tap while a page is opening is
	/// dropped. The unlock page value also records which menu opens after the unlock is granted.
	/// </summary>
	private void onMoreApps() {
		if (currentPage != eCurrentPage.none) {
			return;
		} else {
			currentPage = eCurrentPage.unlockMoreApps;
			StartCoroutine("requestUnlock");
		}
	}

	private void onParent() {	
		if (currentPage != eCurrentPage.none) {
			return;
		} else {
			currentPage = eCurrentPage.unlockParents;
			StartCoroutine("requestUnlock");		
		}
	}
	
	private void onUnlockClose() {
		mcUnlock.play("unlock_dissapear", false, false);
		currentPage = eCurrentPage.none;
	}
    
    /// <summary>
    /// A negative framerate plays the banner backwards from its current frame down to frame 1.
    /// After that the rate goes back to 30 and the overlay objects are deactivated.
    /// </summary>
    private IEnumerator waitHideSplashBanner() {
		mcSplashBanner.framerate = -30;
		mcSplashBanner.play ((int)mcSplashBanner.curFrame);
		while (mcSplashBanner.curFrame > 1) {
			yield return null;
		}
		
		mcSplashBanner.stop();
		mcSplashBanner.framerate = 30;
		CrossPromotionSettings.isVisibleOnScreen = false;
		gobInformation.SetActive(false);
	    gobMoreApps.SetActive(false);
	    gobProducts.SetActive(false);
		mcSplashBanner.gameObject.SetActive(false);
		mcUnlock.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// With SKIP_UNLOCK the unlock is granted at once. Otherwise the unlock clip finishes appearing
    /// before unlockScreen takes over, and the grant arrives through onRequestedUnlockGranted.
    /// </summary>
    private IEnumerator requestUnlock() {
    	if (CrossPromotionSettings.SKIP_UNLOCK) {
    		StartCoroutine("requestUnlockGranted");
    		yield break;
    	}
    	
		mcUnlock.play("unlock_appear", false, false);
		
		while (mcUnlock.isPlaying) {
			yield return null;
		}
		
		unlockScreen.requestUnlock();
		
    }
    
    private void onRequestedUnlockGranted() {
    	StartCoroutine("requestUnlockGranted");
    }
    
    private IEnumerator requestUnlockGranted() {
		if (!CrossPromotionSettings.SKIP_UNLOCK) {
			mcUnlock.play("unlock_dissapear", false, false);
			while (mcUnlock.isPlaying) {
				yield return null;
			}
		}
		
		mcSplashBanner.gotoAndStop("splash_end");
	
		unlocked = true;
	    mcMoreGames.gameObject.SetActive(true);
	    

	    // GameObject.Find, which forceButton uses, returns only active objects; the buttons are
	    // looked up only after mcMoreGames has been activated and a frame has passed.
	    yield return null;
	    
	    // currentPage still holds the unlock page chosen in onMoreApps or onParent, and that value
	    // decides which menu opens after unlocking.
	    if (currentPage == eCurrentPage.unlockMoreApps) {
	    	mcMoreGames.gotoAndStop("more_apps");
			forceButton("mc_btnMoreAppsMenu", true);
			currentPage = eCurrentPage.moreApps;
			switchMenu(currentPage);
	    }

	    if (currentPage == eCurrentPage.unlockParents) {
	    	mcMoreGames.gotoAndStop("information");
			forceButton("mc_btnInformation", true);
			currentPage = eCurrentPage.information;
			switchMenu(currentPage);
	    }

    }
    
    /// <summary>
    /// For killApp the dialog shows killText with no link; for any other result it shows the
    /// minimum-version text with this app's link from linkUrlAndroid. Showing the dialog also sets
    /// isActive directly, so hide() is ignored while it is open.
    /// </summary>
    private void showKilldialog(bool show = true) {
		killMenu killmenu = gobKillDialog.GetComponent("killMenu") as killMenu;

		if (show) {
			CrossPromotionSettings.isActive = true;
			if (singlefileUrlResult == eSinglefileUrlResult.killApp) {
				killmenu.openKillDialog(killText, "");
			} else {
				killmenu.openKillDialog(minimumVersionText, thisAppLink);
			}
		} else {
			killmenu.gameObject.SetActive(false);
		}
	
    }
    
    private void onKillDialogClose() {
    	killDialogOn = false;
    }
    
    /* -------------- MORE GAMES EVENT HANDLERS */
    
    private void onMoreGamesClose() {
    	// Goes back to the banner at splash_on with no page open; switchMenu(none) moves all three
    	// menus off-screen.
    	unlocked = false;
		mcMoreGames.gameObject.SetActive(false);
		mcSplashBanner.gotoAndStop("splash_on");
		mcSplashBanner.gameObject.SetActive(true);
		currentPage = eCurrentPage.none;
		switchMenu(currentPage);
    }
    
    private void onInformationMenu() {
		currentPage = eCurrentPage.information;
    	mcMoreGames.gotoAndStop("information");
		switchMenu(eCurrentPage.information);
    }
    
    private void onProductsMenu() {
		currentPage = eCurrentPage.products;
    	mcMoreGames.gotoAndStop("products");
		switchMenu(eCurrentPage.products);
    }

    private void onMoreAppsMenu() {
		currentPage = eCurrentPage.moreApps;
    	mcMoreGames.gotoAndStop("more_apps");
		switchMenu(eCurrentPage.moreApps);
    }

	/// <summary>
	/// Every menu is moved off-screen first, so at most one is visible at a time; none and the
	/// unlock pages leave all three hidden.
	/// </summary>
	private void switchMenu(eCurrentPage menu) {
		gobInformation.transform.position = offScreenPos; 
	    gobProducts.transform.position = offScreenPos; 
	    gobMoreApps.transform.position = offScreenPos;
		switch (menu) {
			case eCurrentPage.information:
				gobInformation.transform.position = informationPos;
				break;
			case eCurrentPage.products:
				gobProducts.transform.position = productsPos;
				break;
			case eCurrentPage.moreApps:
				gobMoreApps.transform.position = moreAppsPos;
				break;
			default:
				// not supported
				break;
		}
	}
	
	private IEnumerator waitSplashBanner() {
		print("Waiting for featured Icon");
		while (!iconReady) {
			yield return null;
		}
		print("Featured icon ready");
		yield return new WaitForSeconds(spawnTime);
		mcSplashBanner.play("splash_appear", false, false);
	}

	/// <summary>
	/// Checks every 0.5 s until the more-apps XML is ready, then takes the featured icon from
	/// appLinksMenu and sets iconReady, which waitSplashBanner waits on.
	/// </summary>
	private IEnumerator loadIconImage() {
		// Wait til xml is loaded
		while (!moreAppsReady) {
			yield return new WaitForSeconds(0.5f);
		}
		appLinksMenu appLinkComp = gobMoreApps.GetComponent("appLinksMenu") as appLinksMenu;
		textureSplashIconPromo.renderer.material.mainTexture = appLinkComp.getFeaturedAppIcon();        
		iconReady = true;
	}
	
	private void loadXMLInformation() {
		StartCoroutine(loadXml(eCurrentPage.information));
	}
	
	private void loadXMLProducts() {
		StartCoroutine(loadXml(eCurrentPage.products));
	}
	
	private void loadXMLMoreApps() {
		StartCoroutine(loadXml(eCurrentPage.moreApps));
	}
    
    /// <summary>
    /// Picks the URL and the file and resource name for the menu type; the defaults are overwritten
    /// by the matching branch. The text comes from a download, then the saved copy in
    /// persistentDataPath, then the bundled resource. It is passed to that menu's setXmlUnparsed
    /// even when it is empty.
    /// </summary>
    private IEnumerator loadXml(eCurrentPage menuType) {
    	string _xmlUrl = xmlInformationUrl;
		string _xmlOffline = "applinks";
    	if (menuType==eCurrentPage.moreApps) {
    		_xmlUrl = xmlMoreAppsUrl;
    		_xmlOffline = "applinks";
    	}
    	if (menuType==eCurrentPage.information)	{
    		_xmlUrl = xmlInformationUrl;
    		_xmlOffline = "info";
    	}
    	if (menuType==eCurrentPage.products) {
    		_xmlUrl = xmlProductsUrl;
    		_xmlOffline = "products";
    	}

		string xmlUnparsed = string.Empty;
		if (CrossPromotionSettings.isOnline) {
 			WWW _www = new WWW(_xmlUrl);
		  	yield return _www;
		    xmlUnparsed = _www.error == null ? _www.text : string.Empty;
		    
			// Downloaded XML is saved for offline use only while isUpdatingContent is set, that
			// is, when the config was saved during this run.
			if (CrossPromotionSettings.isUpdatingContent && xmlUnparsed != string.Empty) {
				XDocument _xmlDoc = XDocument.Parse(xmlUnparsed);
				print (" Saving file: " + Application.persistentDataPath+"/" + _xmlOffline + ".xml");
				_xmlDoc.Save (Application.persistentDataPath+"/" + _xmlOffline + ".xml");
			}
		    
		}
		// offline, or the download failed: the saved copy or the build's
		if (xmlUnparsed == string.Empty) {
		    if (!CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES) {
			   	string filepath = Application.persistentDataPath+"/" + _xmlOffline + ".xml";
			   	
			   	if( System.IO.File.Exists( filepath )) {
					XmlDocument tempDoc = new System.Xml.XmlDocument();
					tempDoc.XmlResolver = null;
					tempDoc.Load(filepath);
					xmlUnparsed = tempDoc.InnerXml;
			   	} else {
			   		print (" Couldn't find local xml file ("+filepath+"), loading " + _xmlOffline + " included in build");
			   	}
			}
		   	if (xmlUnparsed == string.Empty) {  	
			    TextAsset xmlFile = Resources.Load(_xmlOffline) as TextAsset;
			    if (xmlFile == null) {
					Debug.LogError("Couldn't find xml-recource named: " + _xmlOffline);
			    } else {
				    xmlUnparsed = xmlFile.text;
				}
			}
		}
		
		if (menuType==eCurrentPage.information) {
			informationMenu informationComp = gobInformation.GetComponent("informationMenu") as informationMenu;
			informationComp.setXmlUnparsed(xmlUnparsed);
		}
		if (menuType==eCurrentPage.products) {
			productsMenu productsComp = gobProducts.GetComponent("productsMenu") as productsMenu;
			productsComp.setXmlUnparsed(xmlUnparsed);
		}
		if (menuType==eCurrentPage.moreApps) {
			appLinksMenu appLinksComp = gobMoreApps.GetComponent("appLinksMenu") as appLinksMenu;
			appLinksComp.setXmlUnparsed(xmlUnparsed);
		}
    }
    
    /// <summary>
    /// Logs and returns when no active object has that name. Otherwise the found object is expected
    /// to carry a closeButton.
    /// </summary>
    public void forceButton(string btnName, bool on) {
    	GameObject gobButton = GameObject.Find(btnName);
    	if (!gobButton) {
    		print (" !! Can't find button: " + btnName);
    		return;
    	}
    	closeButton closePage = gobButton.GetComponent("closeButton") as closeButton;
    	closePage.force(on);
    }

	
}
