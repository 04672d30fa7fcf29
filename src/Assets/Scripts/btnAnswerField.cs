using UnityEngine;

public class btnAnswerField : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Sends onAnswerClicked to this object and its parents.
	/// </summary>
	void OnMouseDown () {
	
		gameObject.SendMessageUpwards("onAnswerClicked");
		
	}
}
