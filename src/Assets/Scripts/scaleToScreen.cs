/*
 * Scales the object by screen aspect divided by 1.775, multiplied by scaleFactor, then shifts it
 * right by (1 - scale) * 1065. Example: 4:3 gives scale of about 0.751 and a shift of about 265.
 */
using UnityEngine;

public class scaleToScreen : MonoBehaviour {

	public float scaleFactor = 1f;
	
	// Use this for initialization
	void Start () {
		
		
		float ratio = (float)Screen.width / (float)Screen.height;
		float scale = 1f;
		
		float STDRATIO = 1.775f;
		
		scale = ratio/STDRATIO;
		
		scale *= scaleFactor;
		
		Vector3 newScale = new Vector3(scale, scale, 1);
		transform.localScale = newScale;
		
		//Now, reposition the GObj
		Vector3 newPos = transform.position;
		float newX = (1f - scale)*1065f;
		print ("posx: " + newX);
		newPos.x += newX;
		transform.position = newPos;
	}
}
