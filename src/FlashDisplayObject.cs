using UnityEngine;

public class FlashDisplayObject : MonoBehaviour 
{
	/// <summary>
	/// Public, so Unity serializes it and shows it in the Inspector.
	/// </summary>
	public string instanceName;

	// Use this for initialization
	void Start () 
	{
	
	
	}

	// Update is called once per frame
	void Update () 
	{
	
	
	}
}
