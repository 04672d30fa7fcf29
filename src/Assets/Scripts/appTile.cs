/*
 * Acts as one tile in the more-apps grid. setAppLink stores its link and places it at a numbered
 * sprite, shifted from the menu's position to the off-screen position. Presses and drags are
 * forwarded to the owner's drag button, and the link opens only on a quick tap.
 */
using UnityEngine;

public class appTile : MonoBehaviour
{
    public GameObject dragOwner;
	public GameObject mcMoreGames;
    public float timeLinkAccept = 0.5f;
    float timeLinkDown;
    string appLink;
    public string sprPosName = "spr_appTile";
    int id;
	GameObject appsMenu;
    dragButton dragBtn;

    void Start()
    {
		
    }


    // Update is called once per frame
    void Update()
    {
	

    }
    /// <summary>
    /// The sprite name is the prefix plus the id, so id 3 gives "spr_appTile3". If no such child
    /// exists, the tile keeps its current position.
    /// </summary>
    public void setAppLink(string link, int _id)
    {
        appLink = link;
        id = _id;
        if (dragOwner != null && dragBtn == null)
        {
            dragBtn = dragOwner.GetComponent("dragButton") as dragButton;
        }
		
		string spriteName = sprPosName +  _id;

		Transform child1 = mcMoreGames.transform.Find(spriteName);
		if(child1 == null) return;
		
		GameObject sprMore = child1.gameObject;
		if(sprMore == null) return;
		
		transform.position = (sprMore.transform.position - crossPromotionController.Instance.moreAppsPos) + crossPromotionController.Instance.offScreenPos;
		
    }
    public void setAbsPosition(Vector3 _pos)
    {
        transform.position = (_pos - crossPromotionController.Instance.moreAppsPos) + crossPromotionController.Instance.offScreenPos;
    }

    void OnMouseDown()
    {

        dragBtn.SendMessage("OnMouseDown");
        timeLinkDown = Time.time;

    }

    void OnMouseUp()
    {
        // A release within timeLinkAccept seconds of the press (0.5 by default) counts as a tap.
        // Anything slower is treated as a drag and opens nothing.
        if (Time.time - timeLinkDown < timeLinkAccept)
        {
            if (appLink != null && appLink != string.Empty)
            {
                print("Link press accepted!: " + appLink);

				gameObject.SendMessageUpwards("onPlaySoundBtn1");
			
                Application.OpenURL(appLink);
            }
        }

    }

    void OnMouseDrag()
    {

        dragBtn.SendMessage("OnMouseDrag");

    }

}
