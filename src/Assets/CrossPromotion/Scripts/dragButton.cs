/*
 * Lets an object be dragged up and down with the mouse through CrossPromotionCamera, keeping it
 * between its starting y and topPos.y minus bottomPos.y. On release it flings the object further
 * with an iTween move sized by the last large drag step.
 */
using UnityEngine;

public class dragButton : MonoBehaviour {

	private Vector3 offset;  
	private Vector3 topPos;
	private Vector3 bottomPos;
	private float swiped;
	private Vector3 oldPos;
	private float letGoSpeed;
	private Camera cam;
	    
	private void Awake() {
		topPos = transform.position;
	}

	private void Start() {
		GameObject f = GameObject.Find("CrossPromotionCamera");
		cam = f.GetComponent("Camera") as Camera;
	}

	private void Update() {

	}

	/// <summary>
	/// Only y follows the mouse, because GetMouseScreenPoint keeps the object's screen x and depth.
	/// Leaving the range recaptures the offset instead of moving the object. swiped is reset on
	/// every drag frame, so only the last frame's step counts.
	/// </summary>
	private void OnMouseDrag(){
		Vector3 newPos = cam.ScreenToWorldPoint(GetMouseScreenPoint() + offset);
		swiped = 0;
		if (newPos.y > topPos.y && newPos.y < topPos.y-bottomPos.y) {
			float swipe_ =  newPos.y - transform.position.y;
			if (swipe_ > (40) || swipe_ < (-40)) {	// Has to swipe at least 40 while swiping. Otherwise swipe factor will end as 0 on releasing.
				swiped = swipe_;
			}
			
			transform.position = newPos;
			
		} else {
			OnMouseDown();
		}
	}

	private void OnMouseDown(){
		offset = cam.WorldToScreenPoint(transform.position) - GetMouseScreenPoint();
	}

	private void OnMouseUp() {
		if (swiped != 0) {
			iTween.StopByName("MoveBy");	
			// The fling is seven times the last step, clamped to the nearer limit. A step of 50
			// gives 350, which is cut down when y+350 would pass topPos.y minus bottomPos.y.
			float toPos = swiped*7;
			if (toPos > 0) {
				if (transform.position.y + toPos > topPos.y-bottomPos.y) {
					print("BiGgGer!");
					toPos = (topPos.y-bottomPos.y)-transform.position.y;
				}
			} else {
				if (transform.position.y + toPos < topPos.y) {
					print("SmallLLer!");
					toPos = topPos.y-transform.position.y;
				}			
			}
			iTween.MoveBy (gameObject, iTween.Hash("name", "MoveBy", "y" , toPos, "time" , 0.5f, "easetype", "easeOutSine"));
		}
	}

	private Vector3 GetMouseScreenPoint() {
		Vector3 pos = cam.WorldToScreenPoint(transform.position);
		Vector3 coords_ = Input.mousePosition;
		coords_.z = pos.z;
		coords_.x = pos.x;
		return coords_;
	}

	/// <summary>
	/// Only the y of bottomPos is used: it is subtracted from topPos.y to form the second limit.
	/// </summary>
	public void setBottomPos(Vector3 _bottomPos) {
		bottomPos = _bottomPos;
	}

	public void reset() {
		transform.position = topPos;
	}
}
