/*
 * Plays the press animation and sends onMoreApps up the hierarchy on press, then rewinds to frame
 * 0 on release.
 */
using UnityEngine;

public class btnMoreApps : MonoBehaviour {
	
	FlashMovieClip mc;
	// Use this for initialization
	void Start () {
	
		mc = GetComponent("FlashMovieClip") as FlashMovieClip;
		
	}
	
	
	void OnMouseDown(){
		
		mc.play("press",false, false);
		gameObject.SendMessageUpwards("onMoreApps");
		
	}
	
	void OnMouseUp(){
		
		mc.gotoAndStop(0);
		
	}
	
}
