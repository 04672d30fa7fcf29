/*
 * Shows the title screen and waits for a press and release on the play button. It then plays the
 * splash outro and jumps to the boat-building scene. Start picks the entrance: on the first
 * playthrough SplashDelay holds the first frame of "enter_first" for 1.5 s, later playthroughs
 * play "enter", and both settle into "idle". Update shows the cross-promotion once and ignores
 * input while it is active or after the button has been released.
 */
using UnityEngine;
using System.Collections;
#pragma warning disable 219

public class Splash : MonoBehaviour
{
	public	FlashMovieClip mcAnim;
	public	FlashMovieClip mcSplashAnim;
	
	public	FlashMovieClip mcPlay;
	
	public AudioSource	sndMusic;
	
	private	Utils.UtilTouch		clickTouch;
	private bool		isButtonDown;
	private bool		isClickedDone;
	
	private bool		isCrossPromotionStarted = false;
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	void Start()
	{
		if( Main.main == null )
		{
			Application.LoadLevelAdditive("scene_000_SplashLoader");
			Main.currentScene = "Scene_010_Splash";
		}
		
		clickTouch = null;
		mcAnim.play("splash", false, false);
		
		if (Main.num_playthroughs == 0)
		{
			// The coroutine is started by name, so SplashDelay must keep this exact method name.
			StartCoroutine("SplashDelay");
		}
		else
		{
			mcSplashAnim.play("enter", false, false);
			mcSplashAnim.addAnimationFinishCallback("enter", OnIntroDone);
		}

		isButtonDown = false;
		isClickedDone = false;
		
		sndMusic.Play();
		Main.sndCurrentMusic = sndMusic;
		
		//--------------------------------------------------------------
		// ELNEREN Analytics
        //--------------------------------------------------------------
		ELNERENAnalytics.StartSession( "YOUR_ANALYTICS_KEY", "YOUR_ANALYTICS_APP_ID", "YOUR_ANALYTICS_APP_ID");
		
		ELNERENAnalytics.LogEvent("Scene_010_Splash");
	}
	
	private IEnumerator SplashDelay()
	{
		mcSplashAnim.gotoAndStop("enter_first");
		yield return new WaitForSeconds(1.5f);
		mcSplashAnim.play("enter_first", false, false);
		mcSplashAnim.addAnimationFinishCallback("enter_first", OnIntroDone);
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnIntroDone(TubeEvent ev)
	{
		mcSplashAnim.play("idle", true, false);
	}
		
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------
	private void OnOutroDone(TubeEvent ev)
	{
		Main.main.JumpToScene("scene_020_BuildBoat", sndMusic);
	}	
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------	
	void Update()
	{
		if( Main.main != null )
		{
			// Checked every frame because Main.main can be null when the scene is opened without
			// the loader.
			Main.main.mcSceneSelectButton.gameObject.SetActive(false);
		}
		
		if (!isCrossPromotionStarted)
		{
			crossPromotionController.Instance.show();
			isCrossPromotionStarted = true;
		}
		
		if (isClickedDone)
		{
			return;
		}
		
		// While the cross-promotion is showing, presses never reach the play button.
		if (CrossPromotionSettings.isActive) return;
		
		//--------------------------------------------------------------
		// Poll mouse input
		//
		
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
					
					// Only a hit on mcPlay arms the button. Other clips under the pointer are
					// ignored.
					if( fmc == mcPlay )
					{
						mcPlay.play("down", false, false);
						isButtonDown = true;
						clickTouch = Utils.GetTouch(i);
					}
				}
			}
		}
		
		//--------------------------------------------------------------
		// Button released?
		//
		if( clickTouch != null && clickTouch.GetUp() )
		{
			// A release completes the click wherever the pointer is at that moment. isClickedDone
			// then blocks all later input, so the outro callback is queued once.
			mcPlay.play("up", false, false);
			isButtonDown = false;
			isClickedDone = true;
			mcSplashAnim.play("end", false, false);
			mcSplashAnim.addAnimationFinishCallback("end", OnOutroDone);
			
			clickTouch = null;
		}
	}
}
