/*
 * Bridges the game to a native app-tracking library through DllImport entry points. When the
 * component wakes, it keeps its game object across scene loads. It then starts the native side
 * with the advertiser ID and key, turns on the delegate and ad tracking, and reports an install,
 * in that order. After that, other code calls the static MATtrackAction with one of the EventID
 * strings to report an event together with a revenue amount and a currency code.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class MATPlugins : MonoBehaviour 
{
	/// <summary>
	/// MATtrackAction passes these strings as the action, with isId set to true.
	/// </summary>
	public struct EventID
	{
		public static  string Install{ get{return "838622818";}}
		public static  string Open{ get{return "838622822";}}
		public static  string Update{ get{return "838622820";}}
		public static  string Register{ get{return "838622866";}}
		public static  string Tutorialfinish{ get{return "838869682";}}
		public static  string Purchase{ get{return "838622902";}}
	}

	#region Android AppTracker Key
	private  const string m_strAppID_Android = "YOUR_MAT_APP_ID";
	private  const string m_strAdvertiserKey = "YOUR_MAT_ADVERTISER_KEY";
	private  const string m_strAdvertiserID = "YOUR_MAT_ADVERTISER_ID";
	#endregion
	
	//IOS AppTracker Key
	private  const string m_strAppID_IOS = "YOUR_MAT_APP_ID";
	
	
	/*IOS AppTracker*/
	[DllImport ("mobileapptracker")] private static extern void initNativeCode(string advertiserId, string conversionKey);
	[DllImport ("mobileapptracker")] private static extern void setDelegate(bool enable);
	[DllImport ("mobileapptracker")] private static extern void setAge(int age);
	[DllImport ("mobileapptracker")] private static extern void setGender(int gender);
	[DllImport ("mobileapptracker")] private static extern void setAppAdTracking(bool enable);
	[DllImport ("mobileapptracker")] private static extern int trackInstall();
	[DllImport ("mobileapptracker")] private static extern void trackAction(string action, bool isId, double revenue, string currencyCode);
	[DllImport ("mobileapptracker")] private static extern void trackActionWithEventItem(string action, bool isId, MATItem[] items, int eventItemCount, string refId, double revenue, string currency, int transactionState, string receiptData, string receiptSignature);
	[DllImport ("mobileapptracker")] private static extern void setDebugMode(bool enable);
	[DllImport ("mobileapptracker")] private static extern void setAllowDuplicateRequests(bool allowDups);
	
	/// <summary>
	/// Matches the item array that trackActionWithEventItem takes, which also gets a separate item
	/// count.
	/// </summary>
	public struct MATItem
	{
		public string name; 
		public double unitPrice; 
		public int quantity; 
		public double revenue; 
		public string attribute1; 
		public string attribute2;
		public string attribute3; 
		public string attribute4; 
		public string attribute5;
	};
	 
	private void Awake()
	{
		// Keeps this object alive across scene changes, so its Awake-time setup is not repeated
		// when a new scene loads.
		DontDestroyOnLoad(gameObject);
		
		// Initialisation comes first because setDelegate, setAppAdTracking and trackInstall are
		// issued after it.
		initNativeCode(m_strAdvertiserID, m_strAdvertiserKey);
		setDelegate(true);
		setAppAdTracking(true);
		trackInstall();
	}
	
	private void Start () 
	{
	
	}
	
	public static void MATtrackAction(string eventID,double revenue,string currencyCode)
	{
		// Any exception from the native call, such as a missing library, is caught and only
		// logged, so a tracking failure never reaches the caller.
		try{
			DebugLog.Log("trackAction : " + eventID + "  " + revenue + "  " + currencyCode);
			trackAction(eventID,true,revenue,currencyCode);
		}
		catch
		{
			DebugLog.Log("trackAction err");
		}
	}
}
