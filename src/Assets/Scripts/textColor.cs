/*
 * Turns 0 to 255 inspector channel values into a 0 to 1 Color and applies it to the TextMesh
 * material on Start; getColor returns the same colour.
 */
using UnityEngine;

public class textColor : MonoBehaviour {

		
	public int r = 255;
	public int g = 255;
	public int b = 255;
	public int a = 255;
	
	// Use this for initialization
	void Start () {
		Color c = new Color(
			(float)r/255.0f, (float)g/255.0f, (float)b/255.0f, (float)a/255.0f
		);
		GetComponent("TextMesh").renderer.material.color = c;
	}
	
	
	public Color getColor(){
		Color c = new Color((float)r/255.0f, (float)g/255.0f, (float)b/255.0f, (float)a/255.0f);
		return c;
	}
	
}
