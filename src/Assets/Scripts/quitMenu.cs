/*
 * Shows or hides a quit dialog on Escape while the cross-promotion is visible, and flips the
 * shared CrossPromotionSettings flags to match. onQuit ends the application; onCancel hides the
 * dialog.
 */
using UnityEngine;

public class quitMenu : MonoBehaviour {

	FlashMovieClip mcDialog;
	/// <summary>
	/// Time of the last Escape toggle; the half-second gap stops a held key, which GetKey reports
	/// on every frame, from toggling the dialog on and off.
	/// </summary>
	float keyTime;
	bool showingMenu = false;
	
	// Use this for initialization
	void Start () {
		mcDialog = gameObject.GetComponent("FlashMovieClip") as FlashMovieClip;
		keyTime = Time.fixedTime;
	}
	
	void showQuitMenu(){
		if(showingMenu){
			return;
		}
		
		showingMenu = true;
		CrossPromotionSettings.enabled = false;
		CrossPromotionSettings.isActive = true;
		
		mcDialog.play("appear", false, false);
		
		
	}
	
	void hideQuitMenu(){
	
		// Skips the hide while the hide animation is already playing, so repeated requests do not
		// restart it.
		if(mcDialog.curPlayingSequenceName == "disapper"){
			return;
		}
	
		showingMenu = false;
		CrossPromotionSettings.enabled = true;
		CrossPromotionSettings.isActive = false;
			
		mcDialog.play("disapper", false, false);
	}
	
	void onQuit(){
		print ("Quit accepted");
		Application.Quit();
	}
	
	void onCancel(){
		hideQuitMenu();
	}
	
	void Update(){
		if(!CrossPromotionSettings.isVisibleOnScreen) return;
		
		if(Input.GetKey(KeyCode.Escape) && keyTime + 0.5f < Time.fixedTime){
			keyTime = Time.fixedTime;
			if(showingMenu){
				hideQuitMenu();
			}else{
				showQuitMenu();
			}
		}
	}
}
