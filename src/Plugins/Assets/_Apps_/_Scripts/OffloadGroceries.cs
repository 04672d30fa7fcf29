/*
 * Runs a drag-and-drop game in which the player pulls goods off a pile and drops them onto anchor
 * points, first for pile 1 and then for pile 2, between scripted animation segments. Start plays
 * the intro cutscene, hides the gameplay objects and begins a music fade-in, and OnIntroDone shows
 * those objects again so that Update starts taking input. Update grabs the next good when the pile
 * collider is touched, moves it with that touch, and snaps it to the nearest free anchor within 70
 * units. On release the good is either placed or sent back to the pile. The current anchors, pile
 * and goods are shared state that switches from set 1 to set 2 when the first pile empties, and
 * animation callbacks registered along the way reveal the fruit stand, run the fades and jump to
 * the next scene.
 */
using UnityEngine;
using System;
using System.Linq;

public class OffloadGroceries : MonoBehaviour {

    public FlashMovieClip mcAnim;

    public FlashMovieClip mcPile1;
    public FlashMovieClip mcPile2;

    /// <summary>
    /// Goods are handed out in array order, because numGoodsPlaced indexes into this array, and the
    /// length of mcGoods1 sets the starting pile count.
    /// </summary>
    public FlashMovieClip[] mcGoods1;
    public FlashMovieClip[] mcGoods2;

    /// <summary>
    /// currentAnchors refers to these same arrays, not copies, so a filled anchor is nulled in the
    /// serialized array itself.
    /// </summary>
    public Transform[] mcAnchors1;
    public Transform[] mcAnchors2;

    public GameObject[] objDisableDuringCutScene;
    public GameObject[] objDisableUntilFruitStand;

    public FlashMovieClip mcAnimOverlay;
    public FlashMovieClip mcFader;
    public FlashMovieClip mcShopKeeper;

    public AudioSource sndMusic;
    public AudioSource sndItemGrab;
    public AudioSource sndItemSnap;

    /// <summary>
    /// 0 while the first pile is in play and 1 after the switch to the second pile; emptying a pile
    /// while it is 1 starts the outro.
    /// </summary>
    private int numPilesCompleted;
    /// <summary>
    /// The count shown on the pile, which plays a label named by this number; it drops by one on a
    /// grab and rises by one when a drop misses.
    /// </summary>
    private int numGoodsRemaining;

    /// <summary>
    /// Both the index of the next good to grab and the number of goods dropped successfully on the
    /// current pile.
    /// </summary>
    private int numGoodsPlaced;

    private bool isDragging;
    /// <summary>
    /// True while the grabbed good sits on an anchor, so the snap sound plays once per arrival and
    /// the clip is reset when it leaves.
    /// </summary>
    private bool isSnapped;

    private Transform[] currentAnchors;

    private FlashMovieClip clipGrabbed;
    private FlashMovieClip clipCurrentPile;
    private FlashMovieClip[] clipCurrentGoods;

    private bool isPlayingIntro;

    /// <summary>
    /// The touch captured at grab time; it is followed until it reports GetUp and is then cleared.
    /// </summary>
    Utils.UtilTouch dragTouch;

    /// <summary>
    /// The music volume ramps from 0 up to this volume over the first second, driven by sndTimer in
    /// Update.
    /// </summary>
    private float sndTargetVolume;
    private float sndTimer;

    /// <summary>
    /// When Main.main is null, the scene was opened on its own, so the splash loader is added and
    /// this scene name is recorded. The PlayerPrefs flag unlocks this scene's button in Main's
    /// scene select menu.
    /// </summary>
    void Start() {
        if (Main.main == null) {
            Application.LoadLevelAdditive("scene_000_SplashLoader");
            Main.currentScene = "Scene_080_OffloadGroceries";
        }
        ELNERENAnalytics.LogEvent("Scene_080_OffloadGroceries");
        PlayerPrefs.SetInt("scene_080_OffloadGroceries", 1);
        PlayerPrefs.Save();

        mcAnim.play("intro_cut");
        mcAnim.addAnimationFinishCallback("intro_cut", OnIntroDone);

        mcAnimOverlay.play("intro_cut");
        mcFader.gameObject.SetActive(true);
        mcFader.play("fade_in");

        mcShopKeeper.play("idle", true);

        isPlayingIntro = true;

        foreach (GameObject obj in objDisableDuringCutScene) {
            obj.SetActive(false);
        }

        foreach (GameObject obj in objDisableUntilFruitStand) {
            obj.SetActive(false);
        }

        numPilesCompleted = 0;
        numGoodsPlaced = 0;
        numGoodsRemaining = mcGoods1.Count();
        // The pile label is the count as text, so three goods play "3".
        mcPile1.play("" + numGoodsRemaining);

        isDragging = false;
        dragTouch = null;
        isSnapped = false;
        clipGrabbed = null;
        currentAnchors = mcAnchors1;
        clipCurrentPile = mcPile1;
        clipCurrentGoods = mcGoods1;

        // INIT MUSIC
        sndTargetVolume = sndMusic.volume;
        sndMusic.volume = 0;
        sndTimer = 0;
        sndMusic.Play();
        // Registering the music lets a jump from the scene select menu fade it out.
        Main.sndCurrentMusic = sndMusic;
    }

    void OnIntroDone(TubeEvent ev) {
        isPlayingIntro = false;

        mcAnim.play("bunke_01");
        mcAnimOverlay.play("bunke_01");
        mcFader.gameObject.SetActive(false);

        foreach (GameObject obj in objDisableDuringCutScene) {
            obj.SetActive(true);
        }
    }

    void OnFruitStandReady(TubeEvent ev) {
        foreach (GameObject obj in objDisableUntilFruitStand) {
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Passing sndMusic makes Main fade it out while the curtain closes.
    /// </summary>
    void OnOutroDone(TubeEvent ev) {
        Main.main.JumpToScene("scene_090_IceCream", sndMusic);
    }

    void OnFadeOutBegin(TubeEvent ev) {
        mcFader.gameObject.SetActive(true);
        mcFader.play("crossfade");
    }

    void OnShopKeeperPointDone(TubeEvent ev) {
        mcShopKeeper.play("idle", true);
    }

    /// <summary>
    /// Hides every gameplay object and all goods from both piles; it is reached from the frame-647
    /// callback and also from the per-frame check in Update.
    /// </summary>
    void OnFadeOutDone(TubeEvent ev) {
        foreach (GameObject obj in objDisableDuringCutScene) {
            obj.SetActive(false);
        }

        foreach (GameObject obj in objDisableUntilFruitStand) {
            obj.SetActive(false);
        }

        foreach (FlashMovieClip clip in mcGoods1) {
            clip.gameObject.SetActive(false);
        }

        foreach (FlashMovieClip clip in mcGoods2) {
            clip.gameObject.SetActive(false);
        }
    }

    void OnFinalFadeOutBegin(TubeEvent ev) {
        mcFader.play("fade_out");
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Main.main.JumpToScene("scene_070_PickupGroceries");
        }

        // Linear fade-in: after 0.5 s the volume is half the target, and the ramp stops once
        // sndTimer reaches 1.
        if (sndTimer < 1) {
            sndTimer += Time.deltaTime;
            sndMusic.volume = Mathf.Min(sndTimer, 1) * sndTargetVolume;
        }

        // No frame check or input is handled until the intro cutscene finishes.
        if (isPlayingIntro) {
            return;
        }

        // Repeats the frame-647 hiding every frame while mcAnim plays past that frame, matching
        // the callback registered for the outro.
        if (mcAnim.isPlaying && mcAnim.curFrame > 647) {
            OnFadeOutDone(null);
        }

        int numPoints = Utils.GetNumInputPoints();
        for (int t = 0; t < numPoints; t++) {
            // Only a new press can start a grab; touches that are held are followed through
            // dragTouch instead.
            if (Utils.GetInputPointDown(t) == false) {
                continue;
            }
            // Only one good is dragged at a time, so presses made during a drag are ignored.
            if (isDragging == false) {
                // GRAB NEW ITEM
                Vector2 screenPosition = Utils.GetInputPoint(t);
                Ray ray = Camera.main.ScreenPointToRay(screenPosition);

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit)) {
                    if (hit.collider.name == "PileCollider") {
                        // Stops grabs once every good in the current array has been placed.
                        if (numGoodsPlaced < clipCurrentGoods.Length) {
                            numGoodsRemaining--;
                            clipCurrentPile.play("" + numGoodsRemaining);
                            sndItemGrab.Play();

                            isDragging = true;
                            dragTouch = Utils.GetTouch(t);
                            clipGrabbed = clipCurrentGoods[numGoodsPlaced];
                            clipGrabbed.gameObject.SetActive(true);

                            mcShopKeeper.play("point", false);
                            // When the point animation ends, the callback returns the shopkeeper
                            // to the idle loop.
                            mcShopKeeper.addAnimationFinishCallback("point", OnShopKeeperPointDone);
                        }
                    }
                }
            }
        }

        if (isDragging) {
            // DRAG EXISTING ITEM
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(dragTouch.GetPoint());
            // The good is held at a fixed depth, and anchors are flattened to that same z below,
            // so snapping distance is measured in the screen plane only.
            worldPosition.z = -100;
            clipGrabbed.gameObject.transform.position = worldPosition;

            // The 70-unit snap radius shrinks to each closer anchor found. For example, with free
            // anchors at distances 50 and then 30, the good snaps to the first and then to the
            // second, leaving closestAnchor and j on the nearer one.
            float bestDistance = 70;
            Transform closestAnchor = null;

            int i = 0, j = 0;
            foreach (Transform anchor in currentAnchors) {
                if (anchor) { // Null transform means somethign has already been snapped here
                    Vector3 v = anchor.position;
                    v.z = worldPosition.z;
                    float dist = (v - worldPosition).magnitude;
                    if (dist < bestDistance) {
                        bestDistance = dist;
                        closestAnchor = anchor;
                        j = i;
                        clipGrabbed.gameObject.transform.position = anchor.position;
                        clipGrabbed.play("snap");
                        // The sound plays only on the change from unsnapped to snapped, so moving
                        // between anchors does not play it again.
                        if (isSnapped == false) {
                            sndItemSnap.Play();
                        }
                        isSnapped = true;
                    }
                }
                i++;
            }

            // Checks if isSnapped
            if (isSnapped && closestAnchor == null) {
                clipGrabbed.gotoAndStop(0);
                isSnapped = false;
            }

            // Release ends the drag, whether the good is placed or not.
            if (dragTouch.GetUp()) {
                isDragging = false;
                dragTouch = null;

                // A drop counts only if the good was snapped to an anchor at release.
                if (closestAnchor != null) {
                    numGoodsPlaced++;

                    if (numGoodsRemaining == 0) {
                        // The second pile is empty, so the outro plays. Frame 637 starts the
                        // crossfade, frame 647 hides the objects, frame 1005 starts the final
                        // fade, and the end of the clip jumps to the ice cream scene.
                        if (numPilesCompleted == 1) {
                            mcAnim.play("gameplay_slut");
                            mcAnim.addAnimationFinishCallback("gameplay_slut", OnOutroDone);
                            mcAnim.addFrameCallback(637, OnFadeOutBegin);
                            mcAnim.addFrameCallback(647, OnFadeOutDone);
                            mcAnim.addFrameCallback(1005, OnFinalFadeOutBegin);

                            mcAnimOverlay.play("gameplay_slut");
                        } else {
                            // The first pile is empty, so the fruit stand animation plays and
                            // every reference switches to the second set. The pile count is set to
                            // 2 here rather than taken from the length of mcGoods2.
                            mcAnim.play("bunke_02");
                            mcAnim.addAnimationFinishCallback("bunke_02", OnFruitStandReady);

                            mcAnimOverlay.play("bunke_02");

                            currentAnchors = mcAnchors2;
                            clipCurrentPile = mcPile2;
                            clipCurrentPile.play("enter");
                            clipCurrentGoods = mcGoods2;
                            numGoodsRemaining = 2;
                            numGoodsPlaced = 0;

                            numPilesCompleted++;
                        }
                    } else {
                        // Nulling the anchor marks it as filled, so the loop above skips it for
                        // later goods.
                        currentAnchors[j] = null;
                    }
                } else {
                    // A miss returns the good to the pile: the count goes back up, and the clip is
                    // moved far off screen, reset and hidden.
                    numGoodsRemaining++;
                    clipCurrentPile.play("" + numGoodsRemaining);

                    // Deactivate
                    clipGrabbed.gameObject.transform.position = new Vector3(10000, 10000, 0);
                    clipGrabbed.gotoAndStop(0);
                    clipGrabbed.gameObject.SetActive(false);
                    isSnapped = false;
                }
                clipGrabbed = null;
            }
        }
    }
}
