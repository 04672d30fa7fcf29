/*
 * Holds an event's current target and frame number.
 */
using UnityEngine;

public class TubeEvent {

	public object currentTarget;
	public int framenum;
	
	public TubeEvent()
	{
		
	}
	
	
}
