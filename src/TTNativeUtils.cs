/*
 * Provides Android device helpers: permission checks and requests through DravaRioSDK, device
 * identifiers cached in PlayerPrefs, a first-launch flag, local notifications numbered by a saved
 * counter, locale details, image sharing through an Android send intent, and a mailto link.
 * TTAwake sets the singleton and subscribes to permission results, and OnDestroy removes that
 * subscription. A never-ask-again result sets a saved user flag, after which RequestPermissions
 * opens the app settings instead of asking.
 */
using UnityEngine;

using System.IO;
using System;
using System.Runtime.InteropServices;
using DravaRio;

public class TTNativeUtils : TTMonoBehaviour {
	private const string PREFS_KEY_IDFA = "jalvenex.idfa";
	private const string PREFS_KEY_IDFV = "jalvenex.idfv";
	private const string PREFS_KEY_ANDROID_ID = "jalvenex.androidId";
	private const string PREFS_KEY_GAID = "jalvenex.gaid";
	private const string PREFS_KEY_HASLAUNCHED = "jalvenex.haslaunched";
	private const string PREFS_KEY_IPADDRESS = "jalvenex.ipaddress";
	
	public static TTNativeUtils Instance;
	
	private TTLocale _localeInfo;
	
	protected override void TTAwake () {
        Instance = this;
        AndroidJNIHelper.debug = true;

        DravaRioSDK.OnAndroidPermissionCallback += OnAndroidPermissionCallback;
    }
    
    /// <summary>
    /// Unsubscribing keeps the static SDK event from calling into a destroyed instance.
    /// </summary>
    private void OnDestroy()
    {
         DravaRioSDK.OnAndroidPermissionCallback -= OnAndroidPermissionCallback;
    }
    
    /// <summary>
    /// A never-ask-again result sets the saved flag and ends the loop, so any results after it are
    /// not inspected. The three granted flags are only logged.
    /// </summary>
    private void OnAndroidPermissionCallback(System.Collections.Generic.List<AndroidPermissionRequestResult> requestResult)
    {
        Debug.Log ("received Android Permission callback, " + requestResult);
        bool writeSuccess = false;
        bool readSuccess = false;
        bool accountsSuccess = false;
        foreach (AndroidPermissionRequestResult info in requestResult)
        {
            if (info.NeverAskAgain)
            {
                UserDataManager.Instance.userData.hasDeniedAndroidPermissions = true;
                break;
            }
            
            if (info.Status == AndroidPermissionStatus.Granted)
            {
                if (info.Permission == "android.permission.GET_ACCOUNTS")
                {
                    accountsSuccess = true;
                }
                if (info.Permission == "android.permission.WRITE_EXTERNAL_STORAGE")
                {
                    writeSuccess = true;
                }
                if (info.Permission == "android.permission.READ_EXTERNAL_STORAGE")
                {
                    readSuccess = true;
                }
            }
        }
        
        Logger.Info("Permissions checks: acts " + accountsSuccess + " write " + writeSuccess + " read " + readSuccess, "cyan");
    }
  
    /// <summary>
    /// True only when every listed permission is granted. The loop stops at the first one that is
    /// not, and an empty array returns true.
    /// </summary>
    public bool HasAndroidPermissions(string[] permissions)
    {
        bool hasPermissions = true;
        foreach (string permission in permissions)
        {
            if (DravaRioSDK.Instance.GetAndroidPermissionStatus(permission) != AndroidPermissionStatus.Granted)
            {
                hasPermissions = false;
                break;
            }
        }

        return hasPermissions;
    }

    public void GoToAndroidSettings()
    {
        DravaRioSDK.Instance.GotoAndroidAppSettings();
    }

    /// <summary>
    /// After the player has chosen never to be asked again, Android shows no prompt for a request,
    /// so the settings screen is opened instead.
    /// </summary>
    public void RequestPermissions(string[] permissions)
    {
        if (UserDataManager.Instance.userData.hasDeniedAndroidPermissions)
        {
            GoToAndroidSettings();
        }
        else
        {
            DravaRioSDK.Instance.RequestAndroidPermissions(permissions);
        }
    }
	
	/// <summary>
	/// Returns a new random GUID on each call and stores nothing, so successive calls give
	/// different values.
	/// </summary>
	public string GetIDFA() {
		return Guid.NewGuid().ToString();
	}
	
	/// <summary>
	/// Behaves like GetIDFA: a fresh GUID on each call, nothing stored.
	/// </summary>
	public string GetIDFV() {
		return Guid.NewGuid().ToString();
	}

	/// <summary>
	/// The native id is cached in PlayerPrefs after the first non-empty read. A null or empty
	/// result is returned without caching, so the next call asks the native side again.
	/// </summary>
	public string GetAndroidId () {
		string key = PREFS_KEY_ANDROID_ID;
		if (PlayerPrefs.HasKey(key)) {
			return PlayerPrefs.GetString(key);
		}

		string returnString = Guid.NewGuid().ToString();
	    returnString = NativeUtils.GetAndroidID();

	    if (!string.IsNullOrEmpty(returnString))
	    {
	        PlayerPrefs.SetString(PREFS_KEY_ANDROID_ID, returnString);
	    }
		return returnString;
	}
	
	/// <summary>
	/// Follows the same cache-on-success rule as GetAndroidId, with the native advertising id.
	/// </summary>
	public string GetGoogleAdvertisingId () {
	    var key = PREFS_KEY_GAID;

	    if (PlayerPrefs.HasKey(key))
	    {
	        return PlayerPrefs.GetString(key);
	    }

	    string returnString = Guid.NewGuid().ToString();
	    returnString = NativeUtils.GetGoogleAdvertisingIdSynchronous();

	    if (!string.IsNullOrEmpty(returnString))
	    {
	        PlayerPrefs.SetString(PREFS_KEY_GAID, returnString);
	    }
	    return returnString;
	}

	/// <summary>
	/// Has a side effect: the first call writes the launched key, so it returns true once and false
	/// on every later call, including later calls in the same session, until PlayerPrefs are
	/// cleared.
	/// </summary>
	public bool IsFirstLaunch () {
		bool toReturn = true;
		
		if (PlayerPrefs.HasKey(PREFS_KEY_HASLAUNCHED)) {
			toReturn = false;
		} else {
			PlayerPrefs.SetInt(PREFS_KEY_HASLAUNCHED, 1);
		}
		return toReturn;
	}
	
	/// <summary>
	/// An address saved in PlayerPrefs takes precedence over the live Network.player.ipAddress.
	/// </summary>
	public string GetIpAddress () {
		string toReturn = "0.0.0.0";

		if (PlayerPrefs.HasKey(PREFS_KEY_IPADDRESS)) {
			toReturn = PlayerPrefs.GetString(PREFS_KEY_IPADDRESS);
		}
		else {
			toReturn = Network.player.ipAddress;
		}

		return toReturn;
	}
	
	/// <summary>
	/// The TTLocale is built once and cached, while the country override is reapplied on every
	/// call. Region therefore keeps the last override value even after the key is removed.
	/// </summary>
	public TTLocale GetLocaleInfo() {
		if (_localeInfo == null) {
			_localeInfo = new TTLocale();
		}
		
		if (PlayerPrefs.HasKey(PlayerPrefKeys.CountryCodeOverride)) {
		    _localeInfo.Region = PlayerPrefs.GetString(PlayerPrefKeys.CountryCodeOverride);
		}
			
		return _localeInfo;
	}

	public void CancelAllLocalNotifications() {
        AndroidLocalNotification.CancelAllNotifications();
	} 

	/// <summary>
	/// Ids come from a counter saved in PlayerPrefs, so they keep rising across launches: a stored
	/// 4 gives id 5, which is saved and returned for later use with KillNotificationById.
	/// </summary>
	public int ScheduleLocalNotification(string title, string message, int timeInSecs) {
		int notifId = PlayerPrefs.GetInt(PlayerPrefKeys.UniqueLocalNotifId, 0);
		notifId++;
		PlayerPrefs.SetInt(PlayerPrefKeys.UniqueLocalNotifId, notifId);
		
        AndroidLocalNotification.SendNotification(notifId, timeInSecs, title, message);
		
		return notifId;
	}

	public void KillNotificationById(int notifId) {
        AndroidLocalNotification.CancelNotification(notifId);
	}

	/// <summary>
	/// Does nothing in the editor or without a texture. Otherwise the texture is written as a PNG
	/// under a random name in persistentDataPath and shared as a file URI, together with msg,
	/// through the system chooser.
	/// </summary>
	public void ShareMedia(string msg, Texture2D tex = null) {
		if (Application.isEditor) return;
		
		if (tex != null) {
			Logger.Info("Got into share media", "cyan");
			Debug.Log("UNISHARE: started");
			string path = Application.persistentDataPath + "/" + System.Guid.NewGuid() + ".png";
			File.WriteAllBytes(path, tex.EncodeToPNG());
			Debug.Log("UNISHARE FILE EXISTS: " + File.Exists(path));

			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");    
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			// The intent setters are called with Call<AndroidJavaObject> because they return the
			// intent itself.
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			Debug.Log("UNISHARE FILE PATH: " + "file://" + path);
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + path);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
			intentObject.Call<AndroidJavaObject>("setType", "image/png");
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), msg);
			
			// startActivity is called on the current activity, which is read from UnityPlayer's
			// static currentActivity field.
			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	    	AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
	    	
	    	AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share");
	    	currentActivity.Call("startActivity", chooser);	
		}
	}

	/// <summary>
	/// Sends to a fixed support address through the overload below.
	/// </summary>
	public void Email (string subject, string body, Texture2D tex = null) {
		Email ("support@game.example", subject, body, tex);
	}

	public void Email (string emailAddress, string subject, string body, Texture2D tex = null) {
        // EscapeURL encodes spaces as +, which a mailto link does not read as a space, so each +
        // is turned into %20.
        Application.OpenURL("mailto:" + emailAddress + "?subject=" + WWW.EscapeURL(subject).Replace("+","%20") + "&body=" + WWW.EscapeURL(body).Replace("+","%20"));
	}
}

public class TTLocale  {

	public string LanguageId;
	public string Language;
	public string Region;
	public string CurrencyCode;
	public string CurrencySymbol;


	/// <summary>
	/// Reads language, region and currency from PreciseLocale once, at construction; a null or
	/// empty region becomes US.
	/// </summary>
	public TTLocale() {
		LanguageId = PreciseLocale.GetLanguageID();
		Language = PreciseLocale.GetLanguage();
		var region = PreciseLocale.GetRegion();
		Region = string.IsNullOrEmpty(region) ? "US" : region;

		CurrencyCode = PreciseLocale.GetCurrencyCode();
		CurrencySymbol = PreciseLocale.GetCurrencySymbol();

	}
}
