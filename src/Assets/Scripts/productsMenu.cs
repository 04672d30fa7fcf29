/*
 * Builds a grid of product tiles from an XML product list, giving each tile a headline, a link and
 * an icon that loads in the background. parseMenu only parses after Start has set hasBeenActivated
 * and only once per flag; setXmlUnparsed swaps in new XML and parses straight away. addLink reuses
 * the template tile for the first product and clones it for the others. It learns the grid spacing
 * from where the first three tiles sit and places every later tile from that spacing. Each icon
 * load raises numLoadingResources and lowers it when done; checkLoadDone waits for zero, sets the
 * drag limit and flags products as ready.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Linq;

public class productsMenu : MonoBehaviour {

	public GameObject productTileOrig;
	
	string xmlUnparsedText = "LoremIpsum";
	
	/// <summary>
	/// Counts tiles created so far; it is also the index passed to setAppLink and selects the
	/// layout case in addLink.
	/// </summary>
	int numProductTiles = 0;
	GameObject startPosition;
	
	bool parsed = false;
	
	bool hasBeenActivated = false;

	Vector3 nextPos;
	float tileDeltaX;
	float tileDeltaY;
	float initY;
	/// <summary>
	/// Count of icon loads still running; checkLoadDone polls it until it reaches zero.
	/// </summary>
	int numLoadingResources = 0;
	
	void Awake(){
		
	}
	
	// Use this for initialization
	void Start () {
	
		hasBeenActivated = true;
	}

	void Update(){
	
	}


	void parseXml(){
		// Started before any tile exists; its half-second wait lets the counter go up before it is
		// polled.
		StartCoroutine("checkLoadDone");
		XDocument xdoc = XDocument.Parse(xmlUnparsedText);
		
		startPosition = transform.Find("startPosition").gameObject;
		nextPos = startPosition.transform.position;
		initY = nextPos.y;
		
		foreach (XElement element in xdoc.Root.Descendants("product")) {
			// Only the first 16 products get tiles; later elements are read but skipped. A missing
			// headline or iconUrl element throws here, while linkUrl is optional and defaults to
			// empty.
			if(numProductTiles < 16){
				string _headline = element.Element("headline").Value;
				string _iconUrl = element.Element("iconUrl").Value;
				string _linkUrl = string.Empty;
				if(element.Element("linkUrl") != null){
					_linkUrl = element.Element("linkUrl").Value;
				}
				addLink(_headline, _iconUrl, _linkUrl);
			}
		}				
	}
	
	void addLink(string _headline, string _iconUrl, string _linkUrl){
		GameObject newTile;
		
		// The first product fills the scene's own template tile, so the template is never left
		// empty beside the clones.
		if(numProductTiles > 0){
			newTile = Instantiate(productTileOrig) as GameObject;
			newTile.transform.parent = transform;
		}else{
			newTile = productTileOrig;
		}
		
		
		textLineBreaker txtLineBreaker = newTile.transform.Find("text").GetComponent("textLineBreaker") as textLineBreaker;
		txtLineBreaker.setText(_headline);
		
		
		GameObject textureIcon = newTile.transform.Find("textureIconProductTile").gameObject;
		
		appTile app = newTile.GetComponent("appTile") as appTile;
		app.setAppLink(_linkUrl, numProductTiles);
		
		
		
		// Tiles 0 to 2 keep their current positions and only set the spacing. The default case
		// then fills two columns. Example: tile 0 at (0,0), tile 1 at (3,0), tile 2 at (0,-2)
		// gives tileDeltaX 3, tileDeltaY -2 and nextPos (3,-2). Tile 3 goes to (3,-2), tile 4 to
		// (0,-4), tile 5 to (3,-4).
		switch(numProductTiles){
			case 0:
				nextPos = app.transform.position;
				break;
			case 1:
				tileDeltaX = app.transform.position.x - nextPos.x;
				nextPos.x = app.transform.position.x;
				break;
			case 2:
				tileDeltaY = app.transform.position.y - nextPos.y;
				nextPos.y = app.transform.position.y;
				
				break;
			default:
				
				app.transform.position = nextPos;
				// After an odd-numbered tile the cursor moves back to the left column and down one
				// row; after an even-numbered tile it moves right.
				if((numProductTiles + 1)%2 == 0){
					
					nextPos.x -= tileDeltaX;
					nextPos.y += tileDeltaY;
					
				}else{
					nextPos.x += tileDeltaX;
				}
				
				break;
			
		}
		numLoadingResources++;
		StartCoroutine(loadIconImage(_iconUrl, textureIcon));
		
		numProductTiles++;
	}
	
	public void parseMenu(){
		if(!hasBeenActivated) return;
		if(parsed) return;
		
		if(xmlUnparsedText.Length == 0){
			print("parsemenu: - XmlUnparsedText is empty! Not good!");
			return;
		}
	
		
		parseXml();
		parsed = true;
	}
	
	public void setXmlUnparsed(string str){
		xmlUnparsedText = str;
		parseXml();
	}
	
	/// <summary>
	/// Every branch falls through to the decrement at the end, whether it fails or not, so
	/// checkLoadDone always sees the counter go down. Online mode downloads the image and, while
	/// updating content, caches it as PNG. Offline mode tries the cached file first, then a
	/// Resources asset at the URL path, then a fallback asset. Forced-local mode uses Resources
	/// only.
	/// </summary>
	IEnumerator loadIconImage(string _iconUrl, GameObject _textureIcon){
		if(CrossPromotionSettings.isOnline){
			WWW www = new WWW (_iconUrl);
			yield return www;
			if(www.error == null){
				// The 4x4 size only serves to create the texture; LoadImageIntoTexture replaces
				// its size and contents.
				_textureIcon.renderer.material.mainTexture = new Texture2D(4, 4, TextureFormat.DXT1, false);
				www.LoadImageIntoTexture(_textureIcon.renderer.material.mainTexture as Texture2D);
				if(CrossPromotionSettings.isUpdatingContent){
					Texture2D tex = (Texture2D)_textureIcon.renderer.material.mainTexture;
					byte[] bytes = tex.EncodeToPNG();
					string localUrl = convertUrlToLocal(_iconUrl);
					System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + localUrl, bytes);
					print(" Writing texture: " + Application.persistentDataPath + "/" + localUrl);
				}
			}else{
				print ("Productsmenu - LoadError");
			}
		}else if(!CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES){
			
			string localUrl = convertUrlToLocal(_iconUrl);
			string filepath = Application.persistentDataPath + "/" + localUrl;
			
			if(System.IO.File.Exists(filepath)){
				byte[] bytes = System.IO.File.ReadAllBytes(filepath);
				Texture2D tex = new Texture2D(4, 4, TextureFormat.DXT1, false);
				tex.LoadImage(bytes);
				_textureIcon.renderer.material.mainTexture = tex;
				print(" Loading, local, texture: " + Application.persistentDataPath + "/" + localUrl);
			}else{
				Texture2D tex;
				tex = Resources.Load(_iconUrl) as Texture2D;
				if(tex != null){
					print(" Loading, local (included in build), texture: " + _iconUrl);
					_textureIcon.renderer.material.mainTexture = Resources.Load(_iconUrl) as Texture;
				}else{
					_textureIcon.renderer.material.mainTexture = Resources.Load("info/legoFenlatia") as Texture;
				}
			}
		}else{
			Texture2D tex;
			tex = Resources.Load(_iconUrl) as Texture2D;
			if(tex != null){
				_textureIcon.renderer.material.mainTexture = Resources.Load(_iconUrl) as Texture;
			}
		}
		
		numLoadingResources--;
		
	}
	
	/// <summary>
	/// Reduces a URL to its last path segment, drops the last extension and adds ".png". Example:
	/// "a/b/icon.jpg" becomes "icon.png", "x.y.jpg" becomes "x.y.png", and "icon" becomes
	/// "icon.png". Both the cache writer and the reader use this, so their file names match.
	/// </summary>
	string convertUrlToLocal(string _url){
		string[] parts = _url.Split('/');
		string urlEnd = string.Empty;
		urlEnd = parts[parts.Length - 1];
		
		//Strip file ending
		if(urlEnd.Contains(".")){
			parts = urlEnd.Split('.');
			urlEnd = string.Join(".", parts, 0, parts.Length-1);
		}
		
		urlEnd += ".png";
		return urlEnd;
	}
	
	IEnumerator checkLoadDone(){
		
		//Slight delay before checking if all actual resource data counter has been increased
		yield return new WaitForSeconds(0.5f);
		
		while(numLoadingResources > 0){
			yield return null;
		}
		
		
		dragButton dragBtn = gameObject.GetComponent("dragButton") as dragButton;
		if(dragBtn){
			// Derives the lowest drag position from the last layout cursor, the first tile's
			// height and two row steps.
			nextPos.y -=  initY + 2 * tileDeltaY;
			dragBtn.setBottomPos(nextPos);
		}
		
		
		
		// Runs only after every icon load has finished.
		crossPromotionController.Instance.productsReady = true;
	}

}
