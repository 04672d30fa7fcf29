/*
 * Text link in the information menu: setLink finds the named parent menu once to get its
 * dragButton, stores the URL and fits the capsule collider to the label. Press and drag go to the
 * dragButton so the list still scrolls; release opens the link only within timeLinkAccept seconds
 * of the press.
 */
using UnityEngine;

public class linkButton : MonoBehaviour 
{
	private string link;
	private GameObject parentMenuGob;
	private dragButton dragBtn;
	private float timeLinkDown;

	public float timeLinkAccept = 0.5f;
	public string parentMenu = "gob_informationMenu";

	public void setLink(string _label, string _link)
	{
		if (parentMenuGob == null)
		{
			parentMenuGob = GameObject.Find(parentMenu);
			dragBtn = parentMenuGob.GetComponent("dragButton") as dragButton;
		}

		link = _link;

		if (_label != null)
		{
			textLineBreaker tlb = (this.transform.GetComponent("textLineBreaker") as textLineBreaker);
			tlb.setText(_label);

			CapsuleCollider col = (this.transform.GetComponent("CapsuleCollider") as CapsuleCollider);
			Vector3 bounds = tlb.getBounds();
			float prevHeight = col.height;
			// A label width of 300 and previous height of 40 give height 100 and move the centre x
			// by 100/3 - 20, about 13.3.
			col.height = bounds.x / 3;
			Vector3 cent = col.center;
			cent.x += col.height/3 - prevHeight/2;
			col.center = cent;
		}
	}
	
	void OnMouseDown() 
	{
		dragBtn.SendMessage ("OnMouseDown");
		timeLinkDown = Time.time;
	}

	void OnMouseUp() 
	{
		if (Time.time - timeLinkDown < timeLinkAccept)
		{
			if (link != null && link != string.Empty)
			{
				print ("Link press accepted!: " + link);
				this.gameObject.SendMessageUpwards("onPlaySoundBtn1");
				Application.OpenURL(link);
			}
		}
	}
	void OnMouseDrag() 
	{
		dragBtn.SendMessage ("OnMouseDrag");
	}
}
