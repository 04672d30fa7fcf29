/*
 * Builds the more-apps menu from an XML string. parseXml hands each featured and regular entry to
 * addLink, which fills the featured panel or clones the tile template into a grid. loadIconImage
 * then loads each icon from the web, a local PNG cache or bundled resources. numLoadingResources
 * counts the icon loads still running. When it reaches zero, checkLoadDone sets the drag limit and
 * marks the menu ready on the cross-promotion controller.
 */
using System.Collections;
using System.IO;
using System;

using UnityEngine;
using System.Xml.XPath;
using System.Xml.Linq;

public class appLinksMenu : MonoBehaviour
{
    public GameObject appTileOrig;
	
	string featuredAppUrl = string.Empty;
	string featuredAppLink;
	string xmlUnparsedText = "KaiLeon";
	string linkTagName;
	TextMesh textHeading;
	TextMesh textBody;
	GameObject textureIcon;
    Texture2D featuredAppIcon;
	bool parsed = false;
	int numAppTiles = 0;
    int numLoadingResources;
	
	Vector3 nextPos;
	float tileDeltaX;
	float tileDeltaY = -100;
    float initY;
	
	bool hasBeenActivated = false;
	
	void Awake(){
		// The link tag chooses which link element is read from each XML entry.
		linkTagName = "linkUrlAndroid";
		textHeading = GameObject.Find("featuredHeadlineText").GetComponent("TextMesh") as TextMesh;
		textBody = GameObject.Find("featuredText").GetComponent("TextMesh") as TextMesh;
		textureIcon = GameObject.Find("textureIcon");
	}
	
	void Start () {
		// parseMenu ignores calls until this flag is set, so parsing cannot happen before Start.
		hasBeenActivated = true;
		
	}
	
	void Update () {
	
	}
	
	void initLinks(){
	}
	
	
	void parseXml(){
		
		// The coroutine starts before any link is added. Without the half-second wait, its counter
		// check would run at once, see zero and finish before any icon was counted.
		StartCoroutine("checkLoadDone");
		
		nextPos = textHeading.transform.position;
        // initY keeps the featured heading's height for the drag limit set in checkLoadDone.
        initY = nextPos.y;
		XDocument xdoc = XDocument.Parse(xmlUnparsedText);
		
		// Each featured entry overwrites the same panel, so the last one wins. A missing headline,
		// body or iconUrl element throws, while the link element is optional.
		foreach ( XElement elem in xdoc.Root.Descendants("appLinkFeatured") ){
			string _headline = elem.Element("headline").Value;
			string _body = elem.Element("body").Value;
			string _iconUrl = elem.Element("iconUrl").Value;
			string _linkUrl = string.Empty;
			if(elem.Element(linkTagName) != null){ _linkUrl = elem.Element(linkTagName).Value; }
			featuredAppUrl = _iconUrl;
			addLink(_headline, _body, _iconUrl, _linkUrl, true);
		}
		foreach ( XElement elem in xdoc.Root.Descendants("appLink") ){
			// At most 16 regular tiles are added (indexes 0 to 15), and further entries are
			// skipped.
			if(numAppTiles < 16){
                string _headline = elem.Element("headline").Value;
                string _body = string.Empty;
                string _iconUrl = elem.Element("iconUrl").Value;
                string _linkUrl = string.Empty;
                if (elem.Element(linkTagName) != null) { _linkUrl = elem.Element(linkTagName).Value; }
                addLink(_headline, _body, _iconUrl, _linkUrl);
			}
		}
		DestroyImmediate(appTileOrig);

	}
	
	
	void addLink(string _headline, string _body, string _iconUrl, string _linkUrl)
	{
		addLink( _headline,  _body,  _iconUrl,  _linkUrl, false);
	}
	
	/// <summary>
	/// Regular tiles clone appTileOrig, and setAppLink first places each clone at its numbered
	/// sprite. Tiles 0 to 4 keep that spot; tile 1 supplies the column step and tile 4 the row
	/// step. From tile 5 on, each tile goes to nextPos, which moves one column right. After indexes
	/// 7, 11 and 15 it moves three columns back and one row down. With columns at x 0, 100, 200,
	/// 300, tiles 5 to 7 land at 100, 200 and 300, and tile 8 returns to 0.
	/// </summary>
	void addLink(string _headline, string _body, string _iconUrl, string _linkUrl, bool _isFeatured)
	{	
		if(_isFeatured){
			textHeading = GameObject.Find("featuredHeadlineText").GetComponent("TextMesh") as TextMesh;
			textHeading.text = _headline;
			textLineBreaker tlb = GameObject.Find("featuredText").GetComponent("textLineBreaker") as textLineBreaker;
			tlb.setText(_body);
			featuredAppLink = _linkUrl;
			linkButton lb = GameObject.Find("gob_moreAppsMenuFeatured").GetComponent("linkButton") as linkButton;
			lb.setLink(null, _linkUrl);
			// Counted here and uncounted when loadIconImage ends, so checkLoadDone waits for this
			// load.
			numLoadingResources++;
			StartCoroutine(loadIconImage(_iconUrl, textureIcon, _isFeatured));	
		}else{
		
			GameObject go = Instantiate(appTileOrig) as GameObject;
			go.transform.parent = this.transform;
			
		
			textLineBreaker breaker = (go.transform.Find("text").GetComponent("textLineBreaker") as textLineBreaker);
			breaker.setText(_headline);
			
			
			GameObject _textureIcon = go.transform.Find("textureIconAppTile").gameObject;
			
			appTile appScript = go.GetComponent("appTile") as appTile;
			appScript.setAppLink(_linkUrl, numAppTiles);
            numLoadingResources++;
            StartCoroutine(loadIconImage(_iconUrl, _textureIcon, false));
			
		
			switch (numAppTiles){
				case 0:
					nextPos = appScript.transform.position;
					break;
					
				case 1:
					tileDeltaX = appScript.transform.position.x - nextPos.x;
					nextPos.x = appScript.transform.position.x;
					break;
					
				case 2:
					break;
				
				case 3:
					break;
					
				case 4:
					// Measured against tile 0's y, which nextPos still holds.
					tileDeltaY = appScript.transform.position.y - nextPos.y;
					nextPos.y = appScript.transform.position.y;
					
					break;
					
				default:
					appScript.transform.position = nextPos;
					
					if( (numAppTiles+1)%4 == 0 ){
						nextPos.x -= 3* tileDeltaX;
						nextPos.y += tileDeltaY;
						
					}else{
						nextPos.x += tileDeltaX;
					}
					break;
					
			}
			
			numAppTiles++;
		}
	}
	
	
	/// <summary>
	/// Parses only once, and only after Start. An empty string is logged and leaves parsed false,
	/// so a later call can retry.
	/// </summary>
	public void parseMenu(){
		
		if(!hasBeenActivated ) return;
		
		if(parsed) return;
	
		if(xmlUnparsedText.Length == 0) { 
			print ("parsemenu: - XmlUnparsedText is empty! Not good!");
			return;
		}
		
		parseXml();
		
		parsed = true;
	}
		
	/// <summary>
	/// Parses at once, skipping the activation and parsed checks that parseMenu applies.
	/// </summary>
	public void setXmlUnparsed(string str){
		
		xmlUnparsedText = str;
		parseXml();
		
	}
	
	/// <summary>
	/// Online, downloads the icon and, while content is updating, saves it as a PNG under
	/// convertUrlToLocal's name. A failed download leaves the old texture in place. Offline, it
	/// reads that cached PNG, or else loads the URL as a Resources path with a fixed fallback. The
	/// debug flag skips the cache.
	/// </summary>
	private IEnumerator loadIconImage(string _iconUrl, GameObject _textureIcon, bool _isFeatured=false){
		
		if(CrossPromotionSettings.isOnline){
            
			WWW www = new WWW(_iconUrl);
			yield return www;
			
			if(www.error == null){
				_textureIcon.renderer.material.mainTexture = www.texture;
				
				if(CrossPromotionSettings.isUpdatingContent){
					Texture2D tex = (Texture2D)_textureIcon.renderer.material.mainTexture;
					byte[] bytes = tex.EncodeToPNG();
					string localUrl = convertUrlToLocal(_iconUrl);
					
					File.WriteAllBytes(Application.persistentDataPath + "/" + localUrl, bytes);
					
					print(" Writing texture: " + Application.persistentDataPath+"/"+localUrl);
				}
			}
		}else{
			
			if(CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES == false){
				string localUrl = convertUrlToLocal(_iconUrl);
				
				string filepath = Application.persistentDataPath + "/" + localUrl;
				
				if(File.Exists(filepath)){
					byte[] bytes = File.ReadAllBytes(filepath);
					// LoadImage resizes this small placeholder to the decoded image.
					Texture2D tex = new Texture2D(4, 4, TextureFormat.PVRTC_RGBA4, false);
					
					tex.LoadImage(bytes);
					_textureIcon.renderer.material.mainTexture = tex;
					
					print (" Loading local, texture: " + Application.persistentDataPath+"/"+localUrl);
				}else{
					Texture2D tex = (Texture2D)Resources.Load(_iconUrl);
					if(tex != null){
						_textureIcon.renderer.material.mainTexture = (Texture2D)Resources.Load(_iconUrl);
					}else{
						_textureIcon.renderer.material.mainTexture = (Texture2D)Resources.Load("info/legoFenlatia");
					}
					
				}
				
				
			}else{
				_textureIcon.renderer.material.mainTexture = (Texture2D)Resources.Load(_iconUrl);
			}
			
		}
		
        if (_isFeatured)
        {
            featuredAppIcon = (Texture2D)_textureIcon.renderer.material.mainTexture;
        }
        
        numLoadingResources--;
	}
	
	/// <summary>
	/// Keeps the last path segment, drops its final extension and adds .png, so "a/b/game.icon.jpg"
	/// gives "game.icon.png" and "a/icon" gives "icon.png".
	/// </summary>
	string convertUrlToLocal(string _url){
	
		string[] parts = _url.Split('/');
		string url = string.Empty;
		url = parts[parts.Length-1];
		
		if(url.Contains(".")){
			parts = url.Split('.');
			url = string.Join(".", parts, 0, parts.Length-1);
		}
		
		url += ".png";
			
		return url;
		
	}
	
	
	IEnumerator checkLoadDone(){
		
		
		yield return new WaitForSeconds(0.5f);
		
		while(numLoadingResources > 0){
			yield return null;
		}
		
		
		dragButton dragBtn = gameObject.GetComponent("dragButton") as dragButton;
        if (dragBtn)
        {
            // Offsets the next free grid position by initY plus two row steps before passing it to
            // the drag button as its bottom limit.
            nextPos.y -= (initY + 2*tileDeltaY);
            dragBtn.setBottomPos(nextPos);
        }
		
		crossPromotionController.Instance.moreAppsReady = true;
	}
	
	void onFeaturedAppClicked(){
		print("Featured app clicked");
		
		// Does nothing when the featured entry had no link element.
		if(!string.IsNullOrEmpty(featuredAppLink)) Application.OpenURL(featuredAppLink);
	}
    
    public Texture2D getFeaturedAppIcon()
    {
        return featuredAppIcon;
    }
}
