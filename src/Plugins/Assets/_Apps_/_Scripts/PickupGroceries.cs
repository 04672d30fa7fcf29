/*
 * Runs a tap-to-collect game: after the intro cutscene, the player taps goods, each plays a click
 * animation and lands in the wagon. When the sixth one lands, the wagon-full and outro animations
 * play in turn, and the game then jumps to the offload scene. If no good has been tapped after 10
 * seconds of play, a glow hint starts and keeps looping until the first tap. Escape returns to the
 * tractor scene, and the music fades in over the first second as in the other scenes.
 */
using UnityEngine;
using System.Linq;

public class PickupGroceries : MonoBehaviour {

    public FlashMovieClip mcAnim;
    public FlashMovieClip mcWagon;
    public FlashMovieClip mcGlow;
    public GameObject[] objDisableDuringCutScene;
    public AudioSource sndMusic1;
    public AudioSource sndItemFly;
    public AudioSource sndItemLand;

    public FlashMovieClip[] mcGoods;

    /// <summary>
    /// Counts finished click animations rather than taps, so the wagon fills only after the sixth
    /// good has landed.
    /// </summary>
    private int numGoodsCollected;
    private bool hasBeenClicked;
    /// <summary>
    /// Seconds of play without a tap before the glow hint appears; it counts down only while input
    /// is allowed.
    /// </summary>
    private float glowTimer;

    /// <summary>
    /// False during the intro and again once the wagon is full, which stops tapping and the glow
    /// countdown.
    /// </summary>
    private bool isInputAllowed;

    private float sndTargetVolume;
    private float sndTimer;

    /// <summary>
    /// Same startup as the other scenes: add the splash loader when run on its own, log the scene,
    /// and set the PlayerPrefs flag that unlocks its select button.
    /// </summary>
    void Start() {
        if (Main.main == null) {
            Application.LoadLevelAdditive("scene_000_SplashLoader");
            Main.currentScene = "Scene_070_PickupGroceries";
        }
        ELNERENAnalytics.LogEvent("Scene_070_PickupGroceries");
        PlayerPrefs.SetInt("scene_070_PickupGroceries", 1);
        PlayerPrefs.Save();

        mcAnim.play("intro_cut");
        mcAnim.addAnimationFinishCallback("intro_cut", OnIntroAnimFinished);

        foreach (GameObject obj in objDisableDuringCutScene) {
            obj.SetActive(false);
        }

        glowTimer = 10;
        hasBeenClicked = false;
        isInputAllowed = false;

        // INIT MUSIC
        sndTargetVolume = sndMusic1.volume;
        sndMusic1.volume = 0;
        sndTimer = 0;
        sndMusic1.Play();
        Main.sndCurrentMusic = sndMusic1;
    }

    void OnIntroAnimFinished(TubeEvent te) {
        mcAnim.play("gameplay", true);

        foreach (GameObject obj in objDisableDuringCutScene) {
            obj.SetActive(true);
        }

        isInputAllowed = true;
    }

    void OnWagonFullAnimFinished(TubeEvent te) {
        mcAnim.play("gameplay over");
        mcWagon.gameObject.SetActive(false);
        mcAnim.addAnimationFinishCallback("gameplay over", OnOutroAnimFinished);
    }

    void OnOutroAnimFinished(TubeEvent te) {
        Main.main.JumpToScene("scene_080_OffloadGroceries", sndMusic1);
    }

    /// <summary>
    /// The fixed count of 6 triggers the wagon, whatever the length of mcGoods.
    /// </summary>
    void OnGoodAnimFinished(TubeEvent te) {
        numGoodsCollected++;

        sndItemFly.Stop();
        sndItemLand.Play();

        if (numGoodsCollected == 6) {
            mcWagon.play("wagon_full");
            mcWagon.addAnimationFinishCallback("wagon_full", OnWagonFullAnimFinished);
            isInputAllowed = false;
        }
    }

    /// <summary>
    /// Loops the glow only if no good was tapped while the start animation played.
    /// </summary>
    void OnGlowAnimFinished(TubeEvent te) {
        if (hasBeenClicked == false) {
            mcGlow.play("loop", true);
        }
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Main.main.JumpToScene("scene_060_TractorTransport");
        }

        if (sndTimer < 1) {
            sndTimer += Time.deltaTime;
            sndMusic1.volume = Mathf.Min(sndTimer, 1) * sndTargetVolume;
        }

        if (isInputAllowed) {
            if (hasBeenClicked == false && glowTimer > 0) {
                glowTimer -= Time.deltaTime;
                // The start animation fires once, because glowTimer > 0 fails on every frame after
                // it crosses zero.
                if (glowTimer <= 0) {
                    mcGlow.play("start");
                    mcGlow.addAnimationFinishCallback("start", OnGlowAnimFinished);
                }
            }

            int numPoints = Utils.GetNumInputPoints();  
            for (int t = 0; t < numPoints; t++) {
                if (Utils.GetInputPointDown(t) == false) {
                    continue;
                }

                Vector2 screenPosition = Utils.GetInputPoint(t); 
                Ray ray = Camera.main.ScreenPointToRay(screenPosition);

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit)) {
                    FlashMovieClip fmc = hit.collider.gameObject.GetComponent<FlashMovieClip>();
                    // Only colliders whose FlashMovieClip is listed in mcGoods count as goods.
                    if (mcGoods.Contains(fmc)) {
                        hasBeenClicked = true;
                        fmc.play("click");
                        fmc.addAnimationFinishCallback("click", OnGoodAnimFinished);
                        // Disabling the collider stops the same good from being tapped and counted
                        // twice.
                        hit.collider.enabled = false;
                        // Any tap on a good stops the glow hint.
                        mcGlow.gotoAndStop(0);
                        sndItemFly.Play();
                    }
                }
            }
        }
    }
}
