using UnityEngine;

public class alignIt : MonoBehaviour {
	
	public float xAdd;
	public bool left = true;
	public float scaleFactor = 1.0f;
	
	/// <summary>
	/// Requires a scene object named CrossPromotionCamera with a Camera; without it, goCam is null
	/// and the GetComponent call throws.
	/// </summary>
	void Start () {
		
		// Find the CrossPromotion camera
		GameObject goCam = GameObject.Find("CrossPromotionCamera");
		
		// Get its camera component
		Camera CPCamera 	= goCam.GetComponent("Camera") as Camera;
		
		// Find the current screensize and aspectratio.
		float screenRes 	= (float)Screen.width / (float)Screen.height;
		float cameraRes 	= 1.775f;
		
		float resizeFactor 	= screenRes / cameraRes;
		
		// Convert this gameobjects position from the actual worldcoordinate system into screenpoints
		
		Vector3 screenPosition = CPCamera.WorldToScreenPoint(this.transform.position);
		
		float xOffset = screenPosition.x;
		
		// Only screens narrower than 1.4 are shifted (4:3 gives 1.33). Wider screens keep the
		// placed position.
		if(screenRes < 1.4f)
		{
		
			// xAdd is in screen pixels: left moves the object right by xAdd, otherwise left.
			if(left == true)
			{
				
				xOffset 				+= xAdd;
				screenPosition.x 	= xOffset;
			}
			else
			{
				xOffset -= xAdd;
				screenPosition.x = xOffset;
			}
			
			// The screen z from WorldToScreenPoint is kept, so the distance from the camera does
			// not change.
			this.transform.position = CPCamera.ScreenToWorldPoint(screenPosition);
		}
				
	}
	
	
}
