/*
 * A persistent controller that stays across scene loads, stores itself in the static main field
 * and offers JumpToScene to the scene scripts. JumpToScene blocks repeat calls, hides the scene
 * select UI and starts SceneShift. SceneShift waits for the menu, closes the curtain loader while
 * fading the given music, loads the level asynchronously and opens the curtain again. Update pins
 * the scene select button to the top-right corner and handles taps: the button opens the menu, the
 * backdrop or empty space closes it, and a scene collider jumps to that scene if its PlayerPrefs
 * key exists. On the listed Kindle models it flips portrait orientation on the first frame and
 * restores auto-rotation later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Main : MonoBehaviour {
	
	/// <summary>
	/// Within this class, state is set only by FadeInStartSequence.
	/// </summary>
	public enum eFenlatiaGameState { init, splash, doingstuff }
    public static bool isLoadedFromScene = false;

    public AudioSource sndCurtainOpen;
    public AudioSource sndCurtainClose;
    public Object[] scenes;

    [SerializeField] private FlashMovieClip loader;
    [SerializeField] private FlashMovieClip blackFadeLayer;
    [SerializeField] private FlashMovieClip greenFadeLayer;
    [SerializeField] private FlashMovieClip icons;

    public FlashMovieClip mcSceneSelect;
	public FlashMovieClip mcSceneSelectButton;
    public Transform pivotSceneSelectColliders;
    /// <summary>
    /// Set as soon as the menu starts opening, so a second tap on the button does nothing;
    /// OnSceneSelectReady sets it again once the menu is in place.
    /// </summary>
    private bool isSceneSelectReadForInput = false;

    /// <summary>
    /// Guards against a second JumpToScene call while SceneShift is still running.
    /// </summary>
    private bool isBusyJumpingToOtherScene = false;

    public static Main main = null;
	private eFenlatiaGameState state = eFenlatiaGameState.init;

    public static string currentScene = null;

	public Camera mycam;
    public static int boatType;
	public static int num_playthroughs = 0;

	/// <summary>
	/// SetPermanentMusicObject owns this object and destroys the old GameObject when a different
	/// one replaces it.
	/// </summary>
	private AudioSource sndPermanentMusic = null;												// Background music (between scenes)
	public static AudioSource sndCurrentMusic = null;											// Working background music

    // ============================
    // Kindle Rotation Fix
    private bool isKindle = false;
    private bool firstUpdate = true;
    // ============================


    // ------------------
    // ------------------
    // ------------------
    public void SetPermanentMusicObject(AudioSource snd) {
		if (sndPermanentMusic) {
			if (snd == sndPermanentMusic) {
				return;
			}
			Destroy(sndPermanentMusic.gameObject);
			sndPermanentMusic = null;
		}
		sndPermanentMusic = snd;
		if (snd) {
			DontDestroyOnLoad(snd.gameObject);
		}
	}
	public AudioSource GetPermanentMusicObject() {
		return sndPermanentMusic;
	}

    /// <summary>
    /// main is set in Awake, before Start, so scripts that run their Start later can call
    /// Main.main.
    /// </summary>
    private void Awake() {
        main = this;
        boatType = 0;
    }

    /// <summary>
    /// Example for a 1024x768 screen: the screen point (1024-134.4, 768-38.4) = (889.6, 729.6) is
    /// converted to world space at the near clip plane, and the button is then placed at z -300.
    /// </summary>
    private void SnapSceneSelectButtonToCorner() {
        Vector3 pos = mycam.ScreenToWorldPoint(new Vector3(Screen.width - (Screen.height * 0.175f), Screen.height - (Screen.height * 0.05f), mycam.nearClipPlane));
        pos.z = -300f;
        mcSceneSelectButton.transform.position = pos;
    }

    /// <summary>
    /// Highlights the button for the current scene by checking "020" through "090":
    /// "Scene_080_OffloadGroceries" contains "080", so "sc080_button" loops. It then enables the
    /// backdrop colliders.
    /// </summary>
    private void OnSceneSelectReady(TubeEvent ev) {
        if (currentScene != null) {
            for (int t = 20; t <= 90; t += 10) {
                if (currentScene.Contains("0" + t)) {
                    mcSceneSelect.play("sc0" + t + "_button", true);
                }
            }
        }
        pivotSceneSelectColliders.gameObject.SetActive(true);
        isSceneSelectReadForInput = true;
    }

    void Start() {
        main = this;
        DontDestroyOnLoad(this);

        pivotSceneSelectColliders.gameObject.SetActive(false);
        mcSceneSelect.gotoAndStop(0);
        SnapSceneSelectButtonToCorner();
        isSceneSelectReadForInput = false;

        isBusyJumpingToOtherScene = false;
        StartCoroutine(FadeInStartSequence());

        // Kindle devices are recognised only by these exact model strings.
        if ((SystemInfo.deviceModel == "Amazon Kindle Fire") || (SystemInfo.deviceModel == "Amazon KFOT") || (SystemInfo.deviceModel == "Amazon KFTT") || (SystemInfo.deviceModel == "Amazon KFJWI") || (SystemInfo.deviceModel == "Amazon KFJWA") || (SystemInfo.deviceModel == "Amazon KFSOWI")) {
            isKindle = true;
        }
    }


    // ============================
    // Kindle Rotation Fix
    IEnumerator kindleBackToAutoRotate() {
        yield return new WaitForSeconds(2);
        Screen.orientation = ScreenOrientation.AutoRotation;
        yield return new WaitForSeconds(4);
    }
    // ============================


    void Update() {

        // ============================
        // Kindle Rotation Fix
        if (isKindle && firstUpdate) {
            firstUpdate = false;
            if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait) {
                Screen.orientation = ScreenOrientation.PortraitUpsideDown;
            } else if (UnityEngine.Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
                Screen.orientation = ScreenOrientation.Portrait;
            }
            StartCoroutine("kindleBackToAutoRotate");
        }
        // ============================

        SnapSceneSelectButtonToCorner();

        int numPoints = Utils.GetNumInputPoints();
        for (int t = 0; t < numPoints; t++) {
            if (Utils.GetInputPointDown(t) == false) {
                continue;
            }

            Vector2 pos = Utils.GetInputPoint(t);
            Ray ray = mycam.ScreenPointToRay(pos);

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit)) {
                Debug.Log(hit.collider.name + " is hit.");
                FlashMovieClip mc = hit.collider.gameObject.GetComponent<FlashMovieClip>();
                // A tap on the button opens the menu only when it is not already open or opening.
                if (mc == mcSceneSelectButton) {
                    if (!isSceneSelectReadForInput) {
                        mcSceneSelectButton.play("click");
                        mcSceneSelect.play("enter");
                        mcSceneSelect.addAnimationFinishCallback("enter", OnSceneSelectReady);
                        isSceneSelectReadForInput = true;

                        // Each button's frame is 1 minus its visit flag: a visited scene (flag 1)
                        // shows frame 0, and an unvisited one (default 0) shows frame 1.
                        mcSceneSelect.transform.FindChild("mc_btn30").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_030_SailBoat", 0));
                        mcSceneSelect.transform.FindChild("mc_btn40").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_040_PickupHay", 0));
                        mcSceneSelect.transform.FindChild("mc_btn50").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_050_Crane", 0));
                        mcSceneSelect.transform.FindChild("mc_btn60").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_060_TractorTransport", 0));
                        mcSceneSelect.transform.FindChild("mc_btn70").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_070_PickupGroceries", 0));
                        mcSceneSelect.transform.FindChild("mc_btn80").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_080_OffloadGroceries", 0));
                        mcSceneSelect.transform.FindChild("mc_btn90").GetComponent<FlashMovieClip>().gotoAndStop(1 - PlayerPrefs.GetInt("scene_090_IceCream", 0));
                    }
                } else if (hit.collider.transform == pivotSceneSelectColliders) {
                    if (isSceneSelectReadForInput) {
                        mcSceneSelectButton.play("static");
                        mcSceneSelect.play("exit");
                        isSceneSelectReadForInput = false;
                        pivotSceneSelectColliders.gameObject.SetActive(false);
                    }
                } else {
                    if (isSceneSelectReadForInput) {
                        // Colliders named with "020" through "090" are scene buttons. The name
                        // serves both as the PlayerPrefs key and as the scene to load, so a jump
                        // works only for scenes whose Start has stored that key.
                        for (int t2 = 20; t2 <= 90; t2 += 10) {
                            if (hit.collider.name.Contains("0" + t2)) {
                                if (PlayerPrefs.HasKey(hit.collider.name)) {
                                    mcSceneSelect.play("exit");
                                    pivotSceneSelectColliders.gameObject.SetActive(false);
                                    isSceneSelectReadForInput = false;
                                    JumpToScene(hit.collider.name, sndCurrentMusic);
                                }
                            }
                        }
                    }
                }
            } else {
                // A tap that hits nothing closes an open menu.
                if (isSceneSelectReadForInput) {
                    mcSceneSelectButton.play("static");
                    mcSceneSelect.play("exit");
                    isSceneSelectReadForInput = false;
                    pivotSceneSelectColliders.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Timing: one frame and 0.3 s, then the green layer and icons fade in. After 1 s the black
    /// layer plays, then after 3 s more the green layer and icons fade out.
    /// </summary>
    IEnumerator FadeInStartSequence() {
        state = eFenlatiaGameState.doingstuff;
        yield return null;
        yield return new WaitForSeconds(0.3f);

        greenFadeLayer.play("fadein");
        icons.play("fadein");
        greenFadeLayer.play("in");

        yield return new WaitForSeconds(1);
        blackFadeLayer.play("");
        yield return new WaitForSeconds(2);
        yield return new WaitForSeconds(1);

        greenFadeLayer.play("out");
        icons.play("fadeout");

        state = eFenlatiaGameState.splash;
    }

    /// <summary>
    /// Calls made during a transition are ignored. snd_fade is the optional music to fade out while
    /// the curtain closes.
    /// </summary>
    public void JumpToScene(string scenename, AudioSource snd_fade = null) {

        Debug.Log("JumpToScene: " + scenename);

        if (isBusyJumpingToOtherScene == true) {
            return;
        }
        isBusyJumpingToOtherScene = true;

        pivotSceneSelectColliders.gameObject.SetActive(false);
        mcSceneSelectButton.gameObject.SetActive(false);

        // Closes the menu if it is still animating; SceneShift waits for that to finish.
        if (mcSceneSelect.isPlaying) {
			mcSceneSelect.play("exit");
			isSceneSelectReadForInput = false;
		}
		StartCoroutine(SceneShift(scenename, snd_fade));
	}
	IEnumerator SceneShift(string scenename, AudioSource snd_fade) {
		yield return null;
        float snd_volume = snd_fade ? snd_fade.volume : 0;
        // The fade factor counts down from 1, giving volume = start volume times the factor; if
        // the close animation takes 0.5 s, the music ends at half its volume.
        float snd_timer = 1f;

        while (mcSceneSelect.isPlaying) {
            yield return null;
        }

        loader.play("close");
		sndCurtainClose.Play();
		while (loader.isPlaying) {
			if (snd_fade) {
				snd_timer -= Time.deltaTime;
				snd_fade.volume = snd_volume * snd_timer;
			}
			yield return null;
		}
		// Clears the static and permanent references to the faded music so they are not used after
		// the load.
		if (snd_fade != null && snd_fade == sndCurrentMusic) {
			sndCurrentMusic = null;
		}
		if (snd_fade != null && snd_fade == sndPermanentMusic) {
			SetPermanentMusicObject(null);
		}

        // The level loads asynchronously, and Application.isLoadingLevel is polled each frame
        // until it finishes.
        Application.LoadLevelAsync(scenename);
        while (Application.isLoadingLevel) {
            yield return null;
        }

		currentScene = scenename;
		// The scene select button stays hidden for scenes whose name contains "010".
		if (currentScene.Contains("010") == false ) {
			mcSceneSelectButton.play("static");
            mcSceneSelectButton.gameObject.SetActive(true);
            isSceneSelectReadForInput = false;
		}

		loader.play("open");
		sndCurtainOpen.Play();

        // Clearing the guard lets the next JumpToScene go ahead.
        isBusyJumpingToOtherScene = false;
    }
	
	/// <summary>
	/// ShowLoader and HideLoader play the curtain without changing the scene.
	/// </summary>
	public void ShowLoader() {
		loader.play("close");
	}
	public void HideLoader() {
		loader.play("open");
	}
}
