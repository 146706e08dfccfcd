using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using com.adjust.sdk;
using DravaRio;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Android;
using UnityEngine;
using Xunit;

public class DravaRioSDKTests : EngineTest
{
	/// <summary>
	/// Each test gets its own server, whose Registrations list holds the registration requests in
	/// arrival order.
	/// </summary>
	readonly RegistrationServer _server = new RegistrationServer();
	/// <summary>
	/// Collects every app state change the SDK raises, in order.
	/// </summary>
	readonly List<DravaRioSDK.StateChangeActions> _stateChanges = new List<DravaRioSDK.StateChangeActions>();

	public DravaRioSDKTests()
	{
		// Replaces the empty root the base constructor set; the hosts map routes the registration
		// host name to the loopback server.
		StandInSettings.Root = new JObject
		{
			["web"] = new JObject { ["hosts"] = new JObject { ["registration.dravario.example"] = _server.Address } },
			["supersonic"] = new JObject { ["video"] = true },
		};
		// These are static events, so Dispose removes these same handlers again.
		DravaRioSDK.OnAppStateChange += OnStateChange;
		DravaRioSDK.OnInAppMessageAction += OnMessageAction;
		Relaunch();
	}

	void OnStateChange(DravaRioSDK.StateChangeActions action, DravaRioSDK.StateChangeReasons reason) { _stateChanges.Add(action); }
	void OnMessageAction(Dictionary<string, string> parameters, string action) { }

	/// <summary>A fresh player process: no objects, and the SDK's statics unset.</summary>
	static void Relaunch()
	{
		EngineLoop.Reset();
		ForgetSdk();
	}

	static void ForgetSdk()
	{
		// Initialized and PlayerProperties are reset through reflection. Otherwise Initialized
		// would stay true from an earlier start, and StartSdk's wait would pass before any new
		// init.
		typeof(DravaRioSDK).GetProperty(nameof(DravaRioSDK.Initialized)).SetValue(null, false);
		typeof(DravaRioSDK).GetProperty(nameof(DravaRioSDK.PlayerProperties)).SetValue(null, null);
		DravaRioSDK.SwrveInitiaized = false;
	}

	static DravaRioSDK StartSdk()
	{
		var sdk = DravaRioSDK.Instance;
		sdk.Initialize();
		// Init completes inside the engine loop, bounded here by 15 simulated seconds.
		Assert.True(EngineLoop.RunUntil(() => DravaRioSDK.Initialized, 15f));
		return sdk;
	}

	/// <summary>
	/// Restores reachability and settings, and closes the server. base.Dispose then clears the
	/// engine and asserts that no engine errors were logged, and the SDK statics are cleared last.
	/// </summary>
	public override void Dispose()
	{
		DravaRioSDK.OnAppStateChange -= OnStateChange;
		DravaRioSDK.OnInAppMessageAction -= OnMessageAction;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		StandInSettings.Root = null;
		_server.Dispose();
		base.Dispose();
		ForgetSdk();
	}

	[Fact]
	public void TheGameStartsItWithThePlayersIdentityAndItsCallsReachTheServices()
	{
		Boot();
		var sdk = DravaRioSDK.Instance;
		// Boot starts the SDK through the game itself, so the test waits for both init and
		// analytics tracking.
		Assert.True(EngineLoop.RunUntil(() => DravaRioSDK.Initialized && sdk.AnalyticsTrackingStarted, 15f));
		Assert.Equal(AWSManager.Instance.GetCognitoId(), sdk.PlayerID);
		Assert.Equal(sdk.Tpdid, TPLocalData.Tpdid);
		Assert.Equal(32, sdk.Tpdid.Length);
		Assert.StartsWith("APA91", sdk.GcmRegistrationId);
		Assert.Contains("Alert: Sandbox Mode | DravaRio SDK is currently set to sandbox mode | Ok", AndroidDevice.Told);
		// Single proves start-up tracks exactly one Adjust event.
		Assert.Equal("launch", Adjust.Tracked.Single().eventToken);

		Assert.True(EngineLoop.RunUntil(() => sdk.RewardedAdReady));
		var swrve = SwrveComponent.Instance.SDK;
		Assert.Equal(sdk.PlayerID, swrve.UserId);
		// Events counted so far come from start-up, and the later checks skip them.
		int sent = swrve.Sent.Count;
		Assert.IsType<CRMMessageListener>(swrve.GlobalMessageListener);
		// Showing a message through the CRM listener pauses the app exactly once.
		swrve.GlobalMessageListener.OnShow();
		Assert.Equal(new[] { DravaRioSDK.StateChangeActions.Pause }, _stateChanges);

		sdk.TrackCustomEvent("race_won", new Dictionary<string, string> { { "track", "derby" } }, true);
		DravaRioSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.FirstName, "Ann");
		sdk.ScheduleLocalNotification("Energy", "Your energy is full", 600);
		sdk.newConversationStarted("");
		sdk.alertToRateAppAction("HS_RATE_ALERT_SUCCESS");
		Assert.Equal("app_start", swrve.Sent[0].Key);
		// Only the custom event and the first-name and support-conversation updates reach Swrve.
		// The notification and the rate-alert answer add nothing there.
		Assert.Equal(new[] { "race_won", "user.update", "user.update" }, swrve.Sent.Skip(sent).Select(e => e.Key));
		Assert.Equal("derby", swrve.Sent[sent].Value["track"]);
		Assert.Equal(new[] { "first_name", "has_contacted_support" }, swrve.Sent.Skip(sent + 1).Select(e => e.Value.Keys.Single()));
		// The AWS tracker is a private instance field, read through reflection.
		var analytics = (AWSTracker)typeof(DravaRioSDK).GetField("_awsTracker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sdk);
		Assert.Equal("HS_RATE_ALERT_SUCCESS", analytics.Events.Last().Value["response"]);
		Assert.Equal("Energy: Your energy is full", AndroidDevice.Notifications.Values.Single());
	}

	[Fact]
	public void ARelaunchKeepsTheTpdidAndPropertiesAndRegistrationFailuresLeaveTheSdkRunning()
	{
		var sdk = StartSdk();
		// IsFirstLaunch is true on this start and false after a relaunch that kept PlayerPrefs.
		Assert.True(DravaRioSDK.IsFirstLaunch);
		string tpdid = sdk.Tpdid;
		DravaRioSDK.SetPlayerCustomProperty("horse", "Bolt");
		Relaunch();
		Assert.Equal(tpdid, StartSdk().Tpdid);
		Assert.False(DravaRioSDK.IsFirstLaunch);
		// Each start registers again, so two starts give two requests, and the second sends the
		// kept tpdid.
		Assert.True(EngineLoop.RunUntil(() => _server.Registrations.Count == 2));
		Assert.Equal(tpdid, (string)_server.Registrations[1]["tpdid"]);
		Assert.Equal("Bolt", DravaRioSDK.PlayerProperties.customProperties["horse"]);

		// A new install on a device that is offline: init goes on unregistered, registration follows.
		PlayerPrefs.DeleteAll();
		Relaunch();
		// Set after Relaunch and before StartSdk, so init sees the offline state and finishes with
		// an empty Tpdid.
		Application.internetReachability = NetworkReachability.NotReachable;
		sdk = StartSdk();
		Assert.Equal(string.Empty, sdk.Tpdid);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// Once back online, registration is retried and the Tpdid reaches the earlier value even
		// though PlayerPrefs were wiped.
		Assert.True(EngineLoop.RunUntil(() => sdk.Tpdid == tpdid));

		// A server that cannot be reached.
		PlayerPrefs.DeleteAll();
		// An empty hosts map leaves the registration host unrouted, so init still completes with
		// an empty Tpdid.
		StandInSettings.Section("web")["hosts"] = new JObject();
		Relaunch();
		Assert.Equal(string.Empty, StartSdk().Tpdid);
	}

	sealed class ErrorPageServer : LoopbackHttpServer
	{
		/// <summary>
		/// Answers every request with status 502 and an HTML body.
		/// </summary>
		protected override (int, string) Answer(HttpListenerRequest request) { return (502, "<html>Bad Gateway</html>"); }
	}

	[Fact]
	public void RegistrationIsReportedOnceAndAnErrorPageFromTheServerLeavesTheSdkRunning()
	{
		int completed = 0;
		DravaRioSDK.OnDeviceRegistrationComplete += response => completed++;
		StartSdk();
		// One successful registration raises the completion event once.
		Assert.Equal(1, completed);

		using (var errorPage = new ErrorPageServer())
		{
			PlayerPrefs.DeleteAll();
			StandInSettings.Section("web")["hosts"] = new JObject { ["registration.dravario.example"] = errorPage.Address };
			Relaunch();
			Assert.Equal(string.Empty, StartSdk().Tpdid);
			// The failed registration raises the completion event once more while the Tpdid stays
			// empty.
			Assert.Equal(2, completed);
		}
	}

	[Fact]
	public void ResourceChangesReachLateSubscribersAndNotRemovedOnes()
	{
		var sdk = StartSdk();
		int removed = 0, late = 0;
		// A handler removed before the change hears nothing. One added after PlayerID is set, but
		// before the loop runs, still hears it, so the event is raised on a later frame and not
		// inside the setter.
		Action onRemoved = () => removed++, onLate = () => late++;
		DravaRioSDK.OnResourcesChanged += onRemoved;
		DravaRioSDK.OnResourcesChanged -= onRemoved;
		sdk.PlayerID = "player-1";
		DravaRioSDK.OnResourcesChanged += onLate;
		EngineLoop.Run(1f);
		Assert.Equal((0, 1), (removed, late));
	}

	[Fact]
	public void PermissionAnswersMarkOnlyPermanentDenialsAsNeverAskAgain()
	{
		StandInSettings.Section("android")["permissions"] = new JObject { ["android.permission.CAMERA"] = "never", ["android.permission.READ_CONTACTS"] = "denied" };
		var sdk = DravaRioSDK.Instance;
		List<AndroidPermissionRequestResult> results = null;
		Action<List<AndroidPermissionRequestResult>> onResults = r => results = r;
		DravaRioSDK.OnAndroidPermissionCallback += onResults;
		try
		{
			// Before any request, an unlisted permission reads as Denied.
			Assert.Equal(AndroidPermissionStatus.Denied, sdk.GetAndroidPermissionStatus("android.permission.GET_ACCOUNTS"));
			sdk.RequestAndroidPermissions(new[] { "android.permission.CAMERA", "android.permission.READ_CONTACTS", "android.permission.GET_ACCOUNTS" });
			Assert.True(EngineLoop.RunUntil(() => results != null));
			// Results come back in request order, with NeverAskAgain true only for the permanent
			// denial.
			Assert.Equal(new[] { (AndroidPermissionStatus.Denied, true), (AndroidPermissionStatus.Denied, false), (AndroidPermissionStatus.Granted, false) },
				results.Select(r => (r.Status, r.NeverAskAgain)));
			Assert.Equal(AndroidPermissionStatus.Granted, sdk.GetAndroidPermissionStatus("android.permission.GET_ACCOUNTS"));
		}
		finally { DravaRioSDK.OnAndroidPermissionCallback -= onResults; }
	}

	[Fact]
	public void ARewardedVideoRewardsItsPlacementAndAnInterstitialWithoutFillIsNotShown()
	{
		var sdk = StartSdk();
		sdk.PlayerID = "player-1";
		AdsPlacement reward = null;
		int opened = 0, rewards = 0;
		Action onOpened = () => opened++;
		Action<AdsPlacement> onReward = placement => reward = placement, onOtherReward = placement => rewards++;
		DravaRioSDK.OnRewardedVideoAdReward += onReward;
		// Each subscription hears an ad once, and the ad is tracked once.
		DravaRioSDK.OnRewardedVideoAdReward += onOtherReward;
		// The same handler added twice is called twice per open, so opened reaches 2 while rewards
		// reaches 1.
		DravaRioSDK.OnRewardedVideoAdOpened += onOpened;
		DravaRioSDK.OnRewardedVideoAdOpened += onOpened;
		try
		{
			sdk.InitRewardedVideoAd("player-1");
			sdk.InitInterstialAd("player-1", true);
			Assert.True(EngineLoop.RunUntil(() => sdk.RewardedAdReady));
			Assert.True(sdk.ShowRewardedVideoAd("double_cash", "shop"));
			Assert.True(EngineLoop.RunUntil(() => reward != null));
			Assert.Equal(("double_cash", "Virtual Item", 1), (reward.PlacementName, reward.RewardName, reward.RewardAmount));
			Assert.Equal((2, 1), (opened, rewards));
			// Completion and view each reach Adjust once, despite the doubled subscription.
			Assert.Single(Adjust.Tracked, e => e.eventToken == "adcomplete");
			Assert.Single(Adjust.Tracked, e => e.eventToken == "adview");
			Assert.Contains(SwrveComponent.Instance.SDK.Sent, e => e.Value.ContainsKey("has_watched_ad"));
			EngineLoop.Run(1f);
			// Only video is enabled in the supersonic settings, so showing an interstitial returns
			// false.
			Assert.False(sdk.ShowInterstitialAd("interstitial"));

			// The listener left still hears the next ad.
			DravaRioSDK.OnRewardedVideoAdReward -= onReward;
			// Another ad has to load before the second show.
			Assert.True(EngineLoop.RunUntil(() => sdk.RewardedAdReady) && sdk.ShowRewardedVideoAd("double_cash", "shop"));
			Assert.True(EngineLoop.RunUntil(() => rewards == 2));
		}
		finally
		{
			// Removing a delegate that is not subscribed does nothing in C#, so onReward may be
			// removed again here. onOpened is removed twice to match its two subscriptions.
			DravaRioSDK.OnRewardedVideoAdReward -= onReward;
			DravaRioSDK.OnRewardedVideoAdReward -= onOtherReward;
			DravaRioSDK.OnRewardedVideoAdOpened -= onOpened;
			DravaRioSDK.OnRewardedVideoAdOpened -= onOpened;
		}
	}
}
