/*
 * Handles a pressable button with an optional toggle mode. A plain press plays a sound, waits for
 * the press animation, then sends msg to relayingReceiver or up the hierarchy and resets. Toggle
 * buttons flip activated on each press and show the on text or colour. They send msg after the
 * animation when turned on, and at once when turned off. The sister buttons and force let several
 * buttons act as a group where turning one on turns the others off.
 */
using UnityEngine;
using System.Collections;

public class closeButton : MonoBehaviour {
	
	FlashMovieClip mc;
	public GameObject relayingReceiver;
	TextMesh btnText;
	public GameObject text;
	bool activated = false;
	public bool toggleButton = false;
	public string msg = "onClose";
	
	public bool toggleOnOnly = false;
	public string toggledOnText = string.Empty;
	public string toggledOffText = string.Empty;
	public bool typeCloseButton = false;
	
	public int onR = -1;
	public int onG = -1;
	public int onB = -1;
	
	Color colorGreen = new Color(0.3125f, 0.586f, 0.215f, 1f);
	Color colorOn = new Color(Color.white.r, Color.white.g, Color.white.b);
	Color colorOrig = new Color(Color.white.r, Color.white.g, Color.white.b);
	
	
	public closeButton btnSister1;
	public closeButton btnSister2;
	
	void Start () {
		
		mc = GetComponent("FlashMovieClip") as FlashMovieClip;
		if(text){ btnText = text.GetComponent("TextMesh") as TextMesh;}
		
		// Custom on colour uses 0 to 255 channels, so 255, 128, 0 gives (1, 0.502, 0). Otherwise
		// green is used.
		if(onR > -1){
			colorOn.r = onR / 255f;
			colorOn.g = onG / 255f;
			colorOn.b = onB / 255f;
		}else{
			colorOn = colorGreen;
		}
		
		
		textColor textColorScript = GetComponent("textColor") as textColor;
		if(textColorScript){
			// The original text colour comes from a textColor component when one exists, and is
			// white otherwise.
			colorOrig = textColorScript.getColor();
		}
		
	}
	
	void OnMouseDown(){
		
		if(!activated){
			if(typeCloseButton){
				gameObject.SendMessageUpwards("onPlaySoundBtn2");
			}else{
				gameObject.SendMessageUpwards("onPlaySoundBtn1");
			}
			
			StartCoroutine("playPressAnim");
		}else{
			// With toggleOnOnly, pressing an active button cannot switch it off, only force(false)
			// can.
			if(toggleOnOnly)return;
			
			gameObject.SendMessageUpwards("onPlaySoundBtn2");
			
		}
		
		if(toggleButton){
			activated = !activated;
			
			
			if(activated){
				
				if(toggledOnText != string.Empty){
					btnText.text = toggledOnText;
				}else{
					if(onR > -1){
						btnText.renderer.material.color = colorOn;
					}else{
						btnText.renderer.material.color = colorGreen;
					}
				}
				
			}else{
				if(toggledOffText != string.Empty){
					btnText.text = toggledOffText;
				}
				
				if(relayingReceiver){
					relayingReceiver.SendMessage(msg, gameObject);
				}else{
					gameObject.SendMessageUpwards(msg);
				}
				
				btnText.renderer.material.color = colorOrig;
				if(mc) mc.gotoAndStop(0);
			}
			
		}
		
	}
	
	/// <summary>
	/// Sends msg only after the press animation finishes. It then switches both sisters off, so
	/// this button is left as the group's active one.
	/// </summary>
	IEnumerator playPressAnim(){
		
		if(mc){
			mc.play("press",false, false);
			while(mc.isPlaying){ yield return null; }
		}
		
		if(relayingReceiver){
			relayingReceiver.SendMessage(msg, gameObject);
		}else{
			gameObject.SendMessageUpwards(msg);
		}
		
		if(!toggleButton){ 
			if(mc) mc.gotoAndStop(0);
			activated = false;
		}
		
		if(btnSister1) btnSister1.force(false);
		if(btnSister2) btnSister2.force(false);	
	}
	
	void OnMouseUp(){
		if(toggleButton) return;
		if(mc) mc.gotoAndStop(0);
		activated = false;
	}
	
	
	/// <summary>
	/// Changes only the visual and activated state and never sends msg. Turning on a toggleOnOnly
	/// button switches its sisters off.
	/// </summary>
	public void force(bool on){
		
		if(on){
			if(mc) mc.play("press",false, false);
			if(btnText){
				btnText.renderer.material.color = colorOn;
			}
			
			activated = true;
			
			if(toggleOnOnly){
				if(btnSister1) btnSister1.force(false);
				if(btnSister2) btnSister2.force(false);
			}
		}else{
			
			if(btnText) btnText.renderer.material.color = colorOrig;
			
			if(mc) mc.gotoAndStop(0);
			activated = false;
		}
		
	}
	
}
