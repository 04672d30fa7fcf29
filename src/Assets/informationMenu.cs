/*
 * Builds a scrolling information page from an XML string: parseXml reads every item element in
 * order, clones template children (body, h1, h2, link, picture) and stacks the clones downward
 * from the h1 template's position by lowering nextPos.y. Images load in loadIconImage coroutines
 * that count numLoadingResources down; checkLoadDone waits for zero, then hands the final bottom
 * to the dragButton on this object and sets the controller's informationReady. Up to three
 * custom-link slots each have a button and an optional text panel; their handlers either open a
 * URL or swap the regular content in hideList for the panel and change the drag bottom.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class informationMenu : MonoBehaviour 
{
	private GameObject textBody;
	private GameObject textH1;
	private GameObject textH2;
	private GameObject textLink;
	private GameObject texturePicture;
	
	/// <summary>
	/// For each custom slot, Orig is the template, the unnumbered field is its clone holding the
	/// item's text, Btn is the slot button, show records whether the panel is open, and ScrollMax
	/// is the drag bottom used while it is open.
	/// </summary>
	private GameObject textCustomLinkOrig1;
	private GameObject textCustomLink1;
	private GameObject textCustomLinkBtn1;
	private bool showCustomLink1 = false;
	private Vector3 customLinkScrollMax1;

	private GameObject textCustomLinkOrig2;
	private GameObject textCustomLink2;
	private GameObject textCustomLinkBtn2;
	private bool showCustomLink2 = false;
	private Vector3 customLinkScrollMax2;

	private GameObject textCustomLinkOrig3;
	private GameObject textCustomLink3;
	private GameObject textCustomLinkBtn3;
	private bool showCustomLink3 = false;
	private Vector3 customLinkScrollMax3;

	private float totalHeight = 0;
	/// <summary>
	/// Layout cursor: starts at the h1 template's position and moves down past each placed element;
	/// after loading it becomes the drag bottom. initY is its starting y.
	/// </summary>
	private Vector3 nextPos;
	private float initY;
	
	/// <summary>
	/// Set only in checkLoadDone, so the custom-link handlers need loading to have finished before
	/// they run.
	/// </summary>
	private dragButton dragBtn;
	private bool parsed = false;
	/// <summary>
	/// Raised once per image started in parseXml and lowered when its loadIconImage coroutine ends,
	/// including after a download error.
	/// </summary>
	private int numLoadingResources;

	/// <summary>
	/// parseMenu rejects only an empty string; any other text, this default included, goes to
	/// XDocument.Parse, which throws on text that is not well-formed XML.
	/// </summary>
	private string xmlUnparsedText = "unparsed";
	/// <summary>
	/// Non-empty means the slot button opens this URL instead of toggling its text panel.
	/// </summary>
	private string customLink1ExternalLink = string.Empty;
	private string customLink2ExternalLink = string.Empty;
	private string customLink3ExternalLink = string.Empty;
	/// <summary>
	/// Regular page content, hidden while any custom-link panel is shown.
	/// </summary>
	private List<GameObject> hideList = new List<GameObject>();
	
	/// <summary>
	/// Vertical gap added after text, after images and for each spacer item.
	/// </summary>
	private float spacer = 40.0f;
	
	void Start() 
	{
	
	}
	
	void Update() 
	{
	
	}
	
	void parseXml()
	{

		// StartCoroutine runs checkLoadDone only up to its first wait, so numLoadingResources is
		// read after this method has counted every image.
		StartCoroutine("checkLoadDone");
		XDocument xmlMenu = XDocument.Parse(xmlUnparsedText);

		textBody = this.transform.Find("textBody").gameObject;
		textH1 = this.transform.Find("textH1").gameObject;
		textH2 = this.transform.Find("textH2").gameObject;
		textLink = this.transform.Find("textLink").gameObject;
		texturePicture = this.transform.Find("texturePicture").gameObject;
		
		bool foundText = false;
		int foundPictureCount = 0;
		GameObject objOri = textBody;
		GameObject obj = textBody;
		
		nextPos = textH1.transform.position;
		customLinkScrollMax1 = nextPos;
		customLinkScrollMax2 = nextPos;
		customLinkScrollMax3 = nextPos;
		initY = nextPos.y;
		hideList.Clear();

		textCustomLinkBtn1 = this.transform.Find("textCustomLinkBtn1").gameObject;
		textCustomLinkBtn2 = this.transform.Find("textCustomLinkBtn2").gameObject;
		textCustomLinkBtn3 = this.transform.Find("textCustomLinkBtn3").gameObject;
		textCustomLinkOrig1 = this.transform.Find("textCustomLink1").gameObject;
		textCustomLinkOrig2 = this.transform.Find("textCustomLink2").gameObject;
		textCustomLinkOrig3 = this.transform.Find("textCustomLink3").gameObject;

		// Buttons stay hidden unless a slot item supplies a linkUrl or text; a label alone leaves
		// its button hidden.
		textCustomLinkBtn1.SetActive(false);
		textCustomLinkBtn2.SetActive(false);
		textCustomLinkBtn3.SetActive(false);
		
		// Elements are placed in document order. A missing type attribute makes .Value throw.
		foreach(XElement item in xmlMenu.Root.Descendants("item"))
		{
			// Cleared per item so an element from an earlier item is not added to hideList again.
			obj = null;
			foundText = false;
			
			string type = item.Attribute("type").Value;

			switch (type)
			{

			// The text panel is placed at the top and kept out of the main flow, so nextPos does
			// not move. Its scroll limit drops by panel height plus spacer plus initY: with initY
			// 100, height 500 and spacer 40 the limit goes from 100 to -540, the same offset
			// checkLoadDone applies to nextPos. If both linkUrl and text are given, the handler
			// opens the URL and never shows the panel.
			case "customLink1":
				if (item.Element("label")!=null)
				{
					textLineBreaker tlb = textCustomLinkBtn1.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("label").Value);
				}   
				if (item.Element("linkUrl")!=null)
				{
					customLink1ExternalLink = item.Element("linkUrl").Value;
					closeButton cb = textCustomLinkBtn1.GetComponent("closeButton") as closeButton;
					cb.toggleButton = false;
					cb.toggleOnOnly = false;

					textCustomLinkBtn1.SetActive(true);
				}     
				if (item.Element("text")!=null)
				{
					textCustomLink1 = Instantiate(textCustomLinkOrig1) as GameObject;
					textCustomLink1.transform.parent = this.transform;
					textLineBreaker tlb = textCustomLink1.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("text").Value);
					tlb.transform.position = textH1.transform.position;
					customLinkScrollMax1.y -= textCustomLink1.renderer.bounds.size.y+spacer+initY;

					textCustomLinkBtn1.SetActive(true);
				}

				break;                
			// Same steps as customLink1, for the second slot.
			case "customLink2":
				if (item.Element("label")!=null)
				{
					textLineBreaker tlb = textCustomLinkBtn2.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("label").Value);
				}   
				if (item.Element("linkUrl")!=null)
				{
					customLink2ExternalLink = item.Element("linkUrl").Value;
					closeButton cb = textCustomLinkBtn2.GetComponent("closeButton") as closeButton;
					cb.toggleButton = false;
					cb.toggleOnOnly = false;

					textCustomLinkBtn2.SetActive(true);
				}     
				if (item.Element("text")!=null)
				{
					textCustomLink2 = Instantiate(textCustomLinkOrig2) as GameObject;
					textCustomLink2.transform.parent = this.transform;
					textLineBreaker tlb = textCustomLink2.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("text").Value);
					tlb.transform.position = textH1.transform.position;
					customLinkScrollMax2.y -= textCustomLink2.renderer.bounds.size.y+spacer+initY;

					textCustomLinkBtn2.SetActive(true);
				}

				break;                                
			// Same steps as customLink1, for the third slot.
			case "customLink3":
				if (item.Element("label")!=null)
				{
					textLineBreaker tlb = textCustomLinkBtn3.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("label").Value);
				}   
				if (item.Element("linkUrl")!=null)
				{
					customLink3ExternalLink = item.Element("linkUrl").Value;
					closeButton cb = textCustomLinkBtn3.GetComponent("closeButton") as closeButton;
					cb.toggleButton = false;
					cb.toggleOnOnly = false;

					textCustomLinkBtn3.SetActive(true);
				}     
				if (item.Element("text")!=null)
				{
					textCustomLink3 = Instantiate(textCustomLinkOrig3) as GameObject;
					textCustomLink3.transform.parent = this.transform;
					textLineBreaker tlb = textCustomLink3.GetComponent("textLineBreaker") as textLineBreaker;
					tlb.setText(item.Element("text").Value);
					tlb.transform.position = textH1.transform.position;
					customLinkScrollMax3.y -= textCustomLink3.renderer.bounds.size.y+spacer+initY;

					textCustomLinkBtn3.SetActive(true);
				}

				break;                                				
			// Text types only pick a template here; the clone is built after the switch.
			case "body":
				objOri = textBody;
				foundText = true;	
				break;
			case "h1":
				objOri = textH1;
				foundText = true;		
				break;
			case "h2":
				objOri = textH2;
				foundText = true;	
				break;
			case "image":
				// Images past the eighth are skipped. A missing imageUrl element throws.
				if (foundPictureCount < 8)
				{
					GameObject gobIm = Instantiate (texturePicture) as GameObject;
					gobIm.transform.parent = this.transform;
					
					numLoadingResources ++;
					foundPictureCount ++;
					StartCoroutine(loadIconImage(item.Element("imageUrl").Value, gobIm));
					
					// scale image
					float porc_width = 100;
					float porc_height = 100;
					if (item.Element("imageWidthScale")!=null)
					{
						porc_width = float.Parse(item.Element("imageWidthScale").Value, System.Globalization.CultureInfo.InvariantCulture);
					}
					
					if (item.Element("imageHeightScale")!=null)
					{
						porc_height = float.Parse(item.Element("imageHeightScale").Value, System.Globalization.CultureInfo.InvariantCulture);
					}
					
					Vector3 sca = gobIm.transform.localScale;
					Vector3 scaNew = new Vector3();
					scaNew.Set(sca.x * (porc_width/100), 1, sca.z * (porc_height/100));
					gobIm.transform.localScale = scaNew;
					
					// put it in place and adjust next position
					Vector3 gobSize = new Vector3();
					// Bounds are read after scaling and before the texture arrives, so layout does
					// not wait for the download. A 200 by 100 image at cursor (0, 300) gets centre
					// (100, 250), with left and top edges on the cursor, and the cursor drops to
					// 200.
					gobSize.Set(gobIm.renderer.bounds.size.x, gobIm.renderer.bounds.size.y, 1);
					scaNew.Set(nextPos.x+(gobSize.x/2), nextPos.y - gobSize.y/2, nextPos.z);
					
					gobIm.transform.position = scaNew;
					
					nextPos.y -= gobSize.y;
					
					if (gobIm != null)
					{
						hideList.Add(gobIm);
					}
					
					if (item.Element("label")!=null)
					{
						// image label
						obj = Instantiate (textH2) as GameObject;
						obj.transform.parent = this.transform;
						
						textLineBreaker tlb = obj.GetComponent("textLineBreaker") as textLineBreaker;
						tlb.setText(item.Element("label").Value);
						tlb.transform.position = nextPos;
						nextPos.y -= obj.renderer.bounds.size.y+spacer;
					}
					else
					{
						nextPos.y -= spacer;
					}
					
					if (obj != null)
					{
						hideList.Add(obj);
					}
				}
				break;
				
			// label and linkUrl are both required; unlike text items, no spacer follows the link,
			// only its own height.
			case "linkButton":
				obj = Instantiate (textLink) as GameObject;
				obj.transform.parent = this.transform;
				linkButton lkb = obj.GetComponent("linkButton") as linkButton;
				
				lkb.setLink(item.Element("label").Value, item.Element("linkUrl").Value);
				
				lkb.transform.position = nextPos;
				nextPos.y -= obj.renderer.bounds.size.y;

				if (obj != null)
				{
					hideList.Add(obj);
				}
				
				break;
			case "spacer":
				nextPos.y -= spacer;
				break;
			// Unknown types are ignored and take no space.
			default:
				break;
			}
			
			// if there is text
			if (foundText)
			{
				// The text is set before bounds are read, so the step below uses the height of the
				// filled text.
				obj = Instantiate (objOri) as GameObject;
				obj.transform.parent = this.transform;
				
				textLineBreaker tlb = obj.GetComponent("textLineBreaker") as textLineBreaker;
				// item.Value joins all text inside the element, including nested elements.
				tlb.setText(item.Value);
				tlb.transform.position = nextPos;
				nextPos.y -= obj.renderer.bounds.size.y+spacer;

				if (obj != null)
				{
					hideList.Add(obj);
				}
			}
		}

		// Panels start hidden; only a slot button shows them.
		if (textCustomLink1)
		{
			textCustomLink1.SetActive(false);
		}
		if (textCustomLink2)
		{
			textCustomLink2.SetActive(false);
		}
		if (textCustomLink3)
		{
			textCustomLink3.SetActive(false);
		}

		// The clones are separate objects, so removing the templates leaves the laid-out page in
		// place.
		DestroyImmediate(textBody);
		DestroyImmediate(textH1);
		DestroyImmediate(textH2);
		DestroyImmediate(textLink);				
		DestroyImmediate(texturePicture);
		DestroyImmediate(textCustomLinkOrig1);
		DestroyImmediate(textCustomLinkOrig2);
		DestroyImmediate(textCustomLinkOrig3);
	}
 
	/// <summary>
	/// Online, downloads the image and, while content is being updated, saves it as PNG under
	/// persistentDataPath with the name from convertUrlToLocal, where offline runs look for it.
	/// Offline, it tries that saved PNG, then a Resources asset whose path is the URL string, then
	/// a fixed fallback asset; DEBUG_FORCE_LOCALRESOURCES goes straight to the Resources lookup.
	/// Each branch falls through to the counter decrement that checkLoadDone waits on.
	/// </summary>
	private IEnumerator loadIconImage(string _iconUrl, GameObject _textureIcon)
	{
		if (CrossPromotionSettings.isOnline)
		{
			// load texures from URL 
			WWW _www = new WWW(_iconUrl);
			yield return _www;
			if(_www.error == null)
			{
				// The 4 by 4 size is a placeholder; LoadImageIntoTexture replaces size and
				// contents with the downloaded image.
				_textureIcon.renderer.material.mainTexture = new Texture2D(4, 4, TextureFormat.PVRTC_RGBA4, false);
				_www.LoadImageIntoTexture(_textureIcon.renderer.material.mainTexture as Texture2D);

				if (CrossPromotionSettings.isUpdatingContent)
				{
					Texture2D tex = (Texture2D)_textureIcon.renderer.material.mainTexture;
					byte[] bytes = tex.EncodeToPNG();
					
					string localUrl = convertUrlToLocal(_iconUrl);									
					File.WriteAllBytes(Application.persistentDataPath + "/" + localUrl, bytes);
					print (" Writing texture: " + Application.persistentDataPath + "/" + localUrl);
				}
			}
			else
			{
				print ("InformationMenu - LoadError");
			}
		}
		else
		{
			// load image from local content
			if (!CrossPromotionSettings.DEBUG_FORCE_LOCALRESOURCES)
			{
				// try to get a local copy
				string localUrl = convertUrlToLocal(_iconUrl);
				string filepath = Application.persistentDataPath + "/"+localUrl;

				if (File.Exists(filepath))
				{
					byte[] bytes = File.ReadAllBytes(filepath);
					Texture2D tex = new Texture2D(4, 4, TextureFormat.PVRTC_RGBA4, false);
					tex.LoadImage(bytes);
					_textureIcon.renderer.material.mainTexture = tex;

					print (" Loading, local, texture: " + Application.persistentDataPath + "/" + localUrl);
				}
				else
				{
					// read from 'packed' project contents
					Texture2D tex = Resources.Load(_iconUrl) as Texture2D;
					if (tex != null)
					{
						_textureIcon.renderer.material.mainTexture = Resources.Load(_iconUrl) as Texture2D;
					}
					else
					{
						// fall back on generic
						_textureIcon.renderer.material.mainTexture = Resources.Load("info/legoFenlatia") as Texture2D;
					}
				}
			}
			else
			{
				_textureIcon.renderer.material.mainTexture = Resources.Load(_iconUrl) as Texture2D;
				print (_textureIcon.name + " Loading " + _iconUrl);
			}
		}

		numLoadingResources --;
	}
	
	/// <summary>
	/// Keeps the last '/'-separated segment, drops the text after its last dot and adds ".png":
	/// "a/b/icon.v2.jpg" gives "icon.v2.png", "a/b/icon" gives "icon.png", and a trailing '/' gives
	/// ".png".
	/// </summary>
	private string convertUrlToLocal(string _url)
	{
		string[] strHolderArray = _url.Split('/');
		string _localUrl = string.Empty;
		
		// get last part of url
		_localUrl = strHolderArray[strHolderArray.Length-1];
		if (_localUrl.Contains("."))
		{
			// split on '.' and take sub part
			strHolderArray = _localUrl.Split('.');
			_localUrl = string.Join(".", strHolderArray, 0, strHolderArray.Length-1);
		}
		_localUrl = _localUrl + ".png";
		
		return _localUrl;
	}
	
	private IEnumerator checkLoadDone()
	{
		// make sure time passes
		yield return new WaitForSeconds(0.5f);
		// Polls once per frame until every started image has finished.
		while (numLoadingResources > 0)
		{
			yield return null;
		}
		
		// set proper bounds on dragger
		dragBtn = this.gameObject.GetComponent("dragButton") as dragButton;
		if (dragBtn)
		{
			// Lowers the bottom by the starting y, matching the custom panel limits: initY 100 and
			// a final cursor of -900 give a bottom of -1000.
			nextPos.y -= initY;
			dragBtn.setBottomPos(nextPos);
		}
		
		// Set even when no dragButton is attached.
		crossPromotionController.Instance.informationReady = true;
	}
	
	public void parseMenu()
	{
		if (parsed) return;
		
		// Returns without setting parsed, so a later call can still parse.
		if (xmlUnparsedText.Length == 0)
		{
			print ("parsemenu: - XmlUnparsedText is empty! Not good!");
			return;
		}
		
		parseXml();
		parsed = true;
	}
	
	public void setXmlUnparsed(string str)
	{
		xmlUnparsedText = str;
		// Parses at once, without checking or setting parsed.
		parseXml();
	}

	/// <summary>
	/// With a URL set, only opens it. Otherwise toggles panel 1, shows the regular content only
	/// while it is closed, closes the other two panels, and points the dragger at the panel's limit
	/// when opening or back at the page bottom when closing. This path uses textCustomLink1 and
	/// dragBtn, so it needs a text item for slot 1 and a finished checkLoadDone.
	/// </summary>
	public void onShowCustomLink1()
	{
		if (customLink1ExternalLink != string.Empty)
		{
			Application.OpenURL(customLink1ExternalLink);
			return;
		}

		showCustomLink1 = !showCustomLink1;

		foreach(GameObject o in hideList)
		{
			o.SetActive(!showCustomLink1);
		}
		
		textCustomLink1.SetActive(showCustomLink1);

		if (textCustomLink2)
		{
			textCustomLink2.SetActive(false);
		}
		showCustomLink2 = false;
		if (textCustomLink3)
		{
			textCustomLink3.SetActive(false);
		}
		showCustomLink3 = false;

		if (showCustomLink1)
		{
			dragBtn.setBottomPos(customLinkScrollMax1);
		}
		else
		{
			dragBtn.setBottomPos(nextPos);
			dragBtn.reset();

			closeButton cb = textCustomLinkBtn1.GetComponent("closeButton") as closeButton;
			cb.force(false);
		}
	}

	/// <summary>
	/// Same as onShowCustomLink1, for slot 2.
	/// </summary>
	public void onShowCustomLink2()
	{
		if (customLink2ExternalLink != string.Empty)
		{
			Application.OpenURL(customLink2ExternalLink);
			return;
		}

		showCustomLink2 = !showCustomLink2;
		
		foreach(GameObject o in hideList)
		{
			o.SetActive(!showCustomLink2);
		}
		
		textCustomLink2.SetActive(showCustomLink2);
		
		if (textCustomLink1)
		{
			textCustomLink1.SetActive(false);
		}
		showCustomLink1 = false;
		if (textCustomLink3)
		{
			textCustomLink3.SetActive(false);
		}
		showCustomLink3 = false;
		
		if (showCustomLink2)
		{
			dragBtn.setBottomPos(customLinkScrollMax2);
		}
		else
		{
			dragBtn.setBottomPos(nextPos);
			dragBtn.reset();

			closeButton cb = textCustomLinkBtn2.GetComponent("closeButton") as closeButton;
			cb.force(false);
		}
	}

	/// <summary>
	/// Same as onShowCustomLink1, for slot 3.
	/// </summary>
	public void onShowCustomLink3()
	{
		if (customLink3ExternalLink != string.Empty)
		{
			Application.OpenURL(customLink3ExternalLink);
			return;
		}

		showCustomLink3 = !showCustomLink3;
		
		foreach(GameObject o in hideList)
		{
			o.SetActive(!showCustomLink3);
		}

		textCustomLink3.SetActive(showCustomLink3);
		
		if (textCustomLink1)
		{
			textCustomLink1.SetActive(false);
		}
		showCustomLink1 = false;
		if (textCustomLink2)
		{
			textCustomLink2.SetActive(false);
		}
		showCustomLink2 = false;
		
		if (showCustomLink3)
		{
			dragBtn.setBottomPos(customLinkScrollMax3);
		}
		else
		{
			dragBtn.setBottomPos(nextPos);
			dragBtn.reset();

			closeButton cb = textCustomLinkBtn3.GetComponent("closeButton") as closeButton;
			cb.force(false);
		}
	}

	/// <summary>
	/// On the information page a close first shuts whichever panel is open and passes the close
	/// upward only when none is; on other pages it shuts any open panel and then passes it upward.
	/// Each handler clears the other two flags, so at most one panel is open and at most one
	/// handler runs here.
	/// </summary>
	public void onMoreGamesClose(GameObject sender)
	{
		if (crossPromotionController.Instance.currentPage == crossPromotionController.eCurrentPage.information)
		{
			if (showCustomLink1 || showCustomLink2 || showCustomLink3)
			{
				if (showCustomLink1)
				{
					onShowCustomLink1();
				}		
				if (showCustomLink2)
				{
					onShowCustomLink2();
				}		
				if (showCustomLink3)
				{
					onShowCustomLink3();
				}
			}
			else
			{
				sender.SendMessageUpwards("onMoreGamesClose");
			}
		}
		else
		{
			if (showCustomLink1)
			{
				onShowCustomLink1();
			}		
			if (showCustomLink2)
			{
				onShowCustomLink2();
			}		
			if (showCustomLink3)
			{
				onShowCustomLink3();
			}
			sender.SendMessageUpwards("onMoreGamesClose");
		}
	}
}
