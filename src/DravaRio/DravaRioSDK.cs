/*
 * Central Unity MonoBehaviour that boots and fronts the game-facing SDK: it registers the device
 * over HTTP, drives several analytics trackers (_awsTracker, _swrveTracker and an Adjust-based
 * _attributionTracker), wraps Supersonic ad callbacks, acts as the Unity IAP store listener, and
 * relays CRM, push, customer-support and Android permission callbacks. Initialize loads the
 * config, starts RegisterDeviceRoutine and InternalInitializeRoutine side by side, and the latter
 * waits for registration only when no device id is stored yet. Most state is static (player
 * properties, event delegates, ad flags), so the singleton and the static API share it. Purchases
 * flow InitPurchasing → OnInitialized → PurchaseProduct → ProcessPurchase → VerifyReceipt →
 * QuedVerificationInfoDelegate, which tracks the result through TrackIAP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HSMiniJSON;
using SwrveUnity.ResourceManager;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using com.adjust.sdk;
using com.adjust.sdk.purchase;

namespace DravaRio
{
    /// <summary>
    /// Main class for interacting with the DravaRio SDK
    /// </summary>
    public class DravaRioSDK : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Target of the POST in RegisterDeviceRoutine; the request body is not taken from the form
        /// passed there but from a raw upload handler attached afterwards.
        /// </summary>
        private const string _registrationEndpoint = "https://registration.dravario.example/v2";

        /// <summary>
        /// Java class loaded by GetDravaRioActivity to read its static "activity" field; every
        /// Android permission and app-settings call goes through it, so renaming the native class
        /// without updating this string breaks all of them.
        /// </summary>
        public const string ROOT_ACTIVITY_NAME = "com.dravario.unitytools.DravaRioUnityActivity";

        #region Singleton Pattern

        /// <summary>
        /// Backing field of the lazy singleton, filled by the Instance getter either from an
        /// existing scene object or from a newly built GameObject.
        /// </summary>
        private static DravaRioSDK _instance;

        /// <summary>
        /// Lazy singleton accessor: reuse a component already in the scene, otherwise build one.
        /// Many static methods below (ad callbacks, property setters) reach instance state only
        /// through this getter.
        /// </summary>
        public static DravaRioSDK Instance
        {
            get
            {
                //Lets make sure this is called and created on the main thread - seeing some background thread usage calling through from the native android delegate
                if (_instance == null)
                {
                    _instance = FindObjectOfType(typeof(DravaRioSDK)) as DravaRioSDK;

                    if (_instance == null)
                    {
                        // The new GameObject gets a TPBackgroundWorker alongside this component,
                        // which is what the BackgroundWorker property later finds with
                        // GetComponent; DontDestroyOnLoad keeps both alive across scene loads.
                        _instance = new GameObject("DravaRioSDK", typeof(DravaRioSDK), typeof(TPBackgroundWorker)).GetComponent<DravaRioSDK>();
                        DontDestroyOnLoad(_instance.gameObject);
                    }
                }

                // Runs on every access, hit or miss: it resolves TPMainThreadDispatcher.Instance
                // and enqueues an action that does nothing itself.
                TPMainThreadDispatcher.Instance.Enqueue(() => { });
                
                return _instance;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting this value means it must finish initialization before it can be used
        /// </summary>
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Indicates if this is the first time the app has been launched
        /// </summary>
        public static bool IsFirstLaunch { get; private set; }

        /// <summary>
        /// Get the player properties currently set by the game
        /// </summary>
        public static PlayerProperties PlayerProperties { get; private set; }

        /// <summary>
        /// App configuration for the SDK
        /// </summary>
        public DravaRioSDKConfig AppConfig { get; private set; }

        /// <summary>
        /// The native advertising ID as retrieved on currently active platform
        /// </summary>
        public string AdvertisingId { get; private set; }

        /// <summary>
        /// Event names handed both to _attributionTracker.TrackAdEvent and to the public
        /// TrackAdEvent by the internal ad callbacks; the two init-failure values are used only by
        /// the init-failure handlers.
        /// </summary>
        public enum AdEventNames
        {
            ad_view,
            ad_clicked,
            ad_completed,
            ad_skipped,
            rewarded_video_init_failure,
            interstitial_init_failure
        }
        /// <summary>
        /// Ad format paired with every AdEventNames value in the ad callbacks.
        /// </summary>
        public enum AdTypes
        {
            RewardedVideo,
            Interstitial
        }

        /// <summary>
        /// Outcomes produced by alertToRateAppAction from native rate-alert strings; Other covers
        /// any string that matches none of the four known ones.
        /// </summary>
        public enum AppReviewResponses
        {
            Closed,
            Fail,
            Feedback,
            Success,
            Other
        }

        /// <summary>
        /// Events routed through TrackCSEvent by the customer-support bridge callbacks; only
        /// conversation_started also updates a CRM user attribute.
        /// </summary>
        public enum CSEventNames
        {
            session_begin,
            session_end,
            conversation_started,
            conversation_reply,
            completed_survey
        }

        /// <summary>
        /// TrackConnect sends the lowercased member name as "network", so GooglePlay becomes
        /// "googleplay".
        /// </summary>
        public enum ConnectedNetworks
        {
            Facebook,
            GooglePlay,
            GameCenter,
            Twitter,
            Instagram,
            Other
        }

        /// <summary>
        /// Open records _storeOpenTime in TrackIapStore; Close measures the time spent since that
        /// moment.
        /// </summary>
        public enum IapStoreActions
        {
            Open,
            Close
        }

        /// <summary>
        /// Passed through TrackIAP to every tracker; the purchase flow picks PurchaseFailed in
        /// OnPurchaseFailed, SuccessAutoDetermineTestMode after an accepted verification, and
        /// VerificationFailed otherwise.
        /// </summary>
        public enum IapTrackingTypes
        {
            Success,
            SuccessAutoDetermineTestMode,
            PurchaseFailed,
            VerificationFailed,
            Test
        }

        /// <summary>
        /// Argument types of OnAppStateChange, whose delegate InitializeCRM hands to
        /// CRMMessageListener.
        /// </summary>
        public enum StateChangeActions
        {
            Pause,
            Resume
        }

        public enum StateChangeReasons
        {
            InAppMessage
        }

        /// <summary>
        /// Returns the singleton instance of Background worker used by the SDK
        /// </summary>
        public TPBackgroundWorker BackgroundWorker
        {
            // Lazily cached lookup of the worker component that the Instance getter adds to the
            // same GameObject; UploadReceipt runs its work through it.
            get
            {
                if (_backgroundWorker == null)
                {
                    _backgroundWorker = GetComponent<TPBackgroundWorker>();
                }
                return _backgroundWorker;
            }
        }

        /// <summary>
        /// Reports whether the SDK is running in sandbox mode - this can be toggled between builds as required
        /// </summary>
        public bool SandboxMode
        {
            // Reports true until AppConfig is loaded, so anything reading it before Initialize (or
            // after a failed config load) is treated as sandbox; InternalInitializeRoutine uses
            // the negation to enable Adjust event buffering.
            get
            {
                if (AppConfig == null)
                {
                    return true;
                }
                return AppConfig.SandboxMode;
            }
        }

        /// <summary>
        /// If connected to the backend, this will return the internal ID of the player
        /// </summary>
        public string PlayerID
        {
            get { return _playerId; }
            // A non-empty id starts the one-shot app-start tracking and attaches the CRM
            // listeners; null or empty only stores the value. InternalInitializeRoutine makes the
            // same two calls at the end of init when an id is already present.
            set
            {
                _playerId = value;
                if (!string.IsNullOrEmpty(value))
                {
                    StartAnalyticsTracking(value);
                    RegisterCRMListeners();
                }
            }
        }
        /// <summary>
        /// Joins FirstName and LastName from the known properties with a single space only when
        /// both are present and the first is non-empty: "Ana" and "Lee" give "Ana Lee", only "Lee"
        /// gives "Lee", neither gives "". Reads the static PlayerProperties directly, so it must
        /// already exist.
        /// </summary>
        public string PlayerFullName
        {
            get
            {
                StringBuilder fullname = new StringBuilder();
                string first = string.Empty;
                if (PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.FirstName))
                {
                    first = PlayerProperties.knownProperties[PlayerProperties.KnownProperties.FirstName];
                    fullname.Append(first);
                }
                string last = string.Empty;
                if (PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.LastName))
                {
                    last = PlayerProperties.knownProperties[PlayerProperties.KnownProperties.LastName];
                    if (!string.IsNullOrEmpty(first))
                    {
                        fullname.Append(" " + last);
                    }
                    else
                    {
                        fullname.Append(last);
                    }
                }
                return fullname.ToString();
            }
        }
        /// <summary>
        /// Unity calls this on pause and on resume; the flag is forwarded to the Supersonic agent
        /// through AdsAppPause.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            AdsAppPause(isPaused);
        }
        #endregion

        #region Public APIs

        /// <summary>
        /// Reuses a PlayerProperties created earlier by one of the static setters, so values set
        /// before Initialize stay in the same object that LoadPersistedPlayerProperties then fills.
        /// </summary>
        private void SetupPlayerProperties()
        {
            if(PlayerProperties == null)
            {
                PlayerProperties = new PlayerProperties();
            }


            PlayerProperties.LoadPersistedPlayerProperties();
        }

        /// <summary>
        /// Call once at startup. The guard is Initialized, which only becomes true at the very end
        /// of InternalInitializeRoutine, so a second call made while init is still running passes
        /// the guard again.
        /// </summary>
        public void Initialize()
        {
            if (!Initialized)
            {
                //load the config...
                AppConfig = DravaRioSDKConfig.LoadFromResources();
                // With no config the method stops before registration starts, leaving Initialized
                // false and every tracker unset.
                if (AppConfig == null)
                {
                    TPLogger.LogError("SDK not configured - exiting DravaRio SDK init");
                    return;
                }
                // Read once here; InitializeAnalytics copies it into _firstTimeLaunch for the
                // first_time_launch field of the app-start event.
                IsFirstLaunch = TPLocalData.IsFirstLaunch;
                TPDeviceInfo.SetDeviceInfo();

                //Register for our device registration completed calllback - this will always be called, even if an error occurs
                OnDeviceRegistrationComplete += response => _pendingRegistration = false;
                //Begin device registration...
                RegisterDevice();
                // Registration and this routine run concurrently; the handler subscribed just
                // above clears _pendingRegistration when registration reports completion, which
                // releases the wait loop inside the routine.
                StartCoroutine(InternalInitializeRoutine());
            }
        }

        /// <summary>
        /// Init order matters: player properties, then analytics (needed for tracking even if
        /// registration fails), CRM, an optional wait for registration, attribution, deferred
        /// app-start tracking, ads, and finally the Initialized flag.
        /// </summary>
        IEnumerator InternalInitializeRoutine()
        {
            // IsValid is only checked here, so an invalid config has already triggered device
            // registration before init stops.
            if (AppConfig == null || !AppConfig.IsValid)
            {
                TPLogger.LogError("DravaRio SDK config invalid. Please configure before use!");
                yield break;
            }

            // Setup player props
            SetupPlayerProperties();
            
            // Setup analytics before waiting for registration to be complete. We still need to be able to track on failed registration
            InitializeAnalytics();
            InitCSManager();
            // InitializeCRM throws NotImplementedException unless OnAppStateChange and
            // OnInAppMessageAction already have subscribers, so games must subscribe before
            // Initialize; the exception ends this coroutine before ads start and before
            // Initialized is set.
            InitializeCRM();


            if (AppConfig.SandboxMode)
            {
                NativeUtils.ShowNativeAlert(new DialogConfig("Sandbox Mode", "DravaRio SDK is currently set to sandbox mode", "Ok"));
            }

            // Only a device with neither an in-memory nor a persisted Tpdid waits; a returning
            // device proceeds at once while registration refreshes in the background.
            if (string.IsNullOrEmpty(Tpdid))
            {
                TPLogger.LogWarning("About to wait for registration");

                // Polled once per frame. It is cleared by the completion handler from Initialize,
                // by RegisterDeviceRoutine on its exit paths, or after about 10 seconds offline by
                // the retry loop there.
                while (_pendingRegistration)
                {
                    yield return null;
                }

                TPLogger.LogWarning("Restration wait over, continue with InternalInitialize");
            }

            // The Adjust component is created only after the registration wait, so attribution
            // starts with the device id in place when registration succeeded.
            Adjust adjust = new GameObject("Adjust").AddComponent<Adjust>();
            if (!SandboxMode)
            {
                // Event buffering is turned on only outside sandbox mode.
                adjust.eventBuffering = true;
            }
            //Workaround for Adjust bug where it doesnt initialize this listener correctly
            GameObject adjustPurchaseObj = new GameObject("AdjustPurchase", typeof(AdjustPurchase));
            
            // Assigned before InitAds runs; the internal ad callbacks and TrackCSEvent call
            // _attributionTracker without a null check.
            _attributionTracker = new AdjustTracker();
            _attributionTracker.Initialize();
            _attributionTracker.TrackAppLaunch();


            // Covers a PlayerID assigned before init reached this point; StartAnalyticsTracking
            // itself skips a repeat once AnalyticsTrackingStarted is true.
            if (!string.IsNullOrEmpty(PlayerID))
            {
                StartAnalyticsTracking(PlayerID);
                RegisterCRMListeners();
            }

            InitAds();
            TPLogger.Log("DravaRio SDK Configured with values:\n" + AppConfig);
            // Initialized becomes true only after config, trackers, CRM, attribution and ads are
            // all set up, so code checking it can rely on all of them.
            Initialized = true;

            NativeUtils.UnityIsReady();

            // Written at the very end, so it is set only on launches whose init ran to completion.
            PlayerPrefs.SetInt("dravario.sdk.game_previously_lanched", 1);
        }
        /// <summary>
        /// Sets a custom player property on the SDK for use in determining if you should show iOS review dialog.
        /// </summary>
        /// <param name="knownProperty">Property to set</param>
        /// <param name="propertyValue">Value to set - will only be recognized if less than 120 chars in length</param>
        public static void SetPlayerKnownProperty(PlayerProperties.KnownProperties knownProperty, string propertyValue)
        {
            // An empty value is rejected rather than treated as a removal;
            // RemovePlayerKnownProperty removes an entry.
            if (string.IsNullOrEmpty(propertyValue))
            {
                throw new ArgumentException("Provided PlayerProperty can not be null or empty");
            }

            // Created on demand so properties can be set before Initialize; SetupPlayerProperties
            // later reuses this same instance.
            if (PlayerProperties == null)
            {
                PlayerProperties = new PlayerProperties();
            }

            // Persistence is skipped when the stored value is already equal, but the CRM update
            // below still runs for an unchanged value.
            bool hasChangedValue = true;
            if (PlayerProperties.knownProperties.ContainsKey(knownProperty)
                && PlayerProperties.knownProperties[knownProperty].Equals(propertyValue))
            {
                hasChangedValue = false;
            }

            PlayerProperties.knownProperties[knownProperty] = propertyValue;
            if (hasChangedValue)
            {
                PlayerProperties.PersistKnowProperties();
            }
            // Until SwrveInitiaized is true, changes are only kept and persisted locally.
            // KnownPropertiesMap translates the enum key into the attribute name sent to the CRM.
            if (SwrveInitiaized)
            {
                Instance.UpdateCRMPlayerProperty(PlayerProperties.KnownPropertiesMap[knownProperty], propertyValue);
            }
        }

        public static void SetPlayerKnownProperty(PlayerProperties.KnownProperties knownProperty, int propertyValue)
        {
            // Stored as text, so 25 becomes "25"; the empty-value check of the string overload
            // then always passes.
            SetPlayerKnownProperty(knownProperty, propertyValue.ToString());
        }

        public static void SetPlayerKnownProperty(PlayerProperties.KnownProperties knownProperty, PlayerProperties.PlayerGenders propertyValue)
        {
            // Stored as the enum member name from ToString.
            SetPlayerKnownProperty(knownProperty, propertyValue.ToString());
        }

        /// <summary>
        /// With no store yet, the caller's dictionary itself becomes the store, so later edits by
        /// the caller show through; otherwise entries are merged over existing ones. It always
        /// persists, and every provided entry is pushed to the CRM whether it changed or not.
        /// </summary>
        public static void SetPlayerKnownProperties(Dictionary<PlayerProperties.KnownProperties, string> knownProperties)
        {
            if (knownProperties == null)
            {
                throw new ArgumentException("Provided Player Property can not be null");
            }

            if (PlayerProperties == null)
            {
                PlayerProperties = new PlayerProperties();
                PlayerProperties.knownProperties = knownProperties;
            }

            else
            {
                foreach (KeyValuePair<PlayerProperties.KnownProperties, string> kv in knownProperties)
                {
                    PlayerProperties.knownProperties[kv.Key] = kv.Value;
                }
            }

            PlayerProperties.PersistKnowProperties();
            if (SwrveInitiaized)
            {
                foreach (KeyValuePair<PlayerProperties.KnownProperties, string> kv in knownProperties)
                {
                    Instance.UpdateCRMPlayerProperty(PlayerProperties.KnownPropertiesMap[kv.Key], kv.Value);
                }
            }
        }

        /// <summary>
        /// Sets a custom player property on the SDK for use in determining if you should show iOS review dialog.
        /// </summary>
        /// <param name="customPropertyName">Property name to set or update</param>
        /// <param name="propertyValue">Value to set - will only be recognized if less than 120 chars in length</param>
        public static void SetPlayerCustomProperty(string customPropertyName, string propertyValue)
        {
            // Same rules as SetPlayerKnownProperty, except that the property name is used as
            // given, both as the dictionary key and as the CRM attribute name.
            if (string.IsNullOrEmpty(propertyValue))
            {
                throw new ArgumentException("Provided PlayerProperty can not be null or empty");
            }
            if (PlayerProperties == null)
            {
                PlayerProperties = new PlayerProperties();
            }
            // Persistence happens only when the value differs from the stored one; the CRM push
            // below runs either way once SwrveInitiaized is true.
            bool hasChangedValue = true;
            if(PlayerProperties.customProperties.ContainsKey(customPropertyName)
                && PlayerProperties.customProperties[customPropertyName].Equals(propertyValue))
            {
                hasChangedValue = false;
            }
            PlayerProperties.customProperties[customPropertyName] = propertyValue;
            if (hasChangedValue)
            {
                PlayerProperties.PersistCustomProperties();
            }
            if (SwrveInitiaized)
            {
                Instance.UpdateCRMPlayerProperty(customPropertyName, propertyValue);
            }
        }

        /// <summary>
        /// Same adopt-or-merge rule as SetPlayerKnownProperties; the CRM receives the whole
        /// provided dictionary in one UpdateCRMPlayerProperties call.
        /// </summary>
        public static void SetPlayerCustomProperties(Dictionary<string, string> customProperties)
        {
            if (customProperties == null)
            {
                throw new ArgumentException("Provided Player Properties can not be null");
            }
            if (PlayerProperties == null)
            {
                PlayerProperties = new PlayerProperties();
                PlayerProperties.customProperties = customProperties;
            }
            else
            {
                foreach (KeyValuePair<string, string> property in customProperties)
                {
                    PlayerProperties.customProperties[property.Key] = property.Value;
                }
            }

            PlayerProperties.PersistCustomProperties();
            if (SwrveInitiaized)
            {
                Instance.UpdateCRMPlayerProperties(customProperties);
            }
        }

        /// <summary>
        /// A missing key is ignored. Reads the static PlayerProperties directly, so it must already
        /// exist.
        /// </summary>
        public static void RemovePlayerKnownProperty(PlayerProperties.KnownProperties knowProperty)
        {
            if (PlayerProperties.knownProperties.ContainsKey(knowProperty))
            {
                PlayerProperties.knownProperties.Remove(knowProperty);
            }
        }

        /// <summary>
        /// A missing name is ignored; as with the known-property variant, PlayerProperties must
        /// already exist.
        /// </summary>
        public static void RemovePlayerCustomProperty(string propertyName)
        {
            if (PlayerProperties.customProperties.ContainsKey(propertyName))
            {
                PlayerProperties.customProperties.Remove(propertyName);
            }
        }
        #endregion

        #region Events

		//Game Monitization events - Rewarded Video
        public static event Action OnRewaredVideoAdInitSuccess
        {
            // Pass-through event: game handlers subscribe straight to SupersonicEvents and no
            // attribution tracking is attached to it.
            add { SupersonicEvents.onRewardedVideoInitSuccessEvent += value; }
            remove { SupersonicEvents.onRewardedVideoInitSuccessEvent -= value; }
        }
        public static event Action<AdsError> OnRewaredVideoAdInitFailure
        {
            add
            {
                // Removing before adding keeps exactly one internal handler on SupersonicEvents
                // however many game handlers join. The internal handler converts the error to
                // AdsError and also tracks attribution, so with no game subscriber that tracking
                // does not happen either.
                SupersonicEvents.onRewardedVideoInitFailEvent -= Internal_OnRewaredVideoInitFailure;
                SupersonicEvents.onRewardedVideoInitFailEvent += Internal_OnRewaredVideoInitFailure;
                _onRewaredVideoInitFailure += value;
            }
            remove
            {
                _onRewaredVideoInitFailure -= value;
                if (_onRewaredVideoInitFailure == null)
                {
                    // Detached only once the last game handler is gone, which also stops the
                    // attribution tracking done inside the internal handler.
                    SupersonicEvents.onRewardedVideoInitFailEvent -= Internal_OnRewaredVideoInitFailure;
                }
            }
        }
        public static event Action OnRewardedVideoAdOpened
        {
            add
            {
                // Same one-internal-handler pattern; the internal handler records an ad_view for
                // the rewarded placement after notifying game handlers.
                SupersonicEvents.onRewardedVideoAdOpenedEvent -= Internal_OnRewardedVideoAdOpened;
                SupersonicEvents.onRewardedVideoAdOpenedEvent += Internal_OnRewardedVideoAdOpened;
                _onRewardedVideoAdOpened += value;
            }
            remove
            {
                _onRewardedVideoAdOpened -= value;
                if (_onRewardedVideoAdOpened == null)
                {
                    SupersonicEvents.onRewardedVideoAdOpenedEvent -= Internal_OnRewardedVideoAdOpened;
                }
            }
        }
        public static event Action OnRewardedVideoAdClosed
        {
            // Pass-through, with no attribution tracking.
            add { SupersonicEvents.onRewardedVideoAdClosedEvent += value; }
            remove { SupersonicEvents.onRewardedVideoAdClosedEvent -= value; }
        }
        public static event Action<bool> OnRewardedVideoAdAvailabilityChange
        {
            add { SupersonicEvents.onVideoAvailabilityChangedEvent += value; }
            remove { SupersonicEvents.onVideoAvailabilityChangedEvent -= value; }
        }
        public static event Action OnRewardedVideoAdStart
        {
            add { SupersonicEvents.onVideoStartEvent += value; }
            remove { SupersonicEvents.onVideoStartEvent -= value; }
        }
        public static event Action OnRewardedVideoAdEnd
        {
            add
            {
                // Wrapped with the same pattern, but the internal handler only forwards and tracks
                // nothing.
                SupersonicEvents.onVideoEndEvent -= Internal_OnRewardedVideoEnd;
                SupersonicEvents.onVideoEndEvent += Internal_OnRewardedVideoEnd;
                _onRewardedVideoEnd += value;
            }
            remove
            {
                _onRewardedVideoEnd -= value;
                if (_onRewardedVideoEnd == null)
                {
                    SupersonicEvents.onVideoEndEvent -= Internal_OnRewardedVideoEnd;
                }
            }
        }
        public static event Action<AdsPlacement> OnRewardedVideoAdReward
        {
            add
            {
                // The internal handler converts SupersonicPlacement to AdsPlacement, records
                // ad_completed and, when autoTrackAdAnalytics is on, sends a full ad event; none
                // of that happens without a game subscriber here.
                SupersonicEvents.onRewardedVideoAdRewardedEvent -= Internal_OnRewardedVideoAdReward;
                SupersonicEvents.onRewardedVideoAdRewardedEvent += Internal_OnRewardedVideoAdReward;
                _onRewardedVideoAdReward += value;
            }
            remove
            {
                _onRewardedVideoAdReward -= value;
                if (_onRewardedVideoAdReward == null)
                {
                    SupersonicEvents.onRewardedVideoAdRewardedEvent -= Internal_OnRewardedVideoAdReward;
                }
            }
        }

        //Game Monetization Events - Interstitial Ads
        public static event Action OnInterstitialAdInitSuccess
        {
            add
            {
                // The internal handler also calls LoadInterstitialAd when InitInterstialAd asked
                // for loading after init, so that request only takes effect while at least one
                // handler is subscribed to this event.
                SupersonicEvents.onInterstitialInitSuccessEvent -= Internal_OnInterstitialAdInitSuccess;
                SupersonicEvents.onInterstitialInitSuccessEvent += Internal_OnInterstitialAdInitSuccess;
                _onInterstitialAdInitSuccess += value;
            }
            remove
            {
                _onInterstitialAdInitSuccess -= value;
                if (_onInterstitialAdInitSuccess == null)
                {
                    SupersonicEvents.onInterstitialInitSuccessEvent -= Internal_OnInterstitialAdInitSuccess;
                }
            }
        }
        public static event Action<AdsError> OnInterstitialAdInitFailed
        {
            add
            {
                // Wrapped so the internal handler can record an interstitial_init_failure
                // attribution event after notifying game handlers.
                SupersonicEvents.onInterstitialInitFailedEvent -= Internal_OnInterstitialInitFailed;
                SupersonicEvents.onInterstitialInitFailedEvent += Internal_OnInterstitialInitFailed;
                _onInterstitialInitFailed += value;
            }
            remove
            {
                _onInterstitialInitFailed -= value;
                if (_onInterstitialInitFailed == null)
                {
                    SupersonicEvents.onInterstitialInitFailedEvent -= Internal_OnInterstitialInitFailed;
                }
            }
        }
        public static event Action OnInterstitialAdReady
        {
            // Pass-through, with no attribution tracking.
            add { SupersonicEvents.onInterstitialReadyEvent += value; }
            remove { SupersonicEvents.onInterstitialReadyEvent -= value;  }
        }
        public static event Action<AdsError> OnInterstitialAdLoadFailed
        {
            add
            {
                // Wrapped only to convert SupersonicError to AdsError; nothing is tracked on load
                // failures.
                SupersonicEvents.onInterstitialLoadFailedEvent -= Internal_OnInterstitialAdLoadFailed;
                SupersonicEvents.onInterstitialLoadFailedEvent += Internal_OnInterstitialAdLoadFailed;
                _onInterstitialAdLoadFailed += value;
            }
            remove
            {
                _onInterstitialAdLoadFailed -= value;
                if (_onInterstitialAdLoadFailed == null)
                {
                    SupersonicEvents.onInterstitialLoadFailedEvent -= Internal_OnInterstitialAdLoadFailed;
                }
            }
        }
        public static event Action OnInterstitialAdShowSuccess
        {
            add
            {
                // The internal handler records an interstitial ad_view and, when
                // autoTrackAdAnalytics is on, a TrackAdEvent for the last placement.
                SupersonicEvents.onInterstitialShowSuccessEvent -= Internal_OnInterstitialAdShowSuccess;
                SupersonicEvents.onInterstitialShowSuccessEvent += Internal_OnInterstitialAdShowSuccess;
                _onInterstitialAdShowSuccess += value;
            }
            remove
            {
                _onInterstitialAdShowSuccess -= value;
                if (_onInterstitialAdShowSuccess == null)
                {
                    SupersonicEvents.onInterstitialShowSuccessEvent -= Internal_OnInterstitialAdShowSuccess;
                }
            }
        }
        public static event Action<AdsError> OnInterstitialAdShowFailed
        {
            add
            {
                // Wrapped only for the SupersonicError to AdsError conversion.
                SupersonicEvents.onInterstitialShowFailedEvent -= Internal_OnInterstitialAdShowFailed;
                SupersonicEvents.onInterstitialShowFailedEvent += Internal_OnInterstitialAdShowFailed;
                _onInterstitialAdShowFailed += value;
            }
            remove
            {
                _onInterstitialAdShowFailed -= value;
                if (_onInterstitialAdShowFailed == null)
                {
                    SupersonicEvents.onInterstitialShowFailedEvent -= Internal_OnInterstitialAdShowFailed;
                }
            }
        }
        public static event Action OnInterstitialAdOpen
        {
            // Pass-through, with no attribution tracking.
            add { SupersonicEvents.onInterstitialOpenEvent += value; }
            remove { SupersonicEvents.onInterstitialOpenEvent -= value; }
        }
        public static event Action OnInterstitialAdClose
        {
            add
            {
                // The internal handler records an interstitial ad_completed attribution event on
                // close.
                SupersonicEvents.onInterstitialCloseEvent -= Internal_OnInterstitialAdClose;
                SupersonicEvents.onInterstitialCloseEvent += Internal_OnInterstitialAdClose;
                _onInterstitialAdClose += value;
            }
            remove
            {
                _onInterstitialAdClose -= value;
                if (_onInterstitialAdClose == null)
                {
                    SupersonicEvents.onInterstitialCloseEvent -= Internal_OnInterstitialAdClose;
                }
            }
        }
        public static event Action OnInterstitialAdClick
        {
            add
            {
                // The internal handler records an ad_clicked attribution event and, with
                // autoTrackAdAnalytics on, a TrackAdEvent that includes the location and rewards
                // passed to the last show call.
                SupersonicEvents.onInterstitialClickEvent -= Internal_OnInterstitialAdClick;
                SupersonicEvents.onInterstitialClickEvent += Internal_OnInterstitialAdClick;
                _onInterstitialAdClick += value;
            }
            remove
            {
                _onInterstitialAdClick -= value;
                if (_onInterstitialAdClick == null)
                {
                    SupersonicEvents.onInterstitialClickEvent -= Internal_OnInterstitialAdClick;
                }
            }
        }

        //Push notifications
        public static event Action<string> OnAndroidGcmRegistrationIdRetrieved;

        //Deeplinking and attribution channels
        public static event Action<string> OnDeeplinkData;
        public static event Action<string> OnDeferredDeeplinkData
        {
            // Forwards to the static event on AdjustTracker, so subscribers are kept there rather
            // than in this class.
            add { AdjustTracker.OnDeferredDeeplinkData += value; }
            remove { AdjustTracker.OnDeferredDeeplinkData -= value; }
        }

        //State change events - App Pause / Resume and reason
        public static event Action<StateChangeActions, StateChangeReasons> OnAppStateChange;

        /// <summary>
        /// Like OnAppStateChange, this must have a subscriber before Initialize. InitializeCRM
        /// hands the current delegate value to a listener, and since delegates are immutable,
        /// handlers added after that call are not reached through that listener.
        /// </summary>
        public static event Action<Dictionary<string, string>, string> OnInAppMessageAction;

        /// <summary>
        /// Optional; InitializeCRM copies whichever delegate exists at that moment into
        /// PushNotificationListener, so later subscriptions are not seen by it.
        /// </summary>
        public static event Action<Dictionary<string, object>> OnPushNotificationReceived;
        public static event Action<Dictionary<string, object>> OnPushNotificationOpened;
        /// <summary>
        /// Fires when crm resources are refreshed
        /// </summary>
        public static event Action OnResourcesChanged
        {
            // Stored in _onResourcesChanged and raised by Internal_OnResourcesChanged, which
            // RegisterCRMListeners attaches to the CRM SDK's ResourcesUpdatedCallback.
            add { _onResourcesChanged += value; }
            remove { _onResourcesChanged -= value; }
        }

        //Zendesk Support
        public static event Action<int> OnCsNotificationCountReceived;
        /// <summary>
        /// Raised by helpshiftSessionBegan after the session_begin event has been tracked.
        /// </summary>
        public static event Action<string> OnCsSessionBegan;
        /// <summary>
        /// Raised by helpshiftSessionEnded after the session_end event has been tracked.
        /// </summary>
        public static event Action<string> OnCsSessionEnded;

        //In-app purchases
        public static event Action<IStoreController> OnPurchasingInitialized
        {
            // Raised from OnInitialized with the store controller once Unity IAP is ready.
            add { _onPurchasingInitialized += value; }
            remove { _onPurchasingInitialized -= value; }
        }
        public static event Action<string> OnPurchasingInitializeFailure
        {
            add { _onPurchasingInitializeFailure += value; }
            // Receives InitializationFailureReason as text from OnInitializeFailed.
            remove { _onPurchasingInitializeFailure -= value; }
        }
        public static event Action<Product, string> OnProductPurchaseFailed
        {
            add { _onProductPurchaseFailed += value; }
            // Raised by OnPurchaseFailed with the product and the failure reason as text.
            remove { _onProductPurchaseFailed -= value; }
        }
        public static event Action<PurchaseEventArgs> OnProductPurchaseSuccess
        {
            add { _onProductPurchaseSuccess += value; }
            // Raised from ProcessPurchase before any receipt verification starts.
            remove { _onProductPurchaseSuccess -= value; }
        }
        public static event Action<ADJPVerificationInfo, Product> OnPurchaseVerificationComplete
        {
            add { _onPurchaseVerificationComplete += value; }
            // Raised at the end of QuedVerificationInfoDelegate with the pending product, whether
            // or not automatic tracking is enabled.
            remove { _onPurchaseVerificationComplete -= value; }
        }

        /// <summary>
        /// Registration completed
        /// </summary>
        public static event Action<RegistrationResponse> OnDeviceRegistrationComplete;

        /// <summary>
        /// Raised by TPAndroidPermissionCallback with one result per '|'-separated entry of the
        /// native message.
        /// </summary>
        public static event Action<List<AndroidPermissionRequestResult>> OnAndroidPermissionCallback;


        #endregion        



		// Wraping IronSource plugin calls
		#region IronSource
		private void InitAds() {


			// The agent is started first; the named SupersonicEvents GameObject is then looked up
			// by name and created only if missing, so repeated calls reuse one object, which
			// survives scene loads.
			Supersonic.Agent.start();

			//Create the events object
			GameObject supersonicEventsGO = GameObject.Find("SupersonicEvents");
			if (supersonicEventsGO == null) {
				supersonicEventsGO = new GameObject("SupersonicEvents", new Type[] { typeof(SupersonicEvents) });
				DontDestroyOnLoad(supersonicEventsGO);
			}
		}

		/// <summary>
		/// Keeps the ad agent's lifecycle in step with Unity's pause state.
		/// </summary>
		private void AdsAppPause(bool isPaused){

			if (isPaused) {
				Supersonic.Agent.onPause();
			} else {
				Supersonic.Agent.onResume();
			}
		}
        #region RewardedVideo internal callbacks
        /// <summary>
        /// Game handlers for the rewarded-video init failure, invoked by the internal handler
        /// below.
        /// </summary>
        private static Action<AdsError> _onRewaredVideoInitFailure;
        /// <summary>
        /// The AdsError is built only when a game handler exists; attribution is tracked
        /// regardless, using _adPlacementFlag.
        /// </summary>
        private static void Internal_OnRewaredVideoInitFailure(SupersonicError error) {
			if (_onRewaredVideoInitFailure != null) {
                AdsError a = new AdsError(error.getErrorCode(), error.getDescription());
                _onRewaredVideoInitFailure(a);
			}
			// _adPlacementFlag holds the placement of the most recent show call that found an ad
			// ready, and stays empty before any such call.
			Instance._attributionTracker.TrackAdEvent(AdEventNames.rewarded_video_init_failure,AdTypes.RewardedVideo,_adPlacementFlag);
        }

        private static Action _onRewardedVideoAdOpened;
		private static void Internal_OnRewardedVideoAdOpened(){
			if (_onRewardedVideoAdOpened != null) {
				_onRewardedVideoAdOpened();
			}
			// A rewarded-video open is recorded as ad_view.
			Instance._attributionTracker.TrackAdEvent(AdEventNames.ad_view,AdTypes.RewardedVideo,_adPlacementFlag);
		}

        private static Action _onRewardedVideoEnd;
		/// <summary>
		/// Only forwards to game handlers; video end has no tracking.
		/// </summary>
		private static void Internal_OnRewardedVideoEnd(){
			if (_onRewardedVideoEnd != null) {
				_onRewardedVideoEnd();
			}
        }

        private static Action<AdsPlacement> _onRewardedVideoAdReward;
        /// <summary>
        /// Reward flow: game handlers, then an ad_completed attribution event, then optionally a
        /// full ad event. A reward named "coins" with amount 50 adds
        /// {"ironsource_reward_name":"coins","ironsource_reward_amount":"50"} to that event's
        /// custom data.
        /// </summary>
        private static void Internal_OnRewardedVideoAdReward(SupersonicPlacement reward) {
			if (_onRewardedVideoAdReward != null) {
                AdsPlacement a = new AdsPlacement(reward.getPlacementName(), reward.getRewardName(), reward.getRewardAmount());
				_onRewardedVideoAdReward(a);
			}
			Instance._attributionTracker.TrackAdEvent(AdEventNames.ad_completed,AdTypes.RewardedVideo,_adPlacementFlag);
			if (Instance.autoTrackAdAnalytics) {
				// isCrmEvent keeps its default false here, so the CRM tracker only gets the
				// has_watched_ad attribute, not the event itself; rewards come from the last
				// ShowRewardedVideoAd call.
				Instance.TrackAdEvent(AdEventNames.ad_completed, AdTypes.RewardedVideo,(!String.IsNullOrEmpty(_locationInGameFlag)?_locationInGameFlag:string.Empty), reward.getPlacementName(), string.Empty, reward.getRewardName(), _rewardsFlag,
                    new Dictionary<string, string>{{"ironsource_reward_name", reward.getRewardName()}, {"ironsource_reward_amount", reward.getRewardAmount().ToString()}});
			}
        }
        #endregion

        #region Interstitial Ad internal callbacks
        private static Action _onInterstitialAdInitSuccess;
		/// <summary>
		/// Game handlers run first, then the optional load requested through InitInterstialAd.
		/// </summary>
		private static void Internal_OnInterstitialAdInitSuccess(){

			if (_onInterstitialAdInitSuccess != null) {
				_onInterstitialAdInitSuccess();
			}


			if (_loadInterstitialAfterInit) {
				Instance.LoadInterstitialAd();
			}
		}

        private static Action<AdsError> _onInterstitialInitFailed;
        /// <summary>
        /// Attribution is tracked after the optional AdsError conversion and the game callback.
        /// </summary>
        private static void Internal_OnInterstitialInitFailed(SupersonicError error) {
			if (_onInterstitialInitFailed != null) {
                AdsError a = new AdsError(error.getErrorCode(), error.getDescription());
				_onInterstitialInitFailed(a);
			}
			Instance._attributionTracker.TrackAdEvent(AdEventNames.interstitial_init_failure,AdTypes.Interstitial,_adPlacementFlag);
        }        

        private static Action<AdsError> _onInterstitialAdLoadFailed;
        /// <summary>
        /// Forwards only; a load failure is not tracked.
        /// </summary>
        private static void Internal_OnInterstitialAdLoadFailed(SupersonicError error) {
			if (_onInterstitialAdLoadFailed != null) {
                AdsError a = new AdsError(error.getErrorCode(), error.getDescription());
				_onInterstitialAdLoadFailed(a);
			}
        }

        private static Action _onInterstitialAdShowSuccess;
		/// <summary>
		/// A successful interstitial show is recorded as ad_view in both attribution and,
		/// optionally, analytics.
		/// </summary>
		private static void Internal_OnInterstitialAdShowSuccess(){
			if (_onInterstitialAdShowSuccess != null) {
				_onInterstitialAdShowSuccess();
			}
			Instance._attributionTracker.TrackAdEvent(AdEventNames.ad_view,AdTypes.Interstitial,_adPlacementFlag);
			if (Instance.autoTrackAdAnalytics) {
				// Unlike the click path, this passes an empty location and no rewards.
				Instance.TrackAdEvent(AdEventNames.ad_view, AdTypes.Interstitial, string.Empty, _adPlacementFlag, string.Empty,string.Empty);
			}
        }

        private static Action<AdsError> _onInterstitialAdShowFailed;
        /// <summary>
        /// Forwards only; a show failure is not tracked.
        /// </summary>
        private static void Internal_OnInterstitialAdShowFailed(SupersonicError error) {
			if (_onInterstitialAdShowFailed != null) {
                AdsError a = new AdsError(error.getErrorCode(), error.getDescription());
				_onInterstitialAdShowFailed(a);
			}
        }

        private static Action _onInterstitialAdClose;
		/// <summary>
		/// An interstitial close is recorded as ad_completed.
		/// </summary>
		private static void Internal_OnInterstitialAdClose(){
			if (_onInterstitialAdClose != null) {
				_onInterstitialAdClose();
			}
			Instance._attributionTracker.TrackAdEvent(AdEventNames.ad_completed,AdTypes.Interstitial,_adPlacementFlag);
        }

        private static Action _onInterstitialAdClick;
		/// <summary>
		/// A click is recorded in attribution and, optionally, in analytics with the stored
		/// location and rewards.
		/// </summary>
		private static void Internal_OnInterstitialAdClick(){
			if (_onInterstitialAdClick != null) {
				_onInterstitialAdClick();
			}
			Instance._attributionTracker.TrackAdEvent(AdEventNames.ad_clicked,AdTypes.Interstitial,_adPlacementFlag);
			if (Instance.autoTrackAdAnalytics) {
				Instance.TrackAdEvent(AdEventNames.ad_clicked, AdTypes.Interstitial, (!String.IsNullOrEmpty(_locationInGameFlag)?_locationInGameFlag:string.Empty), _adPlacementFlag, string.Empty,string.Empty, _rewardsFlag);
			}

        }

        #endregion

		//DravaRio SDK Wrappers
		// Rewarded Ads
		public bool RewardedAdReady {
			// Asks the agent on every read; nothing is cached.
			get{return Supersonic.Agent.isRewardedVideoAvailable();}
		}

		public void ValidateIntegration(){
			Supersonic.Agent.validateIntegration();
			return;
		}

		private static string _adPlacementFlag = string.Empty;
		private static string _locationInGameFlag = string.Empty;

		/// <summary>
		/// Needs AppConfig loaded by Initialize for the app key.
		/// </summary>
		public void InitRewardedVideoAd(string userId){
			Supersonic.Agent.initRewardedVideo (Instance.AppConfig.SuperSonicAppKey, userId);
		}

		/// <summary>
		/// Rewards from the last successful show call, reused by the reward and click callbacks.
		/// </summary>
		private static List<EconomyWrapper> _rewardsFlag;
		/// <summary>
		/// The flags are stored only when an ad is available, so a call returning false leaves the
		/// previous placement, location and rewards for later callbacks. A null or empty placement
		/// uses the agent's parameterless show call.
		/// </summary>
		public bool ShowRewardedVideoAd(string placementName, string locationInGame = null, List<EconomyWrapper> rewards = null ){

			if (Supersonic.Agent.isRewardedVideoAvailable ()) {
				_adPlacementFlag = placementName;
				_locationInGameFlag = locationInGame;
				_rewardsFlag = rewards;
				if (string.IsNullOrEmpty (placementName)) {
					Supersonic.Agent.showRewardedVideo ();
				} else {
					Supersonic.Agent.showRewardedVideo (placementName);
				}
				return true;
			}
			return false;
		}

		// Interstitial Ads
		public bool InterstitialAdReady {
			get{ return Supersonic.Agent.isInterstitialReady ();}
		}

		/// <summary>
		/// Read by Internal_OnInterstitialAdInitSuccess to decide whether to load right after init.
		/// </summary>
		private static bool _loadInterstitialAfterInit = false;

		/// <summary>
		/// Like InitRewardedVideoAd this needs AppConfig loaded; loadAfterInit only works if
		/// something is subscribed to OnInterstitialAdInitSuccess.
		/// </summary>
		public void InitInterstialAd(string userId, bool loadAfterInit = false){

			_loadInterstitialAfterInit = loadAfterInit;
			Supersonic.Agent.initInterstitial (Instance.AppConfig.SuperSonicAppKey, userId);
		}

		public void LoadInterstitialAd(){
			Supersonic.Agent.loadInterstitial ();
		}

		/// <summary>
		/// Same flag and placement rules as ShowRewardedVideoAd, but locationInGame defaults to ""
		/// instead of null.
		/// </summary>
		public bool ShowInterstitialAd(string placementName, string locationInGame = "", List<EconomyWrapper> rewards = null){

			if (Supersonic.Agent.isInterstitialReady()) {
				_adPlacementFlag = placementName;
				_locationInGameFlag = locationInGame;
				_rewardsFlag = rewards;
				if (string.IsNullOrEmpty (placementName)) {
					Supersonic.Agent.showInterstitial ();
				} else {
					Supersonic.Agent.showInterstitial (placementName);
				}
				return true;
			}
			return false;
		}







		#endregion

        #region Analytics
        /// <summary>
        /// Set by StartAnalyticsTracking; once true, later calls return early, so app start is
        /// tracked at most once per run.
        /// </summary>
        public bool AnalyticsTrackingStarted { get; private set; }


        /// <summary>
        /// Unity calls this on focus changes; only the _awsTracker is informed.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (_awsTracker != null)
            {
                _awsTracker.OnApplicationFocus(focus);
            }
        }
        
        /// <summary>
        /// Builds _awsTracker on this GameObject and a separate persistent GameObject for the CRM
        /// component. InitialiseOnStart is switched off right after creation, and SwrveTracker is
        /// created afterwards.
        /// </summary>
        private void InitializeAnalytics()
        {
            _firstTimeLaunch = IsFirstLaunch;
            _awsTracker = new AWSTracker(gameObject);
            SwrveComponent swrveComp =
                new GameObject("SwrvePrefab", typeof(SwrveComponent)).GetComponent<SwrveComponent>();
            // DontDestroyOnLoad on a component applies to its whole GameObject.
            DontDestroyOnLoad(swrveComp); // Dont let it get destroyed between scene loads
            swrveComp.InitialiseOnStart = false;
            _swrveTracker = new SwrveTracker();
        }

        private IAnalyticsTracker _swrveTracker;
        private IAnalyticsTracker _awsTracker;
        private bool _firstTimeLaunch = false;
        /// <summary>
        /// Public static gate read by the player property setters; until it is true, property
        /// changes are not pushed to the CRM.
        /// </summary>
        public static bool SwrveInitiaized = false;

        /// <summary>
        /// Builds the app-start payload, sends it to both analytics trackers, marks tracking as
        /// started and fires OnDravaRioSDKFullyStarted. On a first launch the payload carries
        /// first_time_launch "true".
        /// </summary>
        private void StartAnalyticsTracking(string playerId)
        {
            if (AnalyticsTrackingStarted)
            {
                TPLogger.LogWarning("[Analytics] Game Start already tracked - not sending this time");
                return;
            }
            Dictionary<string, string> customData = new Dictionary<string, string>();
            // bool.ToString yields "True" or "False", lowered here to "true" or "false".
            customData["first_time_launch"] = _firstTimeLaunch.ToString().ToLower();
            customData["install_mode"] = Application.installMode.ToString();
            customData["device_family"] = TPDeviceInfo.AndroidNativeInfo.deviceFamily;
            if (_firstTimeLaunch)
            {
                // Written only on a first launch.
                PlayerPrefs.SetInt("tp.omniata.firstlaunch", 0);
            }
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackAppStart(playerId, customData);
            }
            if (_swrveTracker != null)
            {


                _swrveTracker.TrackAppStart(playerId, customData);
                
            }

            string trackingReady = NativeUtils.TrackingIsReady();

            AnalyticsTrackingStarted = true;
            if (OnDravaRioSDKFullyStarted != null)
            {
                OnDravaRioSDKFullyStarted();
            }
        }

        /// <summary>
        /// Turns the push payload into string pairs and sends them to _awsTracker as
        /// "crm.push.open"; a payload that fails to parse is logged and nothing is tracked.
        /// </summary>
        private void TrackPushNotifInteraction(string jsonPayload)
        {
            JSONClass payload;
            try
            {
                payload = JSON.Parse(jsonPayload).AsObject;
            }
            catch
            {
                TPLogger.LogWarning("DravaRioSDK.Analytics.TrackPushNotifInteraction - Failed to deserialize pending push pushnotification for tracking: " + jsonPayload);
                return;
            }
            Dictionary<string, string> payloadStrings = new Dictionary<string, string>();
            foreach (KeyValuePair<string, JSONNode> kv in payload)
            {
                // Each JSON value is cast to its string form, so nested structure is flattened
                // into text.
                payloadStrings.Add(kv.Key, ((string) kv.Value));
            }
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackCustomEvent("crm.push.open", payloadStrings);
            }
            
        }
        
        
        /// <summary>
        /// _awsTracker receives every rating message; the CRM tracker only gets has_rated_app set
        /// when the rating completed.
        /// </summary>
        private void TrackAppRatingInteraction(string message, bool hasCompletedRating)
        {
            if (_awsTracker != null)
            {
                _awsTracker.TrackAppRatingInteraction(message);
            }
            if (_swrveTracker != null)
            {
                if (hasCompletedRating)
                {
                    SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>
                    {
                        {"has_rated_app", "true"}
                    });
                }
            }
        }

        /// <summary>
        /// Two epoch timestamps in PlayerPrefs drive the timings: with start 1000, previous step
        /// 1030 and now 1045, the step carries time_since_start "45" and time_since_last "15". The
        /// first call only records the start time and sends neither value. The caller's customData
        /// dictionary is modified in place.
        /// </summary>
        public void TrackFtueStep(string step, int stepNumber, int ftueVersion, Dictionary<string, string> customData = null, bool isCrmEvent = true)
        {
            string ftueStart = PlayerPrefs.GetString("tp.omniata.ftuestarttime", string.Empty);
            string lastFtue = PlayerPrefs.GetString("tp.omniata.ftuelastrogresstime", string.Empty);

            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            
            customData["step"] = step;
            customData["step_number"] = stepNumber.ToString();
            customData["ftue_version"] = ftueVersion.ToString();
            if (!string.IsNullOrEmpty(ftueStart))
            {
                double ftueTimespan = Double.Parse(ftueStart);
                customData["time_since_start"] = (TPUtils.GetCurrentEpocTime() - ftueTimespan).ToString();
            }
            else
            {
                PlayerPrefs.SetString("tp.omniata.ftuestarttime",TPUtils.GetCurrentEpocTime().ToString());
            }
            if (!string.IsNullOrEmpty(lastFtue))
            {
                double lastFtueTimespan = Double.Parse(lastFtue);
                customData["time_since_last"] = (TPUtils.GetCurrentEpocTime() - lastFtueTimespan).ToString();
            }
            // Updated on every step, so time_since_last always measures from the previous call.
            PlayerPrefs.SetString("tp.omniata.ftuelastrogresstime", TPUtils.GetCurrentEpocTime().ToString());
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackFtueStep(customData);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackFtueStep(customData);
            }
        }


        /// <summary>
        /// The tutorial completion goes to attribution and _awsTracker unconditionally, and to the
        /// CRM tracker only when isCrmEvent is true.
        /// </summary>
        public void TrackFtueCompleted(Dictionary<string, string> customData = null, bool isCrmEvent = true)
        {
            if (_attributionTracker != null)
            {
                _attributionTracker.TrackTutorialComplete();
            }
            if (_awsTracker != null)
            {
                _awsTracker.TrackFtueCompleted(customData);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackFtueCompleted(customData);
            }
        }


        /// <summary>
        /// Persists the level in TPLocalData and adds it as current_level; isCrmEvent defaults to
        /// false here, so the CRM sees progression only on request.
        /// </summary>
        public void TrackGameProgression(string newLevel, Dictionary<string, string> customData = null, bool isCrmEvent = false)
        {
            TPLocalData.CurrentLevel = newLevel;
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            customData["current_level"] = newLevel;
            if (_attributionTracker != null)
            {
                _attributionTracker.TrackLevelProgressEvent(newLevel);
            }
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackGameProgression(customData);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackGameProgression(customData);
            }
        }


        /// <summary>
        /// Optional fields are added only when non-empty; network is always present, lowercased
        /// from the enum name.
        /// </summary>
        public void TrackConnect(ConnectedNetworks network, string rewardId = "", string action = "",List<EconomyWrapper> rewards = null, Dictionary<string, string> customData = null, bool isCrmEvent = false)
        {
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            customData["network"] = network.ToString().ToLower();
            if (!String.IsNullOrEmpty(rewardId))
            {
                customData["reward_id"] = rewardId;
            }
            if (!String.IsNullOrEmpty(action))
            {
                customData["action"] = action;
            }
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackConnect(customData, rewards);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackConnect(customData, rewards);
            }
        }
        
        /// <summary>
        /// consecutive_days is always sent, "0" by default.
        /// </summary>
        public void TrackClaimedReward(string rewardType, string rewardId, List<EconomyWrapper> rewards, int consecutiveDays = 0, Dictionary<string, string> customData = null, bool isCrmEvent = false)
        {
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }

            customData["type"] = rewardType;
            customData["reward_id"] = rewardId.ToString();
            customData["consecutive_days"] = consecutiveDays.ToString();
            
            if (_awsTracker != null)
            {
                _awsTracker.TrackClaimedReward(rewards, customData);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackClaimedReward(rewards, customData);
            }
        }
        
        /// <summary>
        /// Returns -1 for Open; for Close it returns the seconds since the last Open, e.g. opened
        /// at 12.5 s of real time and closed at 40.0 s gives 27.5, also sent as time_spent.
        /// </summary>
        public float TrackIapStore(IapStoreActions action, string locationInGame, Dictionary<string, string> customData = null, bool isCrmEvent = false)
        {
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            
            customData["action"] = action.ToString().ToLower();
            customData["location"] = locationInGame;
           
            if (action == IapStoreActions.Open)
            {
                _storeOpenTime = Time.realtimeSinceStartup;
                if (_awsTracker != null)
                {
                    _awsTracker.TrackIapStore(customData, false);
                }
                if (isCrmEvent && _swrveTracker != null)
                {
                    _swrveTracker.TrackIapStore(customData, false);
                }
            }
            else
            {
                float timeSpentInStore = Time.realtimeSinceStartup - _storeOpenTime;
                customData["time_spent"] = timeSpentInStore.ToString();
                
                if (_awsTracker != null)
                {
                    _awsTracker.TrackIapStore(customData, true);
                }
                if (isCrmEvent && _swrveTracker != null)
                {
                    _swrveTracker.TrackIapStore(customData, true);
                }
                return timeSpentInStore;
            }
            return -1;
        }

        /// <summary>
        /// Unlike most track methods there is no isCrmEvent flag: both trackers always receive
        /// currency changes. product_id and quantity are always set, location only when non-empty.
        /// </summary>
        public void TrackGameCurrencyChange(string action, List<EconomyWrapper> economicChange, string itemName = "",
            int itemQuantity = 0, string locationInGame = "", Dictionary<string, string> customData = null)
        {
            if (customData == null)
            {
                customData = new Dictionary<string, string>();
            }
            
            customData["action"] = action;
            customData["product_id"] = itemName;
            customData["quantity"] = itemQuantity.ToString();
            if (!String.IsNullOrEmpty(locationInGame))
            {
                customData["location"] = locationInGame;
            }

            if (_awsTracker != null)
            {
                _awsTracker.TrackGameCurrencyChange(economicChange, customData);
            }

            if (_swrveTracker != null)
            {
                _swrveTracker.TrackGameCurrencyChange(economicChange, customData);
            }

        }
        /// <summary>
        /// The attribution branch depends on receipt_verification_status in customData: if it is
        /// absent the state counts as Passed. A status that names no ADJPVerificationState member
        /// makes Enum.Parse throw ArgumentException.
        /// </summary>
        public void TrackIAP(IapTrackingTypes trackingType, double localRevAmount, string currencyIsoCode, string sku, 
            string receiptData, string transactionId, string locationInGame = "", List<EconomyWrapper> rewards = null, Dictionary<string, string> customData = null)
        {
            if(customData == null) customData = new Dictionary<string, string>();
             if (!String.IsNullOrEmpty(locationInGame))
            {
                customData["location"] = locationInGame;
            }

            // Track event in attributer
            ADJPVerificationState verifyState = ADJPVerificationState.ADJPVerificationStatePassed;
            if (customData.ContainsKey("receipt_verification_status"))
            {
                verifyState = (ADJPVerificationState) Enum.Parse(typeof(ADJPVerificationState), customData["receipt_verification_status"]);
            }

            // Only Passed reaches the attribution tracker's revenue call. OnPurchaseFailed
            // supplies no status key, so its call also takes this branch, carrying trackingType
            // PurchaseFailed.
            if (verifyState == ADJPVerificationState.ADJPVerificationStatePassed)
            {
                if (_attributionTracker != null)
                {
                    _attributionTracker.TrackIAP(trackingType, localRevAmount, currencyIsoCode, sku, transactionId);
                }
            }
            else
            {
                Dictionary<string,string> messageDictionary = new Dictionary<string, string>();
                if (customData != null)
                    messageDictionary = customData;
                if (customData != null && customData.ContainsKey("receipt_verification_message"))
                {
                    messageDictionary["receipt_verification_message"] = customData["receipt_verification_message"];
                }
                if (_attributionTracker != null)
                {
                    // The event name is the state's enum name, e.g.
                    // ADJPVerificationStateNotVerified, and the data includes the verification
                    // keys.
                    _attributionTracker.TrackCustomEvent(verifyState.ToString(), messageDictionary);
                }
            }
            // other trackers
            if (_awsTracker != null)
            {
                // _awsTracker and the CRM tracker receive every purchase regardless of
                // verification state.
                _awsTracker.TrackIAP(trackingType,localRevAmount,currencyIsoCode,sku,receiptData,transactionId,customData,rewards);
            }
            if (_swrveTracker != null)
            {
                _swrveTracker.TrackIAP(trackingType, localRevAmount, currencyIsoCode, sku, receiptData, transactionId, customData, rewards);
            }
        }

        /// <summary>
        /// Called from the customer-support bridge; the CRM tracker never receives the event
        /// itself, only the has_contacted_support attribute when a conversation starts.
        /// </summary>
        private void TrackCSEvent(CSEventNames eventType, Dictionary<string, string> customData = null)
        {
            _attributionTracker.TrackCSEvent(eventType,customData);
            if (_awsTracker != null)
            {
                _awsTracker.TrackCSEvent(eventType,customData);
            }

            if (_swrveTracker != null)
            {
                if (eventType == CSEventNames.conversation_started)
                {
                    SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>
                    {
                        {"has_contacted_support", "true"}
                    });
                }
            }
        }

        /// <summary>
        /// Whenever the CRM tracker exists, every ad event, clicks included, sets has_watched_ad;
        /// the event itself reaches the CRM only with isCrmEvent.
        /// </summary>
        public void TrackAdEvent(AdEventNames action, AdTypes adType, string locationInGame, string placementId = "",
            string adNetwork = "", string rewardId = "",List<EconomyWrapper> rewards = null, Dictionary<string,string> customData = null, bool isCrmEvent = false)
        {
            if (_awsTracker != null)
            {
                _awsTracker.TrackAdEvent(action, adType, locationInGame, placementId, adNetwork, rewardId, rewards, customData);
            }

            if (_swrveTracker != null)
            {
                SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>
                {
                    {"has_watched_ad", "true"}
                });
                if (isCrmEvent)
                {
                    _swrveTracker.TrackAdEvent(action, adType, locationInGame, placementId, adNetwork, rewardId, rewards,
                        customData);
                }
            }
        }

        /// <summary>
        /// Attribution and _awsTracker always receive custom events; the CRM only on request.
        /// </summary>
        public void TrackCustomEvent(string eventName, Dictionary<string, string> customData, bool isCrmEvent = false)
        {
            if (_attributionTracker != null)
            {
                _attributionTracker.TrackCustomEvent(eventName, customData);
            }
            if (_awsTracker != null)
            {
                _awsTracker.TrackCustomEvent(eventName, customData);
            }

            if (isCrmEvent && _swrveTracker != null)
            {
                _swrveTracker.TrackCustomEvent(eventName,customData);
            }
        }

        /// <summary>
        /// Sends an empty data dictionary rather than null.
        /// </summary>
        public void TrackCustomEvent(string eventName, bool isCrmEvent = false)
        {
            TrackCustomEvent(eventName, new Dictionary<string, string>(),isCrmEvent);
        }

        public void TrackPlayerPropertyUpdate()
        {
            if (_awsTracker != null)
            {
                _awsTracker.TrackUserPropertyUpdate();
            }

            if (_swrveTracker != null)
            {
                _swrveTracker.TrackUserPropertyUpdate();
            }
        }

        /// <summary>
        /// Only the attribution tracker receives token-based events.
        /// </summary>
        public void TrackCustomAttributionEvent(string eventToken, string eventName, Dictionary<string, string> eventData)
        {
            if (_attributionTracker != null)
            {
                _attributionTracker.TrackEventWithToken(eventToken, eventName, eventData);
            }
           
        }

        /// <summary>
        /// A null attribution is ignored. The field dictionary is filled only when _awsTracker
        /// exists. The CRM tracker gets "network.campaign" as swrve.referrer_id; with network
        /// "Organic" and no campaign that is "Organic." since concatenating null adds nothing.
        /// </summary>
        public void TrackAttributionChanged(AdjustAttribution attribution)
        {
            Dictionary<string,string> dict = new Dictionary<string, string>();
            if (attribution == null)
            {
                return;
            }

            if (_awsTracker != null)
            {
                if (!String.IsNullOrEmpty(attribution.adgroup))
                {
                    dict["adgroup"] = attribution.adgroup;
                }

                if (!String.IsNullOrEmpty(attribution.campaign))
                {
                    dict["campaign"] = attribution.campaign;
                }

                if (!String.IsNullOrEmpty(attribution.clickLabel))
                {
                    dict["clickLabel"] = attribution.clickLabel;
                }

                if (!String.IsNullOrEmpty(attribution.creative))
                {
                    dict["creative"] = attribution.creative;
                }

                if (!String.IsNullOrEmpty(attribution.network))
                {
                    dict["network"] = attribution.network;
                }

                if (!String.IsNullOrEmpty(attribution.trackerName))
                {
                    dict["trackerName"] = attribution.trackerName;
                }

                if (!String.IsNullOrEmpty(attribution.trackerToken))
                {
                    dict["trackerToken"] = attribution.trackerToken;
                }
               
                _awsTracker.TrackAttributionChanged(dict);
            }
            
            if (_swrveTracker != null)
            {
                dict["swrve.referrer_id"] = attribution.network + "." + attribution.campaign;
                _swrveTracker.TrackAttributionChanged(dict);
            }
        }

        #endregion
        //Push notification interactions
        #region CRM Methods
        public byte[] IosPushToken { get; private set; }
        /// <summary>
        /// Set by GCMRegistrationCallback on success.
        /// </summary>
        public string GcmRegistrationId { get; private set; }

        /// <summary>
        /// Listeners built once by InitializeCRM and attached to the CRM SDK by
        /// RegisterCRMListeners.
        /// </summary>
        private static CRMMessageListener _crmMessageListener;
        private static CRMButtonListener _crmMsgActionListener;
        private static PushNotificationListener _pushNotifListener;

        /// <summary>
        /// Registers with GCM using the configured sender id, then builds the CRM listeners from
        /// the current delegate values. OnAppStateChange and OnInAppMessageAction are required:
        /// each throws NotImplementedException when unsubscribed.
        /// </summary>
        private void InitializeCRM()
        {
            NativeUtils.RegisterWithGcm(AppConfig.GCMSenderId);
            if (OnAppStateChange != null)
            {
                _crmMessageListener = new CRMMessageListener(OnAppStateChange);
            }
            else
            {
                throw new NotImplementedException("Please provide a callback for Application State Changes (DravaRioSDK.OnAppStateChange)");
            }

            if (OnInAppMessageAction != null)
            {
                _crmMsgActionListener = new CRMButtonListener(OnInAppMessageAction);
            }
            else
            {
                throw new NotImplementedException("Please provide a callback for In-Game Message actions (DravaRioSDK.OnInGameMessageAction)");
            }

            // Created even when neither push event has subscribers; its listener fields then stay
            // unset.
            _pushNotifListener = new PushNotificationListener();
            if (OnPushNotificationReceived != null)
            {
                _pushNotifListener.pushReceivedListener = OnPushNotificationReceived;
            }
            if (OnPushNotificationOpened != null)
            {
                _pushNotifListener.pushOpenedListener = OnPushNotificationOpened;
            }
        }

        /// <summary>
        /// Called both from the PlayerID setter and from init, so the callback is removed before
        /// being added to avoid a double subscription; does nothing before InitializeAnalytics has
        /// created the CRM tracker.
        /// </summary>
        private void RegisterCRMListeners()
        {
            if (_swrveTracker != null)
            {
                TPLogger.Log("Registering CRM listeners");
                SwrveComponent.Instance.SDK.GlobalMessageListener = _crmMessageListener;
                SwrveComponent.Instance.SDK.GlobalCustomButtonListener = _crmMsgActionListener;
                SwrveComponent.Instance.SDK.PushNotificationListener = _pushNotifListener;
                SwrveComponent.Instance.SDK.ResourcesUpdatedCallback -= Internal_OnResourcesChanged;
                SwrveComponent.Instance.SDK.ResourcesUpdatedCallback += Internal_OnResourcesChanged;
            }
        }

        /// <summary>
        /// Static bridge so the CRM SDK's resource callback reaches the game's OnResourcesChanged
        /// subscribers.
        /// </summary>
        private static void Internal_OnResourcesChanged()
        {
            if (_onResourcesChanged != null)
            {
                _onResourcesChanged();
            }
        }

        private IEnumerator CheckForIosPushTokenRoutine()
        {
            yield break;
        }

        /// <summary>
        /// Requests Notification/badge permissions to iOS, on success invokes a callback consumed elsewhere in SDK
        /// </summary>
        public void RequestNotificationPermissions()
        {
            // Both analytics trackers are asked to enable push, each only when it exists.
            if (_awsTracker != null)
            {
                _awsTracker.EnablePush();
            }
            if (_swrveTracker != null)
            {
                _swrveTracker.EnablePush();
            }
        }

        /// <summary>
        /// Writes straight into the CRM component's config, so it needs the component created by
        /// InitializeAnalytics. The material resource name is used for both the material and the
        /// large icon.
        /// </summary>
        public static void SetCustomRemotePushNotificationIcon(string resourceName, string matetialResourceName, int acceentColor)
        {
            SwrveComponent.Instance.Config.GCMPushNotificationIconId = resourceName;
            SwrveComponent.Instance.Config.GCMPushNotificationMaterialIconId = matetialResourceName;
            SwrveComponent.Instance.Config.GCMPushNotificationLargeIconId = matetialResourceName;
            SwrveComponent.Instance.Config.GCMPushNotificationAccentColor = acceentColor;
        }
        public static void SetCustomLocalNotificationIcon(string resourceName)
        {
            NativeUtils.SetCustomPushNotificationIconResource(resourceName);
        }

        public static void SetCustomLocalNotificationSound(string resourceName)
        {
            NativeUtils.SetCustomPushNotificationSoundResource(resourceName);
        }

        public void ScheduleLocalNotification(string title, string message, int delayInSeconds, string soundName = null)
        {
            NativeUtils.ScheduleLocalNotification(title, message, delayInSeconds);
        }

        public void ClearAllLocalNotifications()
        {
            NativeUtils.ClearAllLocalNotifications();
        }

        /// <summary>
        /// Both CRM property updates are dropped silently when the CRM tracker does not exist yet.
        /// </summary>
        private void UpdateCRMPlayerProperty(string propName, string propValue)
        {
            if (_swrveTracker != null)
            {
                _swrveTracker.SetPlayerProperty(propName, propValue);
            }
        }

        private void UpdateCRMPlayerProperties(Dictionary<string, string> playerProperties)
        {
            if (_swrveTracker != null)
            {
                _swrveTracker.SetPlayerProperties(playerProperties);
            }
        }

        /// <summary>
        /// All three resource getters read straight from the CRM SDK's ResourceManager, so they
        /// need SwrveComponent to exist.
        /// </summary>
        public Dictionary<string, SwrveResource> GetAllPlayerResources()
        {
            return SwrveComponent.Instance.SDK.ResourceManager.UserResources;
        }

        public SwrveResource GetResource(string resurceId)
        {
            return SwrveComponent.Instance.SDK.ResourceManager.GetResource(resurceId);
        }

        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            return SwrveComponent.Instance.SDK.ResourceManager.GetResourceAttribute(resourceId, attributeName,
                defaultValue);
        }

        //TP.GcmRegistrationCallback
        public void GCMRegistrationCallback(string registrationId)
        {
            if (string.IsNullOrEmpty(registrationId))
            {
                TPLogger.LogWarning("GCM Registration failed");
            }
            else
            {
                TPLogger.Log("GCM Registered with ID: " + registrationId);
                GcmRegistrationId = registrationId;
                if (OnAndroidGcmRegistrationIdRetrieved != null)
                {
                    OnAndroidGcmRegistrationIdRetrieved(registrationId);
                }
            }
        }

        /// <summary>
        /// Native entry point for push-launch payloads; tracking goes through
        /// TrackPushNotifInteraction.
        /// </summary>
        public void LaunchFromPushNotitification(string jsonPushPayload)
        {
            TPLogger.Log("Received payload from push interaction: " + jsonPushPayload);
            TrackPushNotifInteraction(jsonPushPayload);
        }

        /// <summary>
        /// Passes the raw URL data on unchanged.
        /// </summary>
        public void UrlDataReceived(string urlData)
        {
            if (OnDeeplinkData != null)
            {
                OnDeeplinkData(urlData);
            }
        }
        #endregion

        #region Customer Support

        private void InitCSManager()
        {
        }
        
        #region Native Bridge Methods and Callbacks
        public void updateMetaData()
        {
        }

        /// <summary>
        /// A non-numeric string is ignored without raising the event; "3" raises it with 3.
        /// </summary>
        public void didReceiveNotificationCount(string countStr)
        {
            int count = 0;
            if (int.TryParse(countStr, out count))
            {
                if (OnCsNotificationCountReceived != null)
                {
                    OnCsNotificationCountReceived(count);
                }
            }
        }

        /// <summary>
        /// Alias that reuses the same parsing.
        /// </summary>
        public void didReceiveNotification(string newMessagesCount)
        {
            didReceiveNotificationCount(newMessagesCount);
        }

        /// <summary>
        /// Tracking happens before the game event is raised.
        /// </summary>
        public void helpshiftSessionBegan(string response)
        {
            TrackCSEvent(CSEventNames.session_begin, new Dictionary<string, string>());
            if (OnCsSessionBegan != null)
            {
                OnCsSessionBegan(response);
            }
        }

        public void helpshiftSessionEnded(string response)
        {
            TrackCSEvent(CSEventNames.session_end, new Dictionary<string, string>());
            if (OnCsSessionEnded != null)
            {
                OnCsSessionEnded(response);
            }
        }

        public void newConversationStarted(string response)
        {
            TrackCSEvent(CSEventNames.conversation_started, new Dictionary<string, string>());
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other text is tracked as the generic
        /// helpshift_reply status.
        /// </summary>
        public void userRepliedToConversation(string response)
        {
            if (response.Equals("User accepted the solution"))
            {
                TrackCSEvent(CSEventNames.conversation_reply,new Dictionary<string, string>{{"status", "helpshift_reply_solution_accepted"}});
            }
            else if (response.Equals("User rejected the solution"))
            {
                TrackCSEvent(CSEventNames.conversation_reply,new Dictionary<string, string>{{"status", "helpshift_reply_solution_rejected"}});
            }
            else
            {
                TrackCSEvent(CSEventNames.conversation_reply,new Dictionary<string, string>{{"status", "helpshift_reply"}});
            }
        }
        /// <summary>
        /// The response is parsed with MiniJSON; only a "rating" key produces a completed_survey
        /// event, its value converted to text, e.g. 5 becomes "5".
        /// </summary>
        public void userCompletedCustomerSatisfactionSurvey(string response)
        {
            Dictionary<string, object> responseDict = Json.Deserialize(response) as Dictionary<string, object>;
            if (responseDict.ContainsKey("rating"))
            {
                TrackCSEvent(CSEventNames.completed_survey,
                    new Dictionary<string, string> {{"rating", responseDict["rating"].ToString()}});
            }
        }

        /// <summary>
        /// Messages map to AppReviewResponses only while _reviewResponseHandler is set; tracking
        /// always runs, and hasCompletedRating is true only for the success string with a handler
        /// present.
        /// </summary>
        public void alertToRateAppAction(string message)
        {
            bool hasCompletedRating = false;
            if (_reviewResponseHandler != null)
            {
                if (message == "HS_RATE_ALERT_CLOSE")
                {
                    _reviewResponseHandler(AppReviewResponses.Closed);
                }
                else if (message == "HS_RATE_ALERT_FAIL")
                {
                    _reviewResponseHandler(AppReviewResponses.Fail);
                }
                else if (message == "HS_RATE_ALERT_FEEDBACK")
                {
                    _reviewResponseHandler(AppReviewResponses.Feedback);
                }
                else if (message == "HS_RATE_ALERT_SUCCESS")
                {
                    _reviewResponseHandler(AppReviewResponses.Success);
                    hasCompletedRating = true;
                }
                else
                {
                    _reviewResponseHandler(AppReviewResponses.Other);
                }
            }
            TrackAppRatingInteraction(message, hasCompletedRating);
        }
        #endregion Native Bridge Methods and Callbacks
        public bool PrepareCustomerSupport()
        {
            return false;
        }

        public bool ShowCustomerSupport()
        {
            return false;
        }

        public void RequestCustomerSupportNotificationCount()
        {
            return;
        }

        public static void AddCustomerSupportTags(List<string> tags)
        {
            return;
        }

        public static void RemoveCustomerSupportTags(List<string> tags)
        {
            return;
        }
        #endregion

        #region AppReviewPrompt

        public void ShowAppRatingDialog(string reviewUrl, Action<AppReviewResponses> reponseHandler)
        {
        }
        
        #endregion
        #region Android Specific Methods

        #region Android Permission Requests

        /// <summary>
        /// The int returned by the Java side is cast directly to AndroidPermissionStatusResponse,
        /// so the enum values must match the native codes.
        /// </summary>
        public AndroidPermissionStatusResponse GetAndroidPermissionStatus(string permission)
        {
            using (var unitySupportClass = new AndroidJavaClass("com.dravario.unitytools.UnitySupport"))
            {
                int checkResult =
                    unitySupportClass.CallStatic<int>("getPermissionStatus", GetDravaRioActivity(), permission);

                return (AndroidPermissionStatusResponse) checkResult;
            }
        }

        /// <summary>
        /// All requested permissions go to the Java helper in one call with the activity.
        /// </summary>
        public void RequestAndroidPermissions(string[] permissions)
        {
            using (var unitySupportClass = new AndroidJavaClass("com.dravario.unitytools.UnitySupport"))
            {
                unitySupportClass.CallStatic("requestPermission", GetDravaRioActivity(), permissions);
            }
        }

        /// <summary>
        /// Used by TPAndroidPermissionCallback to tell a plain denial from one the user asked never
        /// to be shown again.
        /// </summary>
        public bool GetAndroidShouldShowPermissionRationale(string permission)
        {
            // Grab activity class
            AndroidJavaObject currentActivity = GetDravaRioActivity();

            using (var unitySupport = new AndroidJavaClass("com.dravario.unitytools.UnitySupport"))
            {
                return unitySupport.CallStatic<bool>("shouldShowRequestPermissionRationale", currentActivity, permission);
            }
        }

        /// <summary>
        /// The native message may carry several JSON results joined by '|'; each is parsed
        /// separately. Parsing only happens when someone subscribes to OnAndroidPermissionCallback.
        /// </summary>
        public void TPAndroidPermissionCallback(string jsonMsg)
        {
            TPLogger.LogWarning("DravaRioSDK, AndroidPermissionCallback - Response received from requesting native permissions: " + jsonMsg);
            
            
            if (OnAndroidPermissionCallback != null)
            {
                List<AndroidPermissionRequestResult> results = new List<AndroidPermissionRequestResult>();
                string[] splitOnMultiple = jsonMsg.Split('|');
                foreach (var item in splitOnMultiple)
                {
                    AndroidPermissionRequestResult result =
                        JsonUtility.FromJson<AndroidPermissionRequestResult>(item);
                    // A denial with no rationale to show is marked NeverAskAgain; this makes one
                    // extra native call per denied permission.
                    if (result.Status == NativeAndroidPermissionStatus.PERMISSION_DENIED &&
                        !GetAndroidShouldShowPermissionRationale(result.Permission))
                    {
                        result.NeverAskAgain = true;
                    }
                    results.Add(result);
                }
                OnAndroidPermissionCallback(results);
            }
        }


       
        #endregion

        public void GotoAndroidAppSettings()
        {
            AndroidJavaObject currentActivity = GetDravaRioActivity();
            using (var unitySupport = new AndroidJavaClass("com.dravario.unitytools.UnitySupport"))
            {
                unitySupport.CallStatic("gotoAppSettings", currentActivity);
            }

        }
        
        #endregion Android Specific Methods

        #region Internal Members

        /// <summary>
        /// The class handle is disposed by the using block, but the returned activity object is a
        /// separate reference and stays usable.
        /// </summary>
        private AndroidJavaObject GetDravaRioActivity()
        {
            using (var uPlayerClass = new AndroidJavaClass(ROOT_ACTIVITY_NAME))
            {
                return uPlayerClass.GetStatic<AndroidJavaObject>("activity");
                
            }
        }
        #region In-app purchasing

        /// <summary>
        /// Backing delegates for the public purchasing events.
        /// </summary>
        private static Action<UnityEngine.Purchasing.IStoreController> _onPurchasingInitialized;
        private static Action<string> _onPurchasingInitializeFailure;
        private static Action<Product, string> _onProductPurchaseFailed;
        private static Action<PurchaseEventArgs> _onProductPurchaseSuccess;
        //Adjust receipt Verification listener delegate
        private static Action<ADJPVerificationInfo, Product> _onPurchaseVerificationComplete;

        /// <summary>
        /// Set by InitPurchasing; controls both automatic verification in ProcessPurchase and
        /// failure tracking in OnPurchaseFailed.
        /// </summary>
        private bool _autoVerifyReceiptsAndTrack; 
        
        /// <summary>
        /// Single slot for the product whose verification is in flight; cleared when the
        /// verification result has been handled.
        /// </summary>
        private Product _pendingVerificationProduct = null;

        /// <summary>
        /// Context from PurchaseProduct, consumed and reset by the failure or verification
        /// tracking.
        /// </summary>
        private List<EconomyWrapper> _pendingPurchaseRewards;
        private string _pendingPurchaseLocation;

        private IStoreController controller;
        private IExtensionProvider extensions;
        /// <summary>
        /// Becomes true only in OnInitialized; PurchaseProduct and ListAvailableProducts check it.
        /// </summary>
        private bool purchasingAvailable;

        // Init the IAP stuffs...
        public bool PuchasingAvailable
        {
            get { return purchasingAvailable; }
        }
        
        /// <summary>
        /// Every product is registered as Consumable under its iOS and Android store ids; this
        /// component is the IStoreListener that receives the results.
        /// </summary>
        public void InitPurchasing(List<CrossPlatformProduct> products, bool autoVerifyReceiptsAndTrack = true)
        {
            _autoVerifyReceiptsAndTrack = autoVerifyReceiptsAndTrack;
            
            var builder = ConfigurationBuilder.Instance(
                StandardPurchasingModule.Instance());
            foreach (CrossPlatformProduct product in products)
            {
                builder.AddProduct(product.ReferenceName, ProductType.Consumable, new IDs{
                    {product.IosId, AppleAppStore.Name},
                    { product.AndroidId, GooglePlay.Name }
                });
            }
             
            UnityPurchasing.Initialize(this, builder);
        }
        
        
        /// <summary>
        /// Unity IAP calls this when initialization succeeds; the controller and extensions are
        /// kept for later purchases.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
            purchasingAvailable = true;
            if (_onPurchasingInitialized != null)
            {
                _onPurchasingInitialized(controller);
            }
        }

        /// <summary>
        /// The reason reaches subscribers as its enum name.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason reason)
        {
            if (_onPurchasingInitializeFailure != null)
            {
                _onPurchasingInitializeFailure(reason.ToString());
            }
        }

        /// <summary>
        /// Always returns Complete right away; verification, when enabled, runs asynchronously and
        /// its result does not change this return value.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs pEvtArgs)
        {
            if (_onProductPurchaseSuccess != null)
            {
                _onProductPurchaseSuccess(pEvtArgs);
            }
            
            
            if (_autoVerifyReceiptsAndTrack)
            {
                
                TPLogger.Log("Auto purchase verification enabled - verifying purchase now");
                VerifyReceipt(pEvtArgs.purchasedProduct);
            }
            
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Notifies subscribers, then, with auto tracking on, tracks a PurchaseFailed IAP with the
        /// reason as receipt_verification_message and no receipt, and clears the pending context.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            TPLogger.Log(string.Format("[Purchasing] Purchase failed for {0} with reason: {1}", product.definition.storeSpecificId, reason));
            
            if(_onProductPurchaseFailed != null)
            {
                _onProductPurchaseFailed(product, reason.ToString());
            }

            if (_autoVerifyReceiptsAndTrack)
            {
                int trackingType = (int) IapTrackingTypes.PurchaseFailed;
                // localizedPrice is a decimal; it is converted to double for tracking.
                double localRevenue = Convert.ToDouble(product.metadata.localizedPrice);
                string currencyType = product.metadata.isoCurrencyCode;
                string sku = product.definition.storeSpecificId;
                string transactionId = (string.IsNullOrEmpty(product.transactionID)) ? string.Empty : product.transactionID;
                string location = _pendingPurchaseLocation;
                
                List<EconomyWrapper> rewardsToSend = _pendingPurchaseRewards;
                var extraInfo =new Dictionary<string, string>{{"receipt_verification_message", reason.ToString()}};
                
                TrackIAP((IapTrackingTypes) trackingType, localRevenue, currencyType, sku, null, transactionId,
                    location, rewardsToSend,extraInfo);
                _pendingPurchaseRewards = null;
                _pendingPurchaseLocation = null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array while purchasing is unavailable.
        /// </summary>
        public Product[] ListAvailableProducts()
        {
            if (!purchasingAvailable)
            {
                Debug.Log("ListAvailableProducts - purchasing not available");
                return null; 
            }
            return controller.products.all;
        }

        public void PurchaseProduct(string productId)
        {
            PurchaseProduct(productId, null, string.Empty);
        }

        /// <summary>
        /// Rewards and location are stored before the availability check, so they are kept even
        /// when the call returns without buying. The install key is passed as the developer
        /// payload.
        /// </summary>
        public void PurchaseProduct(string productId, List<EconomyWrapper> rewards, string location)
        {
            _pendingPurchaseRewards = rewards;
            _pendingPurchaseLocation = location;
            if (!purchasingAvailable)
            {
                Debug.Log("PurchaseProduct - purchasing not available");
                return;
            }
            controller.InitiatePurchase(productId, TPDeviceInfo.InstallKey);
        }

        /// <summary>
        /// Digs through the Unity IAP receipt JSON: Payload, then its json field, to reach
        /// productId and purchaseToken, which AdjustPurchase verifies with the Android verifier.
        /// Only one verification can be pending: a second call before the result arrives replaces
        /// the product that the result will be applied to.
        /// </summary>
        public void VerifyReceipt(Product product)
        {
            
            Receipt googleReceipt = JsonUtility.FromJson<Receipt>(product.receipt);

            _pendingVerificationProduct = product;
            
            AndroidReceiptPayload receiptPayload = JsonUtility.FromJson<AndroidReceiptPayload>(googleReceipt.Payload);
            AndroidReceiptPayloadJson purchasedProduct =
                JsonUtility.FromJson<AndroidReceiptPayloadJson>(receiptPayload.json);
            
            AdjustPurchase.VerifyPurchaseAndroid(purchasedProduct.productId, purchasedProduct.purchaseToken,
                TPDeviceInfo.InstallKey, VerificationInfoDelegate,"AdjustPurchase");
        }

        /// <summary>
        /// The upload is handed to BackgroundWorker to run on the main thread rather than executed
        /// directly.
        /// </summary>
        public void UploadReceipt(string transactionId, string receiptPayload)
        {
            BackgroundWorker.ExecuteInMainThread((() =>
            {
                ReceiptUploader.PostReceipt(this,transactionId,receiptPayload);
            }));
        }

        /// <summary>
        /// Does no work in the callback itself; it queues QuedVerificationInfoDelegate as a
        /// coroutine on TPMainThreadDispatcher.
        /// </summary>
        private void VerificationInfoDelegate(ADJPVerificationInfo verificationInfo) {
            
            TPMainThreadDispatcher.Instance.Enqueue(QuedVerificationInfoDelegate(verificationInfo));
            
        }
        
        /// <summary>
        /// Passed, Unknown and NotVerified all upload the receipt and track
        /// SuccessAutoDetermineTestMode; any other state tracks VerificationFailed without upload.
        /// Because the status is passed on, TrackIAP sends only Passed to attribution revenue and
        /// the other two as a custom attribution event.
        /// </summary>
        IEnumerator QuedVerificationInfoDelegate(ADJPVerificationInfo verificationInfo)
        {
            TPLogger.Log(string.Format("[Purchasing] Verification completed with result {0} and message: {1}", verificationInfo.VerificationState, verificationInfo.Message));
            if (_autoVerifyReceiptsAndTrack)
            {
                Receipt googleReceipt = JsonUtility.FromJson<Receipt>(_pendingVerificationProduct.receipt);
                var trackingType = IapTrackingTypes.SuccessAutoDetermineTestMode;
                if (verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStatePassed ||
                    verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStateUnknown ||
                    verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStateNotVerified)
                {
                    UploadReceipt(_pendingVerificationProduct.transactionID, googleReceipt.Payload);
                }
                else
                {
                    trackingType = IapTrackingTypes.VerificationFailed;
                }
                TrackIAP(trackingType,
                    Convert.ToDouble(_pendingVerificationProduct.metadata.localizedPrice),
                    _pendingVerificationProduct.metadata.isoCurrencyCode,
                    _pendingVerificationProduct.definition.storeSpecificId, googleReceipt.Payload,
                    _pendingVerificationProduct.transactionID, _pendingPurchaseLocation, _pendingPurchaseRewards,
                    new Dictionary<string, string>
                        {{"receipt_verification_status", verificationInfo.VerificationState.ToString()}, 
                            {"receipt_verification_message", verificationInfo.Message}});
                // Reset so the next purchase does not inherit this purchase's rewards or location.
                _pendingPurchaseRewards = null;
                _pendingPurchaseLocation = null;
            }
            if (_onPurchaseVerificationComplete != null)
            {
                _onPurchaseVerificationComplete(verificationInfo, _pendingVerificationProduct);
            }
            // Cleared after the verification event, so subscribers still receive the product.
            _pendingVerificationProduct = null;
            
            yield return null;
        }
        
        #endregion


        #region TP Unity REST API
        /// <summary>
        /// Prefers the id from this run's registration and falls back to the persisted one; empty
        /// means the device has never registered.
        /// </summary>
        public string Tpdid
        {
            get
            {
                if (string.IsNullOrEmpty(_tpdid))
                {
                    return TPLocalData.Tpdid;
                }
                return _tpdid;
            }
        }

        /// <summary>
        /// True if either the persisted flag or this run's registration marks the device as a test
        /// device.
        /// </summary>
        public bool IsTestDevice
        {
            get
            {
                if (TPLocalData.HasPersistedTestDeviceFlag || _testDevice)
                {
                    return true;
                }
                return false;
            }
        }
        
        #region Device Registration

        private string _tpdid = string.Empty;
        /// <summary>
        /// Starts true so InternalInitializeRoutine waits on a device without a stored id until
        /// registration ends or times out.
        /// </summary>
        private bool _pendingRegistration = true;

        /// <summary>
        /// Registers this device in the SDK service and updates Tpdid with the registration result
        /// </summary>
        private void RegisterDevice()
        {
           
            // The payload always reports platform "android" and uses the advertising id and
            // Android id as primary and secondary ids.
            RegistrationData regData = new RegistrationData();
            regData.tpdid = Tpdid;
            regData.device_name = TPDeviceInfo.DeviceName;
            regData.device_model = TPDeviceInfo.DeviceModel;
            regData.platform = "android";
            regData.primary_id = TPDeviceInfo.Gaid;
            regData.secondary_id = TPDeviceInfo.AndroidId; ;
            StartCoroutine(RegisterDeviceRoutine(regData));
        }

        /// <summary>
        /// Offline retry loop: every pass waits 5 seconds. After the second wait (about 10 s)
        /// _pendingRegistration is cleared so init continues without registration; after the
        /// twelfth wait (about 60 s) completion is reported with null and the routine stops.
        /// Regaining connectivity at any point leaves the loop and sends the request.
        /// </summary>
        private IEnumerator RegisterDeviceRoutine(RegistrationData regData)
        {
            #region Connectivity Check and Timeout Handling
            // Check connectivity and handle timeouts - just proceed without doing analytics if timeout occurs

            float registrationStartTime = 0, registrationEndTime = 0;
            int retryAttempts = 0;
            float currentRetryInterval = 5.0f; //5 seconds for now
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                TPLogger.LogWarning(string.Format("Device Registration internet connectivity failure, attempt {0}. Retrying device registration in 5 seconds...", retryAttempts +1), false);

                yield return new WaitForSeconds(currentRetryInterval);

                if (retryAttempts == 1)
                {
                    TPLogger.LogWarning("Device Registration connectivity timeout level 1 - continuing init without registration info", false);
                    _pendingRegistration = false;
                }

                if (retryAttempts == 11)
                {
                    if (OnDeviceRegistrationComplete != null)
                    {
                        OnDeviceRegistrationComplete(null);
                    }
                    TPLogger.LogWarning("Device Registration connectivity timeout level 2 - stopping registration attempts completely", false);
                    yield break;
                }

                retryAttempts++;
            }

          
            #endregion

            // The form only lets UnityWebRequest.Post build a POST request; its body is replaced
            // below with the raw UTF-8 JSON from TransmitRegData.
            WWWForm form = new WWWForm();
            
            form.AddField("placeholder", "none");
            
            TPLogger.Log("Registering device with properties:\n" + regData.ToJson(), false);

            TransmitRegData trData = new TransmitRegData(regData);
            
            var transmitData = System.Text.Encoding.UTF8.GetBytes(trData.ToJson());
            
            using (UnityWebRequest webRequest = UnityWebRequest.Post(_registrationEndpoint, form))
            {
                UploadHandlerRaw uploadHandler = new UploadHandlerRaw(transmitData);
                webRequest.uploadHandler = uploadHandler;
                
                // Authenticates the request with the API key from AppConfig.
                webRequest.SetRequestHeader("x-api-key", AppConfig.TpApiKey);
                
                registrationStartTime = Time.realtimeSinceStartup;
                yield return webRequest.Send();

                #region InternetErrorHandling

                // Transport errors report completion with null; _pendingRegistration is then
                // cleared after the branch.
                if (webRequest.isError)
                {
                    TPLogger.LogWarning("Registration failed:\n" + webRequest.error, false);
                    registrationEndTime = Time.realtimeSinceStartup;
                    if (OnDeviceRegistrationComplete != null)
                    {
                        OnDeviceRegistrationComplete(null);
                    }
                }
                #endregion InternetErrorHandling
                else
                {
                    registrationEndTime = Time.realtimeSinceStartup;
                    //Parse the response as a RegistrationResponse
                    string responseJson = webRequest.downloadHandler.text;
                    string decodedResponseString = null;
                    try
                    {
                        // The reply is expected in the same TransmitRegData envelope as the
                        // request; anything that fails to parse leaves the string null.
                        decodedResponseString = JsonUtility.FromJson<TransmitRegData>(responseJson).DecodedDataAsJsonString;
                    }
                    catch
                    {
                        //Not a registration answer, e.g. an error page - handled as an undecodable response below
                    }


                    // An undecodable reply counts as a failed registration: completion with null
                    // and an early exit, so _pendingRegistration is cleared here.
                    if (string.IsNullOrEmpty(decodedResponseString))
                    {
                        TPLogger.LogWarning("Error decoding device registration response: " + responseJson, false);
                        _pendingRegistration = false;
                        if (OnDeviceRegistrationComplete != null)
                        {
                            OnDeviceRegistrationComplete(null);
                        }
                        yield break;

                    }
                    TPLogger.Log("Registration JSON reponse:" + decodedResponseString, false);
                    RegistrationResponse registrationResponse = JsonUtility.FromJson<RegistrationResponse>(decodedResponseString);

                    // Success requires a non-empty tpdid. The id and test flag are kept in memory
                    // and persisted, and mirrored as custom player properties, which persist them
                    // again and reach the CRM once SwrveInitiaized is true.
                    if (registrationResponse != null && !string.IsNullOrEmpty(registrationResponse.tpdid))
                    {
                        registrationResponse.duration = registrationEndTime - registrationStartTime;
                        _tpdid = registrationResponse.tpdid;
                        _testDevice = registrationResponse.test_device;
                        TPLocalData.Tpdid = _tpdid;
                        TPLocalData.HasPersistedTestDeviceFlag = _testDevice;
                        SetPlayerCustomProperty("tpdid", _tpdid);
                        // bool.ToString stores "True" or "False".
                        SetPlayerCustomProperty("test_device", _testDevice.ToString());

                        if (!string.IsNullOrEmpty(registrationResponse.message))
                        {
                            TPLogger.Log("Registration message: " + registrationResponse.message, false);
                        }

                        if (!string.IsNullOrEmpty(registrationResponse.error))
                        {
                            TPLogger.Log("Registration error: " + registrationResponse.error, false);
                        }

                        // The test-device alert appears only outside sandbox mode.
                        if (!AppConfig.SandboxMode && _testDevice)
                        {
                            NativeUtils.ShowNativeAlert(new DialogConfig("Test Device",
                                "This device is currently registered as a test device on DravaRio's system", "Ok"));
                        }
                    }
                    else
                    {
                        // A decoded reply without tpdid still raises completion below with that
                        // response object.
                        TPLogger.LogWarning("Returned TPDID is empty", false);
                    }

                    if (OnDeviceRegistrationComplete != null)
                    {
                        OnDeviceRegistrationComplete(registrationResponse);
                    }

                }
                // Reached after a transport error or a decoded reply; the early-exit path clears
                // the flag itself.
                _pendingRegistration = false;
            }
        }

        #endregion //DravaRio REST API - Device Registration

        #endregion
        #endregion


        #region Internal Members Variables

        private string _playerId = string.Empty;

        private static Action _onResourcesChanged;
        private Action<AppReviewResponses> _reviewResponseHandler;
        /// <summary>
        /// Public switch read by the ad callbacks; when false they still track attribution but skip
        /// TrackAdEvent.
        /// </summary>
        public bool autoTrackAdAnalytics = true;

        private CustomerSupportManager _csManager = null;
        /// <summary>
        /// Starts at -1 and is set by TrackIapStore on every Open.
        /// </summary>
        private float _storeOpenTime = -1;
        private bool _testDevice = false;

        #endregion
        
        #region misc
        /// <summary>
        /// Action to call when the configuration/init is complete
        /// </summary>
        public static Action OnDravaRioSDKFullyStarted;
        #endregion

        #region Native Methods and callbacks - Alerts

        /// <summary>
        /// Shows a native dialog by using traditional button handlers for each button 
        /// </summary>
        /// <param name="title">Title text</param>
        /// <param name="message">Message</param>
        /// <param name="btnLabelA">Label of the dialog primary positive button</param>
        /// <param name="btnLabelB">Label of the dialog secondary negative button</param>
        /// <param name="btnHandlerA">Handler to trigger when primary positive button is tapped</param>
        /// <param name="btnHandlerB">Handler to trigger when secondary negative button is tapped</param>
        public void ShowNativeAlert(string title, string message, string btnLabelA, string btnLabelB, Action btnHandlerA,
            Action btnHandlerB)
        {
            // Handlers live in single slots, so opening another dialog before this one is answered
            // replaces them.
            DialogConfig config = new DialogConfig(title, message, btnLabelA, btnLabelB);
            OnNativeDialogResponseParamertizedA = btnHandlerA;
            OnNativeDialogResponseParamertizedB = btnHandlerB;
            NativeUtils.ShowNativeAlert(config);
        }

        public void ShowNativeAlert(string title, string message, string btnLabel, Action btnHandler)
        {
            DialogConfig config = new DialogConfig(title, message, btnLabel);
            // Only slot A is set; TPAlertCallback clears both slots after every response, so no
            // earlier B handler survives a completed dialog.
            OnNativeDialogResponseParamertizedA = btnHandler;
            NativeUtils.ShowNativeAlert(config);
        }

        /// <summary>
        /// Native callback: exactly "positive" runs handler A, any other text runs handler B, and
        /// both slots are cleared so each handler fires at most once.
        /// </summary>
        public void TPAlertCallback(string dialogResult)
        {
            if (dialogResult == "positive")
            {
                if (OnNativeDialogResponseParamertizedA != null)
                {
                    OnNativeDialogResponseParamertizedA();
                }
            }
            else
            {
                if (OnNativeDialogResponseParamertizedB != null)
                {
                    OnNativeDialogResponseParamertizedB();
                }
            }
            OnNativeDialogResponseParamertizedA = null;
            OnNativeDialogResponseParamertizedB = null;
        }

        //Tracks the primary button press
        private Action OnNativeDialogResponseParamertizedA;
        private Action OnNativeDialogResponseParamertizedB;
        #endregion Native Methods and callbacks - Alerts
        /// <summary>
        /// Created in InternalInitializeRoutine; the ad callbacks and TrackCSEvent use it without
        /// checking for null.
        /// </summary>
        private IAttributionTracker _attributionTracker;
        private TPBackgroundWorker _backgroundWorker;
    }
}
