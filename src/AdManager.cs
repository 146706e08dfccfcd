/*
 * Shows rewarded video and interstitial ads and reports each outcome to a callback from the
 * caller. In the Unity Editor, both show methods skip the SDK and fake a three-second ad. On a
 * device, each show method first checks the storage permission and then compares the daily ad
 * counter with a limit taken from runtime variables. SDK events are subscribed in Start and
 * removed in OnDestroy; they pause or resume game time and music and resolve the stored callback.
 */
using UnityEngine;
using System;
using DravaRio;
using DG.Tweening;

public class AdManager : MonoBehaviour
{
    public static AdManager Instance;

    /// <summary>
    /// This default is replaced by the runtime variable on every show call before it is compared.
    /// </summary>
    private int _maxAdsAllowed = 20;

    /// <summary>
    /// Every ad shown on a device needs all of these permissions; when any is missing, a popup is
    /// shown instead of the ad.
    /// </summary>
    private readonly string[] _requiredPermissions =
    {
        "android.permission.WRITE_EXTERNAL_STORAGE"
    };

    /// <summary>
    /// Called when video is done
    /// </summary>
    private Action<bool> _onCompleteCallback;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // The SDK events are static, so these subscriptions stay alive until OnDestroy removes
        // them.
        RegisterListeners();
    }

    /// <summary>
    /// Passes AWSManager's current Cognito ID as the user ID; that value stays null until
    /// AWSManager has read a cached identity or received a new one.
    /// </summary>
    public void Initialize()
    {
        DravaRioSDK.Instance.InitInterstialAd(AWSManager.Instance.GetCognitoId(), true);
        DravaRioSDK.Instance.InitRewardedVideoAd(AWSManager.Instance.GetCognitoId());
    }

    #region Register and Unregister Listeners

    private void RegisterListeners()
    {
        DravaRioSDK.OnRewaredVideoAdInitSuccess += RewardedVideoInitSuccessEvent;
        DravaRioSDK.OnRewaredVideoAdInitFailure += RewardedVideoInitFailEvent;
        DravaRioSDK.OnRewardedVideoAdOpened += RewardedVideoAdOpenedEvent;
        DravaRioSDK.OnRewardedVideoAdClosed += RewardedVideoAdClosedEvent;
        DravaRioSDK.OnRewardedVideoAdAvailabilityChange += VideoAvailabilityChangedEvent;
        DravaRioSDK.OnRewardedVideoAdReward += RewardedVideoAdRewardedEvent;
        DravaRioSDK.OnRewardedVideoAdStart += VideoStartEvent;
        DravaRioSDK.OnRewardedVideoAdEnd += VideoEndEvent;
    }

    private void UnregisterListeners()
    {
        DravaRioSDK.OnRewaredVideoAdInitSuccess -= RewardedVideoInitSuccessEvent;
        DravaRioSDK.OnRewaredVideoAdInitFailure -= RewardedVideoInitFailEvent;
        DravaRioSDK.OnRewardedVideoAdOpened -= RewardedVideoAdOpenedEvent;
        DravaRioSDK.OnRewardedVideoAdClosed -= RewardedVideoAdClosedEvent;
        DravaRioSDK.OnRewardedVideoAdAvailabilityChange -= VideoAvailabilityChangedEvent;
        DravaRioSDK.OnRewardedVideoAdReward -= RewardedVideoAdRewardedEvent;
        DravaRioSDK.OnRewardedVideoAdStart -= VideoStartEvent;
        DravaRioSDK.OnRewardedVideoAdEnd -= VideoEndEvent;
    }

    #endregion

    #region Rewarded Video Handlers

    void RewardedVideoInitSuccessEvent()
    {
        Log("RewardedVideoInitSuccessEvent");
    }

    /// <summary>
    /// Resolves the pending video request as failed and sets time scale back to 1. The callback is
    /// not cleared, so a later reward event can call it again.
    /// </summary>
    void RewardedVideoInitFailEvent(AdsError error)
    {
        if(error != null)
        {
            Log("RewardedVideoInitFailEvent, error= " + error.Description);
        }

        if(_onCompleteCallback != null)
        {
            _onCompleteCallback(false);
        }

        TTUtils.SetTimeScale(1f);
    }

    /// <summary>
    /// Game time is frozen while the ad is open; the closed, reward and init-failure handlers set
    /// it back to 1.
    /// </summary>
    void RewardedVideoAdOpenedEvent()
    {
        Log("RewardedVideoAdOpenedEvent");
        TTUtils.SetTimeScale(0f);
        AudioManager.instance.StopBackgroundMusic();
    }

    void RewardedVideoAdClosedEvent()
    {
        Log("RewardedVideoAdClosedEvent");
        TTUtils.SetTimeScale(1f);
        AudioManager.instance.PlayBackgroundMusic();
    }

    void VideoAvailabilityChangedEvent(bool available)
    {
        Log("VideoAvailabilityChangedEvent:" + available);
    }

    void VideoStartEvent()
    {
        Log("VideoStartEvent");
    }

    void VideoEndEvent()
    {
        Log("VideoEndEvent");
        AudioManager.instance.PlayBackgroundMusic();
    }

    /// <summary>
    /// A reward is the only place the daily counter goes up, so interstitials and ads closed early
    /// do not count toward the limit.
    /// </summary>
    void RewardedVideoAdRewardedEvent(AdsPlacement placement)
    {
        Log("RewardedVideoAdRewardedEvent");
        TTUtils.SetTimeScale(1f);

        UserDataManager.Instance.userData.adsWatchedToday++;

        FacebookManager.Instance.LogAdCompleted();

        if(_onCompleteCallback != null)
        {
            _onCompleteCallback(true);
        }
    }

    /// <summary>
    /// The button names RequestPermissions by string, so renaming that method breaks the retry
    /// button.
    /// </summary>
    private void PromptForPermissions()
    {
        PopupButton button = new PopupButton((LocalizationKey)"TRY AGAIN",
            gameObject, "RequestPermissions");
        ScreenManager.Instance.CreateFTUEPopup((LocalizationKey)"PERMISSIONS NEEDED",
            iLoc.T((LocalizationKey)"popupPermissionsAds"), button);
    }

    private void RequestPermissions()
    {
        TTNativeUtils.Instance.RequestPermissions(_requiredPermissions);
    }

    #endregion

    public void ShowVideoAd(Action<bool> callback, int reward = 1, string location = "")
    {
        if(Application.isEditor)
        {
            Logger.Info("ShowVideoAd simulating in Unity Editor.", "cyan");
            InputThief.Instance.Activate(iLoc.T((LocalizationKey)"SIMULATING AD"));
            int x = 0;
            // SetUpdate(true) lets the tween run while time scale is 0; it moves a dummy value
            // from 0 to 1 over 3 seconds and then reports success.
            DOTween.To(()=> x, y=> x = y, 1, 3f).SetUpdate(true).OnComplete(
                () =>
                {
                    InputThief.Instance.Deactivate(true);
                    callback.Invoke(true);
                }
            );
            return;
        }

        Log("ShowVideoAd");

        if(!TTNativeUtils.Instance.HasAndroidPermissions(_requiredPermissions))
        {
            PromptForPermissions();
            return;
        }

        // Each call replaces the stored callback, so only the latest request receives the ad
        // result.
        _onCompleteCallback = callback;
        // The limit comes from a per-session runtime variable but is compared to a daily counter.
        // With a limit of 20, the 20th ad is the last one allowed.
        _maxAdsAllowed = TTRuntime.Instance.Variables.maxWatchToEarnPerSession;

        if(UserDataManager.Instance.userData.adsWatchedToday < _maxAdsAllowed)
        {
            // Availability is checked and the ad is shown through the Supersonic agent; when no
            // video is ready, the same too-many-ads popup is shown.
            if(Supersonic.Agent.isRewardedVideoAvailable())
            {
                Supersonic.Agent.showRewardedVideo();
            }
            else
            {
                Logger.Info("No rewarded video available", "cyan");
                PopupButton buttonOk = new PopupButton((LocalizationKey)"YES", gameObject);
                ScreenManager.Instance.CreateMiniPopup(iLoc.T((LocalizationKey)"popupTooManyAds"), buttonOk);
            }
        }
        else
        {
            PopupButton buttonOk = new PopupButton((LocalizationKey)"YES", gameObject);
            ScreenManager.Instance.CreateMiniPopup(iLoc.T((LocalizationKey)"popupTooManyAds"), buttonOk);
        }
    }

    /// <summary>
    /// The callback gets true as soon as the SDK accepts the show, not when the ad closes. If the
    /// ad is not loaded, a load is started and the callback is not called.
    /// </summary>
    public void ShowInterstitialAd(Action<bool> callback, string location)
    {
        if(Application.isEditor)
        {
            Logger.Info("ShowInterstitialAd simulating in Unity Editor.", "cyan");
            InputThief.Instance.Activate(iLoc.T((LocalizationKey)"SIMULATING INTERSTITIAL"));
            int x = 0;
            DOTween.To(()=> x, y=> x = y, 1, 3f).SetUpdate(true).OnComplete(
                () =>
                {
                    InputThief.Instance.Deactivate(true);
                    callback.Invoke(true);
                }
            );
            return;
        }

        Log("ShowInterstitialAd");

        if(!TTNativeUtils.Instance.HasAndroidPermissions(_requiredPermissions))
        {
            PromptForPermissions();
            return;
        }

        _maxAdsAllowed = TTRuntime.Instance.Variables.maxWatchToEarnPerSession;

        // Uses <=, unlike ShowVideoAd: with a limit of 20 and a counter of 20, an interstitial
        // still shows. Above the limit, nothing happens and the callback is not called.
        if(UserDataManager.Instance.userData.adsWatchedToday <= _maxAdsAllowed)
        {
            if(!DravaRioSDK.Instance.ShowInterstitialAd("interstitial", location))
            {
                Log("interstitial is not loaded");
                DravaRioSDK.Instance.LoadInterstitialAd();
            } 
            else
            {
                callback.Invoke(true);
            }
        }
    }

    private void OnDestroy()
    {
        UnregisterListeners();
    }

    /// <summary>
    /// Prefixes every message with the class name and logs it at info level.
    /// </summary>
    private void Log(string s)
    {
        Logger.Info("AdManager: " + s, "cyan");
    }
}
