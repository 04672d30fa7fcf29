using UnityEngine; 

/// <summary>
/// Global, mutable static switches and state shared by the whole app; there is no instance data.
/// </summary>
public class CrossPromotionSettings
{
	// Version
	public static bool enabled												= true;
	public static string BUNDLEVERSION  									= "1.3.0";

	// Config URL
	public static string SINGLE_CONFIGFILE_URL = "http://clients.promo.example/crosspromotiontest/foodapp/config.xml";
	
	// Net
	public static bool SKIP_UNLOCK 											= false;
	
	public static bool DEBUG_IS_ONLINE 										= false;	// Offline or online testing. 
	public static bool DEBUG_OVERRIDE_IS_ONLINE 							= true;		// Overwrites the real state of the device. 
	public static bool DEBUG_FORCE_LOCALRESOURCES 							= true; 	// Forces the app to load the resources locally rather than from the hosting server. 
	/// <summary>
	/// When DEBUG_OVERRIDE_IS_ONLINE is set, DEBUG_IS_ONLINE is meant to stand in for the device's
	/// real online state.
	/// </summary>
	public static bool DEBUG_FORCE_UPDATE_CONFIGFILE 						= false;	// It's used for debugging and it forces the config to update whenever a game with crosspromotion is started.

	// States
	public static bool isOnline 											= false;	// Holds the state of whether the device is online or not. 
	public static bool isActive 											= false;
	public static bool isUpdatingContent 									= false;
	public static bool isVisibleOnScreen 									= false; 


}
