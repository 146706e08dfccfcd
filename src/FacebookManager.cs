/*
 * Wraps the Facebook Unity SDK: it initializes on awake, logs in, fetches the player's profile and
 * reports the outcome through three static events. Startup runs TTAwake, then Initialize, then
 * OnInit. OnInit either attempts login when a Facebook id is cached in PlayerPrefs, or raises the
 * startup event with no id. A successful login goes through OnLoggedIn to a Graph API profile
 * request, whose callback fills graphData, caches the id and raises the login and startup events.
 * A failed or cancelled login raises startup with the cached id and then the failed-login event.
 * Invites, photo sharing, logout, friend queries and analytics logging sit alongside.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using DravaRio;
using UnityEngine;

public class FacebookManager : TTMonoBehaviour {
    /// <summary>
    /// Assigned in TTAwake, and the static Raise methods reach the instance through it.
    /// </summary>
    public static FacebookManager Instance;

    public delegate void FbStartupHandler(string facebookId, string facebookAccessToken);
    
    public static event FbStartupHandler OnFacebookStartup;

    public delegate void FbLoginHandler(string facebookId, string facebookAccessToken);
    
    public static event FbLoginHandler OnFacebookLogin;

    public delegate void FbFailedLoginHandler();
    
    public static event FbFailedLoginHandler OnFacebookFailedLogin;

    /// <summary>
    /// Lets RaiseFacebookStartup deliver the startup event at most once.
    /// </summary>
    private bool _isFBStarted;

    private Hashtable FriendsList;

    /// <summary>
    /// Set true only by an interactive login in AuthCallback, not when an existing session is
    /// reused.
    /// </summary>
    public bool IsUserConnected { get; set; }
    /// <summary>
    /// Turns true in OnInit after SDK initialization succeeds.
    /// </summary>
    public bool IsInitialized { get; set; }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Returns the empty string default before the first successful profile fetch or after Logout.
    /// </summary>
    public static string CachedFacebookId
    {
        get
        {
            return PlayerPrefs.GetString(PlayerPrefKeys.FacebookId);
        }
    }
    
    private FacebookManager.GraphData _graphData;

    public FacebookManager.GraphData graphData
    {
        get { return this._graphData; }
    }
    
    /// <summary>
    /// Fires only when there is a subscriber and it has not fired yet. With no subscribers the flag
    /// stays false, so a later call can still deliver the event.
    /// </summary>
    public static void RaiseFacebookStartup(string facebookId, string facebookAccessToken)
    {
        if (OnFacebookStartup != null && !Instance._isFBStarted)
        {
            Instance._isFBStarted = true;
            OnFacebookStartup(facebookId, facebookAccessToken);
        }
    }

    /// <summary>
    /// Unlike startup, the login and failed-login events fire on every call.
    /// </summary>
    public static void RaiseFacebookLogin(string facebookId, string facebookAccessToken)
    {
        if (OnFacebookLogin != null)
        {
            OnFacebookLogin(facebookId, facebookAccessToken);
        }
    }

    public static void RaiseFacebookFailedLogin()
    {
        if (OnFacebookFailedLogin != null)
        {
            OnFacebookFailedLogin();
        }
    }
    
    /// <summary>
    /// Both flags are reset before Initialize, so IsInitialized reads false until initialization
    /// reaches OnInit.
    /// </summary>
    protected override void TTAwake()
    {
        Instance = this;
        IsUserConnected = false;
        IsInitialized = false;
        Initialize();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Initialize()
    {
        // Initialize the Facebook SDK
        if (!FB.IsInitialized)
        {
            // InitCallback runs when init finishes, and OnHideUnity runs when the SDK shows or
            // hides its own UI over the game.
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            OnInit();
        }
    }
    
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            OnInit();
        }
        else
        {
            // On failure no startup event is raised and IsInitialized stays false.
            FBUtil.LogError("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnInit()
    {
        // Signal an app activation App Event
        FB.ActivateApp();

        IsInitialized = true;

        string cachedFacebookId = PlayerPrefs.GetString(PlayerPrefKeys.FacebookId);
        
        //if we have facebook data, attempt a startup
        if (!string.IsNullOrEmpty(cachedFacebookId))
        {
            // A cached id means a previous profile fetch succeeded, so login is attempted; a
            // still-valid session skips the dialog.
            AttemptLogin();
        }
        else
        {
            // Raised with a null id and token so listeners can start without Facebook.
            RaiseFacebookStartup(null, null);
        }
    }

    /// <summary>
    /// Stops game time while the SDK's UI covers the game and restores a scale of 1 afterwards,
    /// overwriting any other time scale in use.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    public void AttemptLogin()
    {
        if (FB.IsLoggedIn)
        {
            // Reusing an existing session fetches the profile without the InputThief message.
            OnLoggedIn(false);
        }
        else
        {
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
    }

    void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            IsUserConnected = true;
            FBUtil.LogInfo(AccessToken.CurrentAccessToken.UserId + " user logged in, now getting their data!");

            OnLoggedIn(true);
        }
        else
        {
            //if the function returns without logging in, make sure to attempt a startup
            //check for stored facebookId
            string cachedFacebookId = PlayerPrefs.GetString(PlayerPrefKeys.FacebookId);
            // A cancel or failure still lets the game start: startup receives the cached id (empty
            // if none) and a null token. This has no effect if startup already fired.
            RaiseFacebookStartup(cachedFacebookId, null);
            RaiseFacebookFailedLogin();
            FBUtil.LogInfo("User cancelled login");
        }
    }

    private void OnLoggedIn(bool useInputThief = false)
    {
        FacebookDelegate<IGraphResult> req;
        // Interactive logins activate InputThief while the profile downloads, and the matching
        // callback deactivates it after the data is handled.
        if (useInputThief)
        {
            if (InputThief.Instance != null)
            {
                InputThief.Instance.Activate(iLoc.T("DOWNLOADING PLAYER DATA...", null), 0);
            }
            req = new FacebookDelegate<IGraphResult>(OnGetDataCallbackWithInputThief);
        }
        else
        {
            req = new FacebookDelegate<IGraphResult>(OnGetDataCallback);
        }
        // Any requested field may be missing from the response, so OnGetDataCallback checks each
        // key before reading it.
        FB.API("/me?fields=id,first_name,last_name,email,gender,picture,age_range", HttpMethod.GET, req);
    }

    void OnGetDataCallbackWithInputThief(IGraphResult result)
    {
        OnGetDataCallback(result);
        if (InputThief.Instance != null)
        {
            InputThief.Instance.Deactivate(false);
        }
    }

    void OnGetDataCallback(IGraphResult result)
    {
        // With a null dictionary nothing is stored and graphData keeps its previous value, but the
        // login and startup events below still fire.
        if (result.ResultDictionary != null)
        {
            // Check Dictionary properties
            IDictionary<string, object> data = result.ResultDictionary;
            _graphData = new FacebookManager.GraphData();
            // The id comes from the current access token, not from the response.
            _graphData.id = AccessToken.CurrentAccessToken.UserId;

            if (data.ContainsKey("first_name"))
                _graphData.firstName = data["first_name"].ToString();
            if (data.ContainsKey("last_name"))
                _graphData.lastName = data["last_name"].ToString();
            if (data.ContainsKey("email"))
                _graphData.email = data["email"].ToString();
            if (data.ContainsKey("age_range"))
            {
                // When min is absent, minAge stays null.
                IDictionary<string, object> ageData = (IDictionary<string, object>)data["age_range"];
                // A range may give only its upper bound; "min" is boxed as long.
                if (ageData.ContainsKey("min"))
                    _graphData.minAge = (long)ageData["min"];
            }
            if (data.ContainsKey("gender"))
                _graphData.gender = data["gender"].ToString();
            if (data.ContainsKey("picture"))
            {
                IDictionary<string, object> pictureData = (IDictionary<string, object>)data["picture"];
                if (pictureData != null && pictureData.ContainsKey("data"))
                {
                    IDictionary<string, object> thumbUrlData = (IDictionary<string, object>)pictureData["data"];
                    if (thumbUrlData != null && thumbUrlData.ContainsKey("url"))
                    {
                        _graphData.picture = thumbUrlData["url"].ToString();
                        Logger.Info("Found FB API picture URL: " + _graphData.picture, "cyan");
                    }
                }
            }

            // Caching the id here is what makes OnInit attempt a login on the next launch.
            PlayerPrefs.SetString(PlayerPrefKeys.FacebookId, _graphData.id);
            PlayerPrefs.Save();
        }

        // Login fires every time. Startup is skipped if it already fired during this run, for
        // example from OnInit when no id was cached.
        RaiseFacebookLogin(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
        
        //Call the Facebook Startup
        RaiseFacebookStartup(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
    }

    /*
     * This generates a FB popup of facebook friends for users to send invites to
     */
    public void SendInviteAppRequest()
    {
        // The InputThief message stays up until inviteAppRequestCallback deactivates it, whatever
        // the result.
        InputThief.Instance.Activate(iLoc.T("lockFacebook", null), 0);

        // Sends with no preset recipients, filters or exclusions, at most 100 recipients, and
        // empty data.
        FB.AppRequest((string)iLoc.T("fbRequestMessage1", null),
            null,
            null,
            null,
            100,
            string.Empty,
            (string)iLoc.T("fbRequestTitle1", null),
            inviteAppRequestCallback
        );
    }

    void inviteAppRequestCallback(IAppRequestResult result)
    {
        InputThief.Instance.Deactivate(true);
        FBUtil.LogInfo("inviteAppRequestCallback");
    }

    public void Share(string message, Texture2D tex2D)
    {
        // When not logged in, only a login is attempted and the photo is not uploaded, so the
        // caller must call Share again.
        if (FB.IsLoggedIn)
        {
            InputThief.Instance.Activate(iLoc.T("lockFacebook", null), 0);

            UploadPhoto(tex2D, message);
        }
        else
        {
            AttemptLogin();
        }
    }

    void UploadPhoto(Texture2D texture, string message, System.Action<IGraphResult> shareCallback = null)
    {
        // EncodeToPNG requires the texture to be readable.
        byte[] textureData = texture.EncodeToPNG();

        var wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", textureData, "DerbyKingScreenshot.png");
        wwwForm.AddField("message", message);

        // The result callback clears the InputThief lock set by Share and reports the outcome in a
        // mini popup.
        FB.API("me/photos", HttpMethod.POST, 
            delegate (IGraphResult result) 
        {
            InputThief.Instance.Deactivate(true);

            // Null and empty error strings both count as success; on failure the error text is
            // appended to the message.
            if (result.Error != null && result.Error != string.Empty)
            {
                PopupButton okayButton = new PopupButton((LocalizationKey)"OKAY", null, string.Empty, default(Color));
                ScreenManager.Instance.CreateMiniPopup(iLoc.T("lblImagePostFail", null) + result.Error, okayButton);
            }
            else
            {
                PopupButton okayButton = new PopupButton((LocalizationKey)"OKAY", null, string.Empty, default(Color));
                ScreenManager.Instance.CreateMiniPopup(iLoc.T("lblImagePostSuccess", null), okayButton);
            }
        }, 
            wwwForm
        );

        
    }

    public void Logout()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }

        // Forgets the cached id, so the next launch does not log in again.
        PlayerPrefs.DeleteKey(PlayerPrefKeys.FacebookId);
        PlayerPrefs.Save();

        PopupButton okayButton = new PopupButton((LocalizationKey)"OKAY", null, string.Empty, default(Color));
        ScreenManager.Instance.CreateMiniPopup(iLoc.T("lblLoggedOutOfFacebook", null), okayButton);
    }

    public class Friend
    {
        public string Id;
        public string Name;
        public string FirstName;
        public string LastName;
    }

    public void GetAppFriends(System.Action<IResult> callback = null)
    {
        // A single shared field, so a second call before the first completes replaces the earlier
        // callback.
        ResultCallback = callback;
        FB.API("me/friends", HttpMethod.GET, HandleResult);
    }
    
    public System.Action<IResult> ResultCallback;

    protected void HandleResult(IResult result)
    {
        // Runs before the null check and receives the raw result, including null.
        if (ResultCallback != null)
        {
            ResultCallback(result);
        }

        if (result == null)
        {
            return;
        }
        
        List<Friend> friendList = new List<Friend>();

        // Entries that are not dictionaries are skipped. Only the id and name keys are read; other
        // keys are ignored.
        if (result.ResultDictionary != null && result.ResultDictionary.ContainsKey("data"))
        {
            var list = (List<object>)result.ResultDictionary["data"];
            
            foreach(var i in list)
            {
                var dict = i as Dictionary<string, object>;
                if(dict != null)
                {
                    Friend friend = new Friend();
                    foreach(var item in dict)
                    {
                        if(item.Key == "id")
                        {
                            friend.Id = item.Value.ToString();
                        }
                        else if(item.Key == "name")
                        {
                            friend.Name = item.Value.ToString();
                        }
                        
                        if(friend.Id != null
                        && friend.Name != null)
                        {
                            friendList.Add(friend);
                        }
                    }
                }
            }
        }
    }

    #region Analytics

    // loggin for in app purchases
    public void LogInAppPurchase(int amount, string currency, string productId)
    {
        var parameters = new Dictionary<string, object>();
        parameters["product_id"] = productId;

        // The amount is divided by 100 before logging, so 499 logs 4.99 with the product id
        // attached.
        float iapAmount = amount / 100f;
        
        FB.LogPurchase(iapAmount, currency, parameters);
    }

    // loggin for soft currency purchases
    public void LogSoftPurchase(int amount, string currency, string category,  string productId)
    {
        var parameters = new Dictionary<string, object>();
        parameters["category"] = category;
        parameters["productId"] = productId;

        // Logged unscaled, so 250 logs 250.0, unlike the division by 100 in LogInAppPurchase.
        float purchaseAmount = (float)amount;

        FB.LogPurchase(purchaseAmount, currency, parameters);
    }
    
    // loggin for low premium balance
    public void LogLowPremiumBalance(int balance)
    {
        // The balance is sent as the event's numeric value.
        FB.LogAppEvent("low_premium_balance", balance);
    }
    #endregion
    public void LogExternalReferral(string link, string destination)
    {
        var parameters = new Dictionary<string, object>();
        parameters.Add("link", link);
        parameters.Add("destination", destination);
        // The value is fixed at 0, and link and destination travel as parameters.
        FB.LogAppEvent("external_referral", 0.00f, parameters);
    }

    public void LogAdCompleted()
    {
        // Logged under the SDK's standard content-view event name, with no value or parameters.
        FB.LogAppEvent("fb_mobile_content_view");
    }

    /// <summary>
    /// Filled by OnGetDataCallback; fields missing from the response stay null, minAge included.
    /// </summary>
    public class GraphData
    {
        public string id;
        public string firstName;
        public string lastName;
        public string email;
        public string gender;
        public string picture;
        public long? minAge;
    }
}
