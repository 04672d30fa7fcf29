/*
 * Shows a blocking dialog: openKillDialog activates the object and starts cOpenKillDialog, which
 * marks cross promotion active, plays the appear sequence and fills the text only after it
 * finishes. Without a store URL both buttons quit the application; with one, OK opens the URL and
 * Cancel closes the dialog.
 */
using UnityEngine;
using System.Collections;

public class killMenu : MonoBehaviour 
{
	public FlashMovieClip mcDialog;
	
	private string killText = string.Empty;
	private bool cancelAllowed = true;
	private string appStoreUrl = string.Empty;
	
	void Start() 
	{
		mcDialog.gotoAndStop(30);
	}
	
	private IEnumerator cOpenKillDialog()
	{
		CrossPromotionSettings.isActive = true;

		mcDialog.play("kill_appear", false, false);
		while (mcDialog.isPlaying)
		{
			yield return null;
		}
		
		GameObject gobText = this.transform.Find("text").gameObject;
		textLineBreaker text = (gobText.GetComponent("textLineBreaker") as textLineBreaker);
		text.setBoundsX(mcDialog.getBounds().size.x*0.4f);
		text.setText(killText);
	}
	
	public void openKillDialog(string _text, string _appStoreUrl = "")
	{
		this.gameObject.SetActive(true);
		killText = _text;
		// Nothing sets cancelAllowed back to true, so one call without a URL disables cancelling
		// for this component's lifetime.
		if (_appStoreUrl == string.Empty)
		{
			cancelAllowed = false;
		}

		appStoreUrl = _appStoreUrl;
		this.StartCoroutine("cOpenKillDialog");
	}
	
	private void closeKillDialog()
	{
		// Ignores repeat closes while the disappear sequence is current.
		if (mcDialog.curPlayingSequenceName == "kill_disapper")
		{
			return;
		}

		CrossPromotionSettings.isActive = false;
		this.gameObject.SendMessageUpwards("onKillDialogClose");
		mcDialog.play("kill_disapper", false, false);
	}

	private void onOk()
	{
		print ("Kill menu pressed");

		if (!cancelAllowed)
		{
			print ("Application \tQuit!!");
			Application.Quit();
		}
		else
		{
			Application.OpenURL(appStoreUrl);
		}
	}

	private void onCancel()
	{
		if (cancelAllowed)
		{
			closeKillDialog();
		}
		else
		{
			print ("Application \tQuit!!");
			Application.Quit();
		}
	}
}
