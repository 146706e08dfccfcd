// Stand-in for the Supersonic (ironSource) ads SDK: rewarded videos and interstitials. What the
// service has comes from the "supersonic" settings ("video": true, "interstitial": true,
// "rewardName": "Virtual Item", "rewardAmount": 1); nothing when unset. Init reports availability
// on the next frame, and an ad plays as its events over the following frames and seconds, which
// wait while the app is paused.
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;

public class Supersonic
{
    public static readonly Supersonic Agent = new Supersonic();
    /// <summary>
    /// Every ad here lasts this fixed time before its end events, whereas real ads run as long as
    /// their content.
    /// </summary>
    const float AdSeconds = 3f;
    readonly List<KeyValuePair<float, Action>> _pending = new List<KeyValuePair<float, Action>>();
    bool _paused, _videoReady, _interstitialInit, _interstitialReady, _showing;

    Supersonic()
    {
        EngineLoop.Updating += (dt, unscaled) => Tick();
        EngineLoop.Resetting += () => { _pending.Clear(); _paused = _videoReady = _interstitialInit = _interstitialReady = _showing = false; };
    }

    static bool Has(string what) { return (bool?)StandInSettings.Section("supersonic")[what] ?? false; }

    void Later(float seconds, Action action) { _pending.Add(new KeyValuePair<float, Action>(Time.unscaledTime + seconds, action)); }
    void Raise(float seconds, string evt, params object[] args) { Later(seconds, () => SupersonicEvents.Raise(evt, args)); }

    void Tick()
    {
        for (int i = 0; !_paused && i < _pending.Count;)
        {
            if (_pending[i].Key > Time.unscaledTime) { i++; continue; }
            var action = _pending[i].Value;
            _pending.RemoveAt(i);
            action();
        }
    }

    public void start() { Debug.Log("Supersonic: started"); }
    public void onPause() { _paused = true; }
    public void onResume() { _paused = false; }

    /// <summary>
    /// The userId argument is ignored in this stub, while the real SDK passes it on to the ad
    /// service to identify the user.
    /// </summary>
    public void initRewardedVideo(string appKey, string userId)
    {
        if (string.IsNullOrEmpty(appKey)) { Raise(0f, "onRewardedVideoInitFailEvent", new SupersonicError(501, "Invalid app key")); return; }
        Later(0f, () => { _videoReady = Has("video"); SupersonicEvents.Raise("onRewardedVideoInitSuccessEvent"); });
        Later(0f, () => SupersonicEvents.Raise("onVideoAvailabilityChangedEvent", _videoReady));
    }

    public bool isRewardedVideoAvailable() { return _videoReady && !_showing; }
    public void showRewardedVideo() { showRewardedVideo("DefaultRewardedVideo"); }

    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable()) return;
        _showing = true;
        var settings = StandInSettings.Section("supersonic");
        var placement = new SupersonicPlacement(placementName, (string)settings["rewardName"] ?? "Virtual Item", (int?)settings["rewardAmount"] ?? 1);
        Raise(0f, "onRewardedVideoAdOpenedEvent");
        Raise(0f, "onVideoStartEvent");
        Raise(AdSeconds, "onVideoEndEvent");
        Raise(AdSeconds, "onRewardedVideoAdRewardedEvent", placement);
        Later(AdSeconds + 0.5f, () => { _showing = false; SupersonicEvents.Raise("onRewardedVideoAdClosedEvent"); });
    }

    public void initInterstitial(string appKey, string userId)
    {
        if (string.IsNullOrEmpty(appKey)) { Raise(0f, "onInterstitialInitFailedEvent", new SupersonicError(501, "Invalid app key")); return; }
        Later(0f, () => { _interstitialInit = true; SupersonicEvents.Raise("onInterstitialInitSuccessEvent"); });
    }

    public void loadInterstitial()
    {
        if (!_interstitialInit || !Has("interstitial")) { Raise(0.5f, "onInterstitialLoadFailedEvent", new SupersonicError(509, "No ads to show")); return; }
        Later(0.5f, () => { _interstitialReady = true; SupersonicEvents.Raise("onInterstitialReadyEvent"); });
    }

    public bool isInterstitialReady() { return _interstitialReady; }
    public void showInterstitial() { showInterstitial("DefaultInterstitial"); }

    public void showInterstitial(string placementName)
    {
        if (!_interstitialReady) { Raise(0f, "onInterstitialShowFailedEvent", new SupersonicError(509, "No ads to show")); return; }
        _interstitialReady = false;
        Raise(0f, "onInterstitialShowSuccessEvent");
        Raise(0f, "onInterstitialOpenEvent");
        Raise(AdSeconds, "onInterstitialCloseEvent");
    }

    /// <summary>
    /// Only the two fill settings are logged here; the real call checks the SDK and ad network
    /// adapters of the integration and logs what it finds.
    /// </summary>
    public void validateIntegration()
    {
        Debug.Log("Supersonic integration: rewarded video fill " + Has("video") + ", interstitial fill " + Has("interstitial"));
    }
}

public class SupersonicError
{
    readonly int _code;
    readonly string _description;
    public SupersonicError(int code, string description) { _code = code; _description = description; }
    public int getErrorCode() { return _code; }
    public string getDescription() { return _description; }
}

public class SupersonicPlacement
{
    readonly string _placementName, _rewardName;
    readonly int _rewardAmount;
    public SupersonicPlacement(string placementName, string rewardName, int rewardAmount) { _placementName = placementName; _rewardName = rewardName; _rewardAmount = rewardAmount; }
    public string getPlacementName() { return _placementName; }
    public string getRewardName() { return _rewardName; }
    public int getRewardAmount() { return _rewardAmount; }
}

/// <summary>The object the ad service's callbacks reach, raising them as static events.</summary>
public class SupersonicEvents : MonoBehaviour
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
    public static event Action onVideoStartEvent;
    public static event Action onVideoEndEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onInterstitialInitSuccessEvent;
    public static event Action<SupersonicError> onInterstitialInitFailedEvent;
    public static event Action onInterstitialReadyEvent;
    public static event Action<SupersonicError> onInterstitialLoadFailedEvent;
    public static event Action onInterstitialShowSuccessEvent;
    public static event Action<SupersonicError> onInterstitialShowFailedEvent;
    public static event Action onInterstitialOpenEvent;
    public static event Action onInterstitialCloseEvent;
    /// <summary>
    /// No ad is ever clicked in this stub, so nothing raises onInterstitialClickEvent.
    /// </summary>
    public static event Action onInterstitialClickEvent;

    internal static void Raise(string evt, params object[] args)
    {
        var handlers = (Delegate)typeof(SupersonicEvents).GetField(evt, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        if (handlers == null) return;
        try { handlers.DynamicInvoke(args); }
        catch (TargetInvocationException e) { EngineLoop.Report(e.InnerException); }
    }
}
