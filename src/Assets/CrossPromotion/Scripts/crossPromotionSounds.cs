/*
 * Plays one of two button sounds, one per handler.
 */
using UnityEngine;

public class crossPromotionSounds : MonoBehaviour {

	public AudioSource btnSound1;
	public AudioSource btnSound2;

	private void Start () {

	}

	private void Update () {

	}

	private void onPlaySoundBtn1() {
		btnSound1.Play(); 
	}

	private void onPlaySoundBtn2() {
		btnSound2.Play(); 
	}
}
