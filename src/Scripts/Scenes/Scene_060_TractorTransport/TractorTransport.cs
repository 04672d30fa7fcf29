/*
 * Drives a side-scrolling tractor ride: an intro clip plays, then its finish callback reveals the
 * tractor, wagon and landscape and turns on input. Each frame after that, Update reads touch or
 * mouse input through Utils, moves the paired landscape layers left at different rates, and spins
 * the wheels. Holding a press on the tractor raises the speed to four times normal. The distance
 * travelled accumulates in progress, which first starts a fade and the stop sound and then moves
 * to the next scene.
 */
using UnityEngine;

public class TractorTransport : MonoBehaviour
{
	// Fields we need to reference in Unity ---

	public FlashMovieClip mcAnim;
	
	public FlashMovieClip mcLandscapeFar;
	public FlashMovieClip mcLandscapeFarB;
	
	public FlashMovieClip mcLandscapeMid;
	public FlashMovieClip mcLandscapeMidB;

	public FlashMovieClip mcLandscapeNear;
	public FlashMovieClip mcLandscapeNearB;
	
	public FlashMovieClip mcLandscapeFront;
	public FlashMovieClip mcLandscapeFrontB;

	public FlashMovieClip mcLandscapeOverlay;
	public FlashMovieClip mcLandscapeOverlayB;
	
	public FlashMovieClip mcTractor;
	public FlashMovieClip mcWagon;
	
	public FlashMovieClip mcLandscapeRoot;
	public FlashMovieClip mcFader;

	public FlashMovieClip mcPlane;

	public Transform[]  pivotWheels;
	public AudioSource  sndMusic;
	public AudioSource	sndTractorSlow;
	public AudioSource	sndTractorFast;
	public AudioSource	sndTractorStart;
	public AudioSource	sndTractorStop;
	public AudioSource	sndTractorJump;
	
	/// <summary>
	/// Distance travelled in landscape units; the fade starts past 11900 and the scene change past
	/// 12000.
	/// </summary>
	private float progress = 0.0f;
	private bool isButtonDown = false;
	private bool isInputAllowed = false;
	
	private float lastMousePos = 0.0f;
	
	/// <summary>
	/// Radii of the three wheels, used to turn travelled distance into rotation angle; the order
	/// matches pivotWheels.
	/// </summary>
	private float[] radiusWheels = new float[3]
	{
		68.5f, 50.0f, 50.0f
	};
	
	/// <summary>
	/// Horizontal gap between each layer and its B twin, measured once the intro ends; the wrap
	/// jump in Update is twice this gap.
	/// </summary>
	private float distLandscapeFar = 0.0f;
	private float distLandscapeMid = 0.0f;
	private float distLandscapeNear = 0.0f;
	private float distLandscapeFront = 0.0f;
	private float distLandscapeOverlay = 0.0f;
	
	Utils.UtilTouch dragTouch = null;
	float speed_boost;
		
	// Use this for initialization
	void Start ()
	{
		// Debug start, because sometimes we'll start from here during test, without going through the startscene loader
		if (Main.main == null)
		{
			Application.LoadLevelAdditive( "scene_000_SplashLoader" );
			Main.currentScene = "Scene_060_TractorTransport";
		}

		ELNERENAnalytics.LogEvent("Scene_060_TractorTransport");
		// Stores 1 under this scene's key and writes the preferences to disk right away.
		PlayerPrefs.SetInt("scene_060_TractorTransport", 1);
		PlayerPrefs.Save();

		mcAnim.play("intro_cut", false);
		mcAnim.addAnimationFinishCallback("intro_cut", OnIntroAnimDone);

		mcTractor.gameObject.SetActive(false);
		mcWagon.gameObject.SetActive(false);
		mcLandscapeRoot.gameObject.SetActive(false);

		speed_boost = 0.0f;
		dragTouch = null;
		
		
		isInputAllowed = false;
		
		mcPlane.play("flying_regular", true);
		
		//start music:
		if (!Main.main || !Main.main.GetPermanentMusicObject())
		{
			sndMusic.Play();
			Main.sndCurrentMusic = sndMusic;
		}
	}
	
	void OnIntroAnimDone(TubeEvent Event)
	{
		mcAnim.play("start_gameplay", false);
		mcTractor.gameObject.SetActive(true);
		mcWagon.gameObject.SetActive(true);
		
		mcLandscapeRoot.gameObject.SetActive(true);
		
		mcTractor.play("tractor_normal", true);
		mcWagon.play("wagoncycle", true);
		
		// Both copies of a layer must still be at their placed positions here, because their gap
		// sets the wrap distance.
		distLandscapeFar = mcLandscapeFarB.transform.position.x - mcLandscapeFar.transform.position.x;
		distLandscapeMid = mcLandscapeMidB.transform.position.x - mcLandscapeMid.transform.position.x;
		distLandscapeNear = mcLandscapeNearB.transform.position.x - mcLandscapeNear.transform.position.x;
		// The front layer has no gap of its own measured and reuses the near layer's spacing.
		distLandscapeFront = distLandscapeNear;
		distLandscapeOverlay = mcLandscapeOverlayB.transform.position.x - mcLandscapeOverlay.transform.position.x;
		
		if (Main.main.GetPermanentMusicObject())
		{
			Main.main.GetPermanentMusicObject().Stop();
			Main.main.SetPermanentMusicObject(null);
			
			sndMusic.Play();
			Main.sndCurrentMusic = sndMusic;
		}
		
		sndTractorSlow.Play();
		
		isInputAllowed = true;
	}
	
	/// <summary>
	/// Each layer comes as two copies. Once a copy's right edge passes x = -200, it jumps right by
	/// twice their gap, so the two copies leapfrog without end.
	/// </summary>
	void MoveLandscape(FlashMovieClip layer, Vector3 speed, float layer_dist)
	{
		layer.transform.position -= speed;
		
		if (layer.getBounds().max.x < -200.0f)
		{
			layer.transform.position += new Vector3(layer_dist, 0.0f, 0.0f);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Escape is checked before the input gate, so it works during the intro as well.
		if (Input.GetKeyDown( KeyCode.Escape ))
		{
			Main.main.JumpToScene( "scene_050_Crane", null );
		}

		if (!isInputAllowed) return;
	
		bool newTouch = false;
		// When several touches begin in the same frame, the last one overwrites dragTouch and
		// becomes the tracked press.
		for (int i = 0; i < Utils.GetNumInputPoints(); i++)
			if (Utils.GetInputPointDown(i))
			{
				Vector2 pos = Utils.GetInputPoint(i);
				//cannot pause transport anymore..
				isButtonDown = true;
				newTouch = true;
				lastMousePos = Utils.GetInputPoint(i).x;
				dragTouch = Utils.GetTouch(i);
			}
		
		// dragTouch is set whenever isButtonDown becomes true, so it is never null at this point.
		// Releasing resets the boost and returns to the slow animation and sound.
		if (isButtonDown && dragTouch.GetUp())
		{
			isButtonDown = false;
			if (speed_boost > 0.0f)
			{
				speed_boost = 0.0f;
				mcTractor.stop();
				mcTractor.play("tractor_normal", true);
				
				sndTractorFast.Stop();
				sndTractorSlow.Play();
			}
		}
		
		
		if (isButtonDown)
		{
			Ray ray = UnityEngine.Camera.mainCamera.ScreenPointToRay(dragTouch.GetPoint());
			RaycastHit hit = new RaycastHit();

			if (Physics.Raycast(ray, out hit))
			{
			    if (hit.collider.name == "mc_tractorside")
				{
					// The fast animation and sound start only on the frame a press begins on the
					// tractor. Holding a press on it keeps setting the boost, and the boost stays
					// until release.
					if (newTouch)
					{
						mcTractor.play("tractor_fast", true);
						sndTractorSlow.Stop();
						sndTractorFast.Play();
					}
					speed_boost = 3.0f;
				}
				else
				if (newTouch)
				{
					FlashMovieClip tmp = hit.collider.GetComponent<FlashMovieClip>();
					if (tmp)
					{
					}
				}
			}
		}
		
		//sometimes the wagoncycle ends and stops, so restart it:
		if (!mcWagon.isPlaying)
		{
			mcWagon.play("wagoncycle", false);
		}
		
		// Example at 60 fps: 1/60 × 160 ≈ 2.67 units per frame, or 10.67 with the boost of 3.
		// Unboosted, the ride lasts 12000 / 160 = 75 s.
		Vector3 speed = new Vector3(Time.deltaTime, 0.0f, 0.0f);
		speed *= 160.0f * (1.0f + speed_boost);

		progress += speed.x;
		
		// Checking the stop sound keeps the fade and sound from restarting on every frame of the
		// last 100 units.
		if (progress > 11900.0f && !sndTractorStop.isPlaying)
		{
			mcFader.gameObject.SetActive( true );
			mcFader.play( 0 );

			sndTractorSlow.Stop();
			sndTractorFast.Stop();
			sndTractorStop.Play();			
		}

		if( progress > 12000.0f )
		{
			//continue to next scene:
			isInputAllowed = false;
			
			Main.main.JumpToScene("scene_070_PickupGroceries", sndMusic);
		}

		MoveLandscape(mcLandscapeNear, speed, distLandscapeNear * 2);
		MoveLandscape(mcLandscapeNearB, speed, distLandscapeNear * 2);

		MoveLandscape(mcLandscapeFront, speed, distLandscapeFront * 2);
		MoveLandscape(mcLandscapeFrontB, speed, distLandscapeFront * 2);
		
		// Parallax: the mid layer moves at half speed, the far layer at a quarter and the overlay
		// at double.
		MoveLandscape(mcLandscapeMid, speed * 0.5f, distLandscapeMid * 2);
		MoveLandscape(mcLandscapeMidB, speed * 0.5f, distLandscapeMid * 2);
		
		MoveLandscape(mcLandscapeFar, speed * 0.25f, distLandscapeFar * 2);
		MoveLandscape(mcLandscapeFarB, speed * 0.25f, distLandscapeFar * 2);
		
		MoveLandscape(mcLandscapeOverlay, speed * 2.0f, distLandscapeOverlay * 2);
		MoveLandscape(mcLandscapeOverlayB, speed * 2.0f, distLandscapeOverlay * 2);
		
		for (int i = 0; i < 3; i ++)
		{
			float wheel_radius = radiusWheels[i];
			// Circumference is about 2π·r. Example: the front wheel gives 6.28 × 68.5 ≈ 430.2, so
			// 2.67 units per frame turns it about 2.23° clockwise.
			float wheel_round = 6.28f * wheel_radius;
			
			pivotWheels[i].Rotate(new Vector3(0.0f, 0.0f, -(speed.x / wheel_round) * 360.0f));
		}
		
	}

}
