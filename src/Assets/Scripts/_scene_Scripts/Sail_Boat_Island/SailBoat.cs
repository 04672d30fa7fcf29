/*
 * Runs the river-sailing scene. After the intro, the level is moved downward through its rigidbody
 * velocity, and the player drags the boat, whose rigidbody is pulled toward the pointer by forces.
 * Triggers and collisions change levelSpeed, which Update applies each frame: currents double it
 * and contact normals cut it. Animal objects react through PlayAnimalAnim when the boat touches
 * them or when they are tapped. The scene moves on to the hay scene when the end zone trigger
 * fires or the level drops below y 0.
 */
using UnityEngine;

using System.Linq;
#pragma warning disable 219

public class SailBoat : MonoBehaviour
{
	/// <summary>
	/// Level scroll speed in world units per second when nothing changes it. Currents double it to
	/// 300.
	/// </summary>
	private const float defaultLevelSpeed = 150;
	
	public	FlashMovieClip	mcAnim;
	public	FlashMovieClip	mcIntro;
	public	FlashMovieClip	mcBoat;
	public	FlashMovieClip	mcLevel;
	
	
	public	Collider		colliderEndZone;
	public	Rigidbody		bodyBoat;	
	
	public FlashMovieClip[]	mcLevelParts;
	
	public	Transform		pivotBoatGfx;
	
	public FlashMovieClip[] mcBoatTypes;
	
	public FlashMovieClip	mcBoatWave;	
	public FlashMovieClip	mcIntroBoat;
	
	// Animation clips on islands
	public	FlashMovieClip[]mcAnimalAnims;
	
	public AudioSource	sndMusic;
	public AudioSource	sndAmbience;
	public AudioSource	sndCrocodile;
	public AudioSource	sndHippo;
	public AudioSource	sndMonkeys;
	public AudioSource	sndTurtle;
	public AudioSource	sndWave;	
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------	
	private Vector3		targetPos;
	
	private bool					isDragging;
	private float					levelSpeed;
	private bool					isInFastStream;
	private bool					isColliding;
	private float					currentBoatAngle;
	private float					timeSinceLastBoatAngleChange;
	private float					boatWaveTimer;
	private Utils.UtilTouch			dragTouch;

	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	void Start()
	{
		if( Main.main == null )
		{
			Application.LoadLevelAdditive("scene_000_SplashLoader");
			Main.currentScene = "Scene_030_SailBoat";
		}
		
		ELNERENAnalytics.LogEvent("Scene_030_SailBoat");
		
		PlayerPrefs.SetInt("scene_030_SailBoat", 1);
		PlayerPrefs.Save();
		
		mcAnim.play("intro_cut", false, false);
		mcIntro.play("intro_cut", false, false);
		// Frame 197 of the intro reveals the level and the boat. Update also calls this if mcAnim
		// stops before the level is shown.
		mcAnim.addFrameCallback(197, OnIntroAnimFinished);
		
		foreach( FlashMovieClip fmc in mcAnimalAnims )
		{
			fmc.play("idle", true);
		}
		
		mcLevel.gameObject.SetActive(false);
		mcBoat.gameObject.SetActive(false);
		
		targetPos			= this.bodyBoat.gameObject.transform.position;
		isDragging			= false;
		dragTouch			= null;
		levelSpeed			= defaultLevelSpeed;
		timeSinceLastBoatAngleChange = 0;
		currentBoatAngle	= 0;
		boatWaveTimer		= 0;
		
		Debug.Log("boattype"+Main.boatType);
		
		// The inspector-assigned mcBoat was hidden above and is replaced here by the chosen boat
		// type, so OnIntroAnimFinished shows only the chosen type.
		mcBoat = mcBoatTypes[Main.boatType];
		mcIntroBoat.gotoAndStop(Main.boatType+1);
		
		sndMusic.Play();
		Main.sndCurrentMusic = sndMusic;
		
		sndAmbience.Play();
		
		Application.targetFrameRate = 30;
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnIntroAnimFinished(TubeEvent te)
	{
		mcLevel.gameObject.SetActive(true);
		mcBoat.gameObject.SetActive(true);
		
		mcAnim.play("gameplay", false, false);
	}
		
	//--------------------------------------------------------------
	// Called when any object enters the currents.
	//--------------------------------------------------------------
	private void OnTriggerEnter(Collider other)
	{
		// It was the end zone trigger..
		//
		if (other == colliderEndZone)
		{
			// The end zone hands over to the hay scene along with sndMusic. Returning here keeps
			// the speed change below from running.
			Main.main.JumpToScene("scene_040_PickupHay", sndMusic);
			return;
		}
		
		// Every other trigger counts as a current: speed stays at 300 until OnTriggerExit resets
		// it to 150 for any collider.
		isInFastStream	= true;
		levelSpeed		= 2 * defaultLevelSpeed;	
	}
	
	//--------------------------------------------------------------
	// Called when any object exits the currents.
	//--------------------------------------------------------------
	private void OnTriggerExit(Collider other)
	{
		isInFastStream	= false;
		levelSpeed		= defaultLevelSpeed;	
	}
	
	//--------------------------------------------------------------
	// Called when a triggered animal animation has stopped.
	//--------------------------------------------------------------
	private void OnAnimalAnimDone(TubeEvent te)
	{
		FlashMovieClip fmc = te.currentTarget as FlashMovieClip;
		fmc.play("idle", false, false);
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void PlayAnimalAnim(Collider col)
	{
		bool isAbe = col.name.Contains("abe");
		bool isPadde = col.name.Contains("padde");
		bool isFlodhest = col.name.Contains("flodhest");
		bool isPalme = col.name.Contains("palme");
		bool isKrok = col.name.Contains("krok");
		
		// An "abe" object whose name also contains "_1" is handled as "padde". It gets the turtle
		// sound and no finish callback.
		if (isAbe && col.name.Contains("_1"))
		{
			isAbe = false;
			isPadde = true;
		}
		
		if( isAbe || isPadde || isFlodhest || isKrok || isPalme)
		{
			FlashMovieClip fmc = col.GetComponent<FlashMovieClip>();
			// A clip replays when it is not on "active", or when it has stopped on "active" and is
			// not "krok". So a stopped "krok" stays as it is, while a stopped "flodhest" plays
			// again.
			if( fmc.curPlayingSequenceName != "active" || (!fmc.isPlaying && (isAbe || isPadde || isFlodhest || isPalme)) )
			{
				fmc.play("active", false, false);
				// Only "flodhest" and "palme" get a finish callback that returns them to "idle".
				// The others get none.
				if (!isKrok && !isPadde && !isAbe)
				{
					fmc.addAnimationFinishCallback("active", OnAnimalAnimDone);
				}
				
				
				if (isAbe)
				{
					Debug.Log("abe");
					if (!sndMonkeys.isPlaying) {sndMonkeys.Play();}
				}
				
				if (isPadde)
				{
					Debug.Log("padde");
					if (!sndTurtle.isPlaying) {sndTurtle.Play();}									
				}				
				
				if (isFlodhest)
				{
					Debug.Log("flodhest");
					if (!sndHippo.isPlaying) {sndHippo.Play();}					
				}
				
				if (isKrok)
				{
					Debug.Log("croc");

					if (!sndCrocodile.isPlaying) {sndCrocodile.Play();}
				}

				if (isPalme)
				{
					Debug.Log("picnic or camping");
				}
			}
		}
	}
	
	//--------------------------------------------------------------
	// Called when level collides with something.
	//--------------------------------------------------------------
	private void OnCollisionEnter(Collision col)
	{
		isColliding	= true;	
		// Only the first contact's collider is checked for an animal.
		PlayAnimalAnim(col.contacts[0].otherCollider);	
	}	
	//--------------------------------------------------------------
	// Called when level collides with something.
	//--------------------------------------------------------------
	private void OnCollisionStay(Collision col)
	{
		int numComponents = col.contacts.Count();
		for( int i = 0; i < numComponents; ++i )
		{	
			// A contact with |normal.y| over 0.1 sets levelSpeed to 150 - 180·|ny|, clamped to
			// 0..150. For example, ny 0.8 gives 6, ny about 0.84 or more gives 0, and the last
			// qualifying contact wins. At 0, Update stops rewriting the level's velocity.
			Vector3 normal = col.contacts[i].normal;			
			float ny = Mathf.Abs(normal.y);
			
			// Only consider y normals.
		
			if( ny > 0.1f )
			{				
				// Slow the level down depending on the normal
				levelSpeed = Mathf.Clamp(defaultLevelSpeed - Mathf.Abs(normal.y * 180f), 0f, defaultLevelSpeed);
				
				if( !isDragging )
				{
					// The side push shrinks as the normal turns sideways and is zero once
					// |normal.x| reaches 0.5. A normal of (0.2, 0.98) gives m = 6000 and a force
					// of (5880, 1200, 0). The sign of the x force follows normal.x.
					float m = Mathf.Max(0, 1- Mathf.Abs(normal.x) *2) * 10000;

					if (normal.x > 0)
					{
						bodyBoat.AddForce(new Vector3(Mathf.Abs(normal.y), Mathf.Abs(normal.x), 0) * m);
					}
					else
					{
						bodyBoat.AddForce(new Vector3(-Mathf.Abs(normal.y), Mathf.Abs(normal.x), 0) * m);
					}
					
					// Jump by applying a force on the boat
					//
					bodyBoat.AddForce(new Vector3(0, 10000, 0));
				}
			}
		}
	}
	//--------------------------------------------------------------
	// Called when level exits collision.
	//--------------------------------------------------------------
	private void OnCollisionExit(Collision col)
	{
		isColliding = false;
		// The default speed is restored as soon as any collision ends.
		levelSpeed	= defaultLevelSpeed;
	}	
	
	//--------------------------------------------------------------
	// Update is called once per frame
	//--------------------------------------------------------------
	void Update()
	{
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			Main.main.JumpToScene("scene_020_BuildBoat");
		}
		
		// Until the level is shown, only the intro runs. If mcAnim stops without the frame-197
		// callback having fired, the reveal is forced here.
		if( !mcLevel.gameObject.activeSelf )
		{
			if( !mcAnim.isPlaying )
			{
				OnIntroAnimFinished(null);
			}
			return;
		}
		
		//--------------------------------------------------------------
		// Poll mouse input
		//
		
		int numInputs = Utils.GetNumInputPoints();
		for( int i = 0; i < numInputs; ++i )
		{	
			
			// Any press starts a drag, including one that also hits an animal, and plays a wave at
			// offset (80, -120) from the boat. With several presses in one frame, the last one
			// becomes dragTouch.
			if( Utils.GetInputPointDown(i) )
			{
				// Raycast to see if a new animation should play
				Vector2 pt = Utils.GetInputPoint(i);
				Ray ray = Camera.main.ScreenPointToRay(pt);
				RaycastHit hit = new RaycastHit();
				if( Physics.Raycast(ray, out hit) )
				{
					PlayAnimalAnim(hit.collider);
				}
				
				mcBoatWave.transform.position = mcBoat.transform.position + new Vector3(80,-120, 0);
				mcBoatWave.play(0);	
				sndWave.Play();
				
				
				isDragging = true;
				dragTouch = Utils.GetTouch(i);
			}
		}
		
		if( isDragging && dragTouch.GetUp() )
		{
			isDragging = false;
			dragTouch = null;
			
			// Set above the 0.25 s threshold so the next drag picks a new boat animation on its
			// first frame.
			timeSinceLastBoatAngleChange  = 1;		
			mcBoat.play("straight", true, false);
		}
		
		boatWaveTimer += Time.deltaTime;
		if (boatWaveTimer > 2f)
		{
			boatWaveTimer = 0;
		}	
		
		//--------------------------------------------------------------
		// Move boat to mouse position
		//
		if( isDragging )
		{
			Vector2 pt = dragTouch.GetPoint();
			targetPos = Camera.main.ScreenToWorldPoint((Vector3)pt);
			targetPos.z = -200;
			targetPos.y = Mathf.Clamp(targetPos.y, 70, 630);
			
			// Get angle towards mouse position			
			Vector3 mp = bodyBoat.gameObject.transform.position;
			Vector3 dir = (targetPos - mp);
			// Angle from straight up to the target. An extra upward bias of 10 + |dx|/2 makes
			// sideways targets read as less steep: dir (100, 0) becomes (100, 60), about 59°,
			// which selects "straight_right".
			float dNew = Vector3.Angle(new Vector3(0, 1, 0), dir + new Vector3(0, 10 + Mathf.Abs(dir.x) * 0.5f, 0));
			
			// Left or right?
			if( dir.x < 0 ) {dNew = -dNew;}
			
			timeSinceLastBoatAngleChange += Time.deltaTime;
			// The boat animation changes at most every 0.25 s. Beyond ±70° it plays "left" or
			// "right", beyond ±20° the "straight_" turns, and otherwise "straight".
			if( timeSinceLastBoatAngleChange > 0.25f)
			{
				timeSinceLastBoatAngleChange = 0;
				
				// Play new animation
				if (dNew < -20f)
				{
					if (dNew < -70f)
					{
						mcBoat.play("left", true, false);
						currentBoatAngle = -80f;	
					}	
					else
					{
						mcBoat.play("straight_left", true, false);
						currentBoatAngle = -40f;	
					}
				}
				else if (dNew > 20f)
				{
					if (dNew > 70f)
					{
						mcBoat.play("right", true, false);
						currentBoatAngle = 80f;	
					}	
					else
					{
						mcBoat.play("straight_right", true, false);
						currentBoatAngle = 40f;	
					}
				}
				else
				{
					mcBoat.play("straight", true, false);	
					currentBoatAngle = 0;
				}
				
			}
		}
		
		//--------------------------------------------------------------
		// Done with monkey island?
		//
		if( mcLevel.transform.position.y < 0 )
		{
			mcLevel.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
			Main.main.JumpToScene("scene_040_PickupHay", sndMusic);
			return;
		}
		
		// Move hay island at fixed speed
		//
		if( levelSpeed > 0 )
		{
			mcLevel.GetComponent<Rigidbody>().velocity = new Vector3(0, -levelSpeed, 0);
		}
		
		//--------------------------------------------------------------
		// Move boat towards mouse position
		//
		if( isDragging )
		{
			Vector3 pos = bodyBoat.gameObject.transform.position;
			
			if( (pos - targetPos).magnitude > 1 )
			{
				Vector3 direc = targetPos - pos;
			
				if( direc.magnitude > 5)
				{	
					// The pull ignores the last 5 units and caps the offset at 200 before scaling
					// by 100, so a target 300 away pushes with a force of 20000.
					float _MoveSpeed = 200;
					if( direc.magnitude > _MoveSpeed ) {
							direc = direc.normalized * _MoveSpeed;			
						}
					bodyBoat.AddForce(direc * 100); 
				}
			}
		}
		
		//--------------------------------------------------------------
		// Limit boat y position
		//
		float maxY = 580;
		if( bodyBoat.gameObject.transform.position.y > maxY)
		{
			// Above y 580 the boat is pushed down in proportion to the overshoot, so at y 600 the
			// force is -2000.
			float d = bodyBoat.gameObject.transform.position.y - maxY;
			bodyBoat.AddForce(new Vector3(0, -(d*100), 0)); 	
		}
	}
}
