/*
 * Wraps text on a TextMesh so that no line grows wider than the width captured at Start. setText
 * adds characters one at a time and every 10 characters measures the current line by rendering it.
 * When the line is too wide it inserts a newline, backing up to the last space if that space is
 * within the last 9 characters.
 */
using UnityEngine;

public class textLineBreaker : MonoBehaviour {
	
	string resultingText;
	
	Vector3 maxBounds;
	
	// Use this for initialization
	void Start () {
		TextMesh txtMesh = GetComponent("TextMesh") as TextMesh;
		maxBounds = txtMesh.renderer.bounds.size;
	}
	
	public void setText(string _text){
		string newText = string.Empty;
		
		TextMesh txtMesh = GetComponent("TextMesh") as TextMesh;
		
		int wordLength = 0;
		
		int i = 0;
		
		// Falls back to the current rendered width when setText runs before Start has captured it.
		if(maxBounds.x == 0) maxBounds.x = txtMesh.renderer.bounds.size.x;
		
		txtMesh.text = string.Empty;
		while(i < _text.Length){
		
			if(wordLength == 10){
				wordLength = 0;
				
				txtMesh.text += _text.Substring(i-10, 10);
				if(txtMesh.renderer.bounds.size.x >= maxBounds.x){
					txtMesh.text = string.Empty;
					
					int space = newText.LastIndexOf(" ");
					// Example: newText is "hello worl" with i at 10. The space is at index 5, so "
					// worl" (5 characters) is removed and i drops by 4 to 6. That drops the space
					// and re-reads "worl" on the new line. A missing space gives Length + 1, which
					// fails the check.
					if(newText.Length  - space < 10 && newText.Length  - space > 0){
						int lengthToRemove = newText.Length - space;
						int startOfRemove = newText.Length - lengthToRemove;
						if(startOfRemove >= 0){
							newText = newText.Remove(startOfRemove, lengthToRemove);
							i -= (lengthToRemove-1);
						}
					}
					
					newText += "\n";
				}
			}
		
			newText += _text.Substring(i,1);
			i++;
			wordLength++;
		}
		txtMesh.text = newText;
	}
	
	public Vector3 getBounds(){
		return renderer.bounds.size;
	}
	
	public void setBoundsX(float _x){
		maxBounds.x = _x;
	}
}
