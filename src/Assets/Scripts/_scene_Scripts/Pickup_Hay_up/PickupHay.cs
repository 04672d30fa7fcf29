/*
 * Runs the hay-loading minigame: an intro cutscene, then seven bales that the player taps or drags
 * onto the boat, then an outro that leads to the crane scene. Start queues frame and finish
 * callbacks on mcAnim so that the gameplay objects are revealed at frame 319, and
 * OnIntroAnimFinished reveals them anyway if that has not happened yet. Update owns the pointer:
 * it picks a bale by raycast and drags it. On release the bale is either counted as a tap or
 * tweened back home, and a bale is also counted when the pointer reaches pivotTarget.
 * OnBaleAnimFinished counts bales and starts the outro at seven.
 */
using UnityEngine;
#pragma warning disable 219

public class PickupHay : MonoBehaviour
{
	
	public FlashMovieClip mcAnim;
	public FlashMovieClip mcBoatLand;
	public FlashMovieClip mcBoat;
	/// <summary>
	/// Hidden in Start and shown again by OnGameplaySceneFadeIn. OnIntroAnimFinished reads element
	/// 0 to tell whether that reveal has already run, so the array needs at least one entry.
	/// </summary>
	public GameObject[] objDisableDuringCutScene;
	public GameObject[] objDisableDuringOutro;

	public Transform pivotTarget;

	public FlashMovieClip mcBgAnimated;
	
	public AudioSource sndMusic;
	public AudioSource sndHayFly;
	public AudioSource sndHayLand;

	//--------------------------------------------------------------
	// Privates
	//--------------------------------------------------------------	
	private int					numBalesCollected;
	private int					numBalesRemaining;
	
	private FlashMovieClip		mcCurrentBale;
	
	private float				dragTimer;
	private Vector3				clickPos;
	private Vector3				balePos;
	/// <summary>
	/// While true, Update ignores new presses, so a bale that is sliding back cannot be grabbed
	/// during its tween. Only OnTweenComplete clears it.
	/// </summary>
	private bool				isTweening;
	private bool				isDragging;
	private Utils.UtilTouch		dragTouch;
	
	public FlashMovieClip		mcFader;
    	
	//--------------------------------------------------------------
	// Start is called once before the first execution of Update after the MonoBehaviour is created
	//--------------------------------------------------------------
	void Start()
	{
		// The scene was opened without the loader, so the splash loader scene is loaded on top and
		// this scene's name is recorded in Main.currentScene.
		if( Main.main == null )
		{
			Application.LoadLevelAdditive("scene_000_SplashLoader");
			Main.currentScene = "Scene_040_PickupHay";
		}

		ELNERENAnalytics.LogEvent("Scene_040_PickupHay");
		
		PlayerPrefs.SetInt("scene_040_PickupHay", 1);
		PlayerPrefs.Save();
		
		if( mcFader )
		{
			mcFader.play("fade_in", false, false);
		}
		
		mcAnim.play("intro_cut", false, false);
		mcAnim.addAnimationFinishCallback("intro_cut", OnIntroAnimFinished);
		// Frame 310 starts the fader's crossfade, and frame 319, nine frames later, reveals the
		// gameplay objects.
		mcAnim.addFrameCallback(310, OnStartCrossFade);
		mcAnim.addFrameCallback(319, OnGameplaySceneFadeIn);
		mcBoatLand.play(0);
		
		// Hide stuff for cut scene
		foreach( GameObject go in objDisableDuringCutScene )
		{
			go.SetActive(false);
		}
		
		if( mcBgAnimated )
		{
			mcBgAnimated.gameObject.SetActive(false);
		}
				
		//--------------------------------------------------------------
		// Init variables
		//
		numBalesCollected	= 0;
		numBalesRemaining	= 7;
		isTweening			= false;
		isDragging			= false;
		dragTouch			= null;
		
		// The frame number is boatType plus one, so boat type 0 shows frame 1.
		mcBoat.gotoAndStop(Main.boatType+1);
		
		sndMusic.Play();
		Main.sndCurrentMusic = sndMusic;
	}

	private void OnStartCrossFade(TubeEvent te)
	{
		if( mcFader )
		{
			mcFader.play("crossfade", false, false);
		}
	}

	private void OnGameplaySceneFadeIn(TubeEvent te)
	{
		// Show stuff after done with cut scene
		foreach( GameObject go in objDisableDuringCutScene )
		{
			go.SetActive(true);
		}

		mcBoatLand.gameObject.SetActive(false);
		
		if( mcBgAnimated )
		{
			mcBgAnimated.gameObject.SetActive(true);
			mcBgAnimated.play(0);
			mcBgAnimated.loop = true;
		}
	}
		
	private void OnIntroAnimFinished(TubeEvent te)
	{
		// If the frame-319 callback has not fired, the first cutscene object is still inactive, so
		// the reveal runs here before gameplay starts.
		if( !objDisableDuringCutScene[0].gameObject.activeSelf)
		{
			OnGameplaySceneFadeIn(null);
		}
		
		mcAnim.play("gameplay", false, false);
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnOutroAnimFinished(TubeEvent te)
	{
		Main.main.SetPermanentMusicObject(sndMusic);
		Main.main.JumpToScene("scene_050_Crane");
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnBaleAnimFinished(TubeEvent te)
	{
		numBalesCollected++;
		// Jumps to the frame labelled with the running count, so the third bale shows label "3".
		mcAnim.gotoAndStop(""+numBalesCollected);
		
		sndHayFly.Stop();
		sndHayLand.Play();
		
		if( numBalesCollected == 7 )
		{
			mcAnim.play("gameplay_done", false, false);
			mcAnim.addAnimationFinishCallback("gameplay_done", OnOutroAnimFinished);
			foreach( GameObject go in objDisableDuringOutro )
			{
				go.SetActive(false);
			}
		}
	}		

	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnTweenComplete()
	{
		Debug.Log("TWEEN DONE");
		isTweening = false;
	}
	
	//--------------------------------------------------------------
	// Update is called once per frame
	//--------------------------------------------------------------
	void Update()
	{
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			Main.main.JumpToScene("scene_030_SailBoat");
		}
		
		if( isDragging )
		{
			Vector2 pt = dragTouch.GetPoint();
			Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(pt.x, pt.y, 0));
			mousePos.z = 0;	
	
			//--------------------------------------------------------------
			// Bale is being dragged around
			// 
			if( isDragging )
			{
				dragTimer += Time.deltaTime;
				// The bale keeps its grab offset from the pointer and sits 100 units lower on z. A
				// click at (100,200) on a bale at (120,220), with the pointer now at (150,260),
				// puts the bale at (170,280).
				mcCurrentBale.transform.position = mousePos - clickPos + balePos + new Vector3(0, 0, -100);	
				
				// Is bale close enough?
				if( (pivotTarget.position - mousePos).magnitude < 50f)
				{
					// The pointer, not the bale, must come within 50 units of pivotTarget. The
					// bale is then hidden and counted at once, without the click animation.
					numBalesRemaining--;
					mcCurrentBale.gameObject.SetActive(false);
					isDragging = false;
					dragTouch = null;
					mcCurrentBale = null;
					
					OnBaleAnimFinished(null);
				}
			}
			
			if( isDragging && dragTouch.GetUp() )
			{
				// Click
				if( dragTimer < 0.5f && (clickPos - mousePos).magnitude < 50f )
				{
					// A release within 0.5 s and within 50 units of the press counts as a tap. The
					// bale plays "click" and its collider is disabled so it cannot be picked
					// again. It is counted when that animation finishes.
					numBalesRemaining--;
					mcCurrentBale.play("click", false, false);
					mcCurrentBale.addAnimationFinishCallback("click", OnBaleAnimFinished);
					mcCurrentBale.GetComponent<BoxCollider>().enabled = false;
					sndHayFly.Play();
				}
				// Was dragged, but never close enough
				else
				{
					// iTween looks up OnTweenComplete by name on this gameObject. Renaming that
					// method would leave isTweening true and block every later pick.
					iTween.MoveTo(mcCurrentBale.gameObject, iTween.Hash("position", balePos, 
						"time", 0.25f, "easetype", iTween.EaseType.easeOutExpo, "onComplete","OnTweenComplete", "onCompleteTarget",this.gameObject));		
					
					isTweening = true;
				}
				
				mcCurrentBale = null;
				isDragging = false;
			}
		}
		//--------------------------------------------------------------
		// Nothings being dragged. 
		// Do hit detection to see if bale is clicked.
		// 
		if( !isTweening && !isDragging )
		{
			int numInputs = Utils.GetNumInputPoints();
			for( int i = 0; i < numInputs; ++i )
			{
				if( Utils.GetInputPointDown(i) )
				{
					Vector2 pt = Utils.GetInputPoint(i);
					Ray ray = Camera.main.ScreenPointToRay(pt);
					RaycastHit hit = new RaycastHit();
					if( Physics.Raycast(ray, out hit) )
					{
						FlashMovieClip fmc = hit.collider.gameObject.GetComponent<FlashMovieClip>();
						if( fmc.name.Contains("bale") )
						{
							isDragging			= true;
							dragTouch			= Utils.GetTouch(i);
							mcCurrentBale	= fmc;
							fmc.putOnTop();
							
							// Init drag variables
							dragTimer			= 0;
							clickPos		= Camera.main.ScreenToWorldPoint(pt);
							clickPos.z		= 0;
							balePos			= fmc.transform.position;
						}	
					}
				}
			}
		}
	}
}
