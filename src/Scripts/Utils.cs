/*
 * Gives one input interface over both mouse and touch. In the editor, with REMOTETESTING false,
 * each call reads mouse button 0 and the mouse position; otherwise it reads Input.touches.
 * UtilTouch follows one finger by its fingerId across frames, so a press that began earlier can
 * still be queried after the touch array changes order.
 */
using UnityEngine;

//Extra utilities
public class Utils : MonoBehaviour
{
	/// <summary>
	/// When true, the editor also reads real touches, as on a device, instead of the mouse.
	/// </summary>
	static bool REMOTETESTING = false;
	
	public class UtilTouch
	{
		public Touch myTouch;
		public int fingerId;

		public UtilTouch()
		{
		}

		public bool GetUp()
		{
			bool found = false;
			if (REMOTETESTING == false && Application.isEditor) 
			{
				return (Input.GetMouseButtonUp(0));
			}
			// A finger missing from the current touches counts as released.
			foreach (Touch tmpTouch in Input.touches) 
			{
				if (tmpTouch.fingerId == fingerId) 
				{
					myTouch = tmpTouch;
					found = true;
					break;
				}
			}
			
			if (found == false) 
			{
				return true;
			}
			// Only the Ended phase counts as release here.
			return myTouch.phase == TouchPhase.Ended;		
		}
		
		public Vector2 GetPoint()
		{
			
			if (REMOTETESTING == false && Application.isEditor) 
			{
				return Input.mousePosition;
			}
			foreach (Touch tmpTouch in Input.touches) 
			{
				if (tmpTouch.fingerId == fingerId) 
				{
					myTouch = tmpTouch;
					break;
				}
			}
			// If the finger is not found, the last stored position is returned.
			return myTouch.position;
		}
	}
	
	/// <summary>
	/// Shared instance handed out in the editor; its fingerId is unused because the editor path
	/// reads the mouse.
	/// </summary>
	static UtilTouch mtouch = new UtilTouch();
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public static int GetNumInputPoints()
	{
		// In the editor this returns 1 only on the frame the button goes down, so the caller's
		// loop sees presses and not holds.
		if (REMOTETESTING==false && Application.isEditor) return (Input.GetMouseButtonDown(0)==true)?1:0;
		return Input.touches.Length;
	}
	
	public static Vector2 GetInputPoint(int id)
	{
		if (REMOTETESTING==false && Application.isEditor) return Input.mousePosition;
		return Input.touches[id].position;
	}
	
	public static bool GetInputPointDown(int id)
	{
		if (REMOTETESTING==false && Application.isEditor) return Input.GetMouseButtonDown(0);
		return Input.touches[id].phase == TouchPhase.Began;
	}
	
	public static UtilTouch GetTouch(int id)
	{
		if (REMOTETESTING==false && Application.isEditor) return mtouch;
		UtilTouch tmp = new UtilTouch();
		tmp.myTouch = Input.touches[id];
		tmp.fingerId = Input.touches[id].fingerId;
		return tmp;
	}

	
	public static bool GetInputPointUp(int id)
	{
		if (REMOTETESTING==false && Application.isEditor) return Input.GetMouseButtonUp(0);
		// With no touches at all, this reports released whatever the id.
		if (Input.touches.Length == 0)
			return true;
		return Input.touches[id].phase == TouchPhase.Ended;
	}
}
