/*
 * Plays the press animation and sends onParent up the hierarchy on press, then rewinds on release.
 */
using UnityEngine;

public class btnParent : MonoBehaviour {
	
	FlashMovieClip mc;
	// Use this for initialization
	void Start () {
	
		mc = GetComponent("FlashMovieClip") as FlashMovieClip;
		
	}
	
	
	void OnMouseDown(){
		
		mc.play("press",false, false);
		gameObject.SendMessageUpwards("onParent");
		
	}
	
	void OnMouseUp(){
		
		mc.gotoAndStop(0);
		
	}

}
