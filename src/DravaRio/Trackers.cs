/*
 * Defines the SDK's analytics and attribution tracker contracts and three services.
 * IAnalyticsTracker lets a service implement only TrackEvent, TrackAppStart and
 * SetPlayerProperties; its default methods turn every other tracking call into a named event,
 * copying the caller's data and adding rewards as JSON. AWSTracker records each event in memory
 * with the player id set at app start, and SwrveTracker starts Swrve at app start and forwards
 * events and user updates. AdjustTracker sends attribution events under tokens looked up in the
 * SDK instance's config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.adjust.sdk;
using Newtonsoft.Json;
using UnityEngine;

namespace DravaRio {
	/// <summary>
	/// An analytics service. Each of the SDK's tracking calls becomes one named event with its data
	/// (rewards as JSON under "rewards"); a service overrides the calls it handles otherwise.
	/// </summary>
	public interface IAnalyticsTracker {
		void TrackEvent(string name, Dictionary<string, string> data);
		void TrackAppStart(string playerId, Dictionary<string, string> customData);
		void SetPlayerProperties(Dictionary<string, string> properties);

		/// <summary>
		/// Wraps one property into a one-entry batch, so a service only has to handle
		/// SetPlayerProperties.
		/// </summary>
		void SetPlayerProperty(string name, string value) { SetPlayerProperties(new Dictionary<string, string> { { name, value } }); }
		/// <summary>
		/// Sends every known and custom property at once, under analytics names, from the SDK's
		/// static PlayerProperties.
		/// </summary>
		void TrackUserPropertyUpdate() { SetPlayerProperties(DravaRioSDK.PlayerProperties.ToDictionary()); }
		/// <summary>
		/// Focus gained reports session_resume and focus lost reports session_pause, both with no
		/// data.
		/// </summary>
		void OnApplicationFocus(bool focus) { TrackEvent(focus ? "session_resume" : "session_pause", null); }
		void EnablePush() { TrackEvent("push_enabled", null); }
		void TrackAppRatingInteraction(string message) { TrackEvent("app_rating", new Dictionary<string, string> { { "response", message } }); }
		void TrackFtueStep(Dictionary<string, string> data) { TrackEvent("ftue_step", data); }
		void TrackFtueCompleted(Dictionary<string, string> data) { TrackEvent("ftue_completed", data); }
		void TrackGameProgression(Dictionary<string, string> data) { TrackEvent("game_progression", data); }
		void TrackConnect(Dictionary<string, string> data, List<EconomyWrapper> rewards) { TrackEvent("connect", With(data, rewards)); }
		void TrackClaimedReward(List<EconomyWrapper> rewards, Dictionary<string, string> data) { TrackEvent("claimed_reward", With(data, rewards)); }
		void TrackIapStore(Dictionary<string, string> data, bool closed) { TrackEvent(closed ? "iap_store_close" : "iap_store_open", data); }
		void TrackGameCurrencyChange(List<EconomyWrapper> change, Dictionary<string, string> data) { TrackEvent("currency_change", With(data, change)); }
		void TrackCustomEvent(string name, Dictionary<string, string> data) { TrackEvent(name, data); }
		/// <summary>
		/// The event name is "cs_" followed by the enum member's name.
		/// </summary>
		void TrackCSEvent(DravaRioSDK.CSEventNames name, Dictionary<string, string> data) { TrackEvent("cs_" + name, data); }
		void TrackAttributionChanged(Dictionary<string, string> data) { TrackEvent("attribution_changed", data); }

		/// <summary>
		/// The fixed fields are written after the rewards are merged in, so a caller key such as
		/// "sku" or "type" is overwritten; revenue uses invariant culture, so 4.99 stays "4.99" in
		/// any device locale.
		/// </summary>
		void TrackIAP(DravaRioSDK.IapTrackingTypes type, double revenue, string currency, string sku, string receipt, string transactionId,
			Dictionary<string, string> data, List<EconomyWrapper> rewards) {
			Dictionary<string, string> all = With(data, rewards);
			all["type"] = type.ToString();
			all["revenue"] = revenue.ToString(CultureInfo.InvariantCulture);
			all["currency"] = currency;
			all["sku"] = sku;
			all["transaction_id"] = transactionId;
			TrackEvent("iap", all);
		}

		/// <summary>
		/// The event is named after the action enum member, and as in TrackIAP the ad fields
		/// overwrite same-named keys in the caller's data.
		/// </summary>
		void TrackAdEvent(DravaRioSDK.AdEventNames action, DravaRioSDK.AdTypes adType, string location, string placementId, string adNetwork,
			string rewardId, List<EconomyWrapper> rewards, Dictionary<string, string> data) {
			Dictionary<string, string> all = With(data, rewards);
			all["ad_type"] = adType.ToString();
			all["location"] = location;
			all["placement"] = placementId;
			all["network"] = adNetwork;
			all["reward_id"] = rewardId;
			TrackEvent(action.ToString(), all);
		}

		/// <summary>
		/// Copies the caller's dictionary, so adding fields never changes it. Null data starts
		/// empty and null rewards add no "rewards" key. Data {a:1} with one reward of currency
		/// coins, amount 5, gives {a:1, rewards:[{"currency":"coins","amount":5}]}.
		/// </summary>
		static Dictionary<string, string> With(Dictionary<string, string> data, List<EconomyWrapper> rewards) {
			var all = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
			if (rewards != null) {
				all["rewards"] = JsonConvert.SerializeObject(rewards);
			}
			return all;
		}
	}

	/// <summary>
	/// The SDK's own event stream: each event in order, with the player it belongs to.
	/// </summary>
	public class AWSTracker : IAnalyticsTracker {
		/// <summary>
		/// Null until TrackAppStart, so events tracked earlier carry a null player_id.
		/// </summary>
		string _playerId;
		/// <summary>
		/// Kept in call order and never cleared in this class, so it grows for the tracker's
		/// lifetime.
		/// </summary>
		public readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public AWSTracker(GameObject host) { }

		public void TrackAppStart(string playerId, Dictionary<string, string> customData) {
			_playerId = playerId;
			TrackEvent("app_start", customData);
		}

		public void SetPlayerProperties(Dictionary<string, string> properties) {
			TrackEvent("player_properties", properties);
		}

		public void TrackEvent(string name, Dictionary<string, string> data) {
			// player_id is set after copying, so it replaces any player_id the caller passed.
			var all = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
			all["player_id"] = _playerId;
			Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, all));
			TPLogger.Log("[Analytics] " + name + " " + JsonConvert.SerializeObject(all));
		}
	}

	/// <summary>
	/// CRM analytics through Swrve: starting tracking starts Swrve for the player; properties and
	/// attribution go as user updates.
	/// </summary>
	public class SwrveTracker : IAnalyticsTracker {
		/// <summary>
		/// Fetched through the component on each call, so every Swrve call needs
		/// SwrveComponent.Instance to exist.
		/// </summary>
		static SwrveSDK Swrve {
			get { return SwrveComponent.Instance.SDK; }
		}

		public void TrackAppStart(string playerId, Dictionary<string, string> customData) {
			DravaRioSDKConfig config = DravaRioSDK.Instance.AppConfig;
			// The user id goes on the config before Init so Swrve starts for this player, and the
			// started flag is raised before app_start is sent.
			SwrveComponent.Instance.Config.UserId = playerId;
			SwrveComponent.Instance.Init(config.SwrveAppId, config.SwrveApiKey);
			DravaRioSDK.SwrveInitiaized = true;
			TrackEvent("app_start", customData);
		}

		public void TrackEvent(string name, Dictionary<string, string> data) {
			Swrve.NamedEvent(name, data);
		}

		public void SetPlayerProperties(Dictionary<string, string> properties) {
			Swrve.UserUpdate(properties);
		}

		/// <summary>
		/// Overrides the interface default, so attribution updates the user's attributes instead of
		/// sending an attribution_changed event.
		/// </summary>
		public void TrackAttributionChanged(Dictionary<string, string> data) {
			Swrve.UserUpdate(data);
		}
	}

	public interface IAttributionTracker {
		void Initialize();
		void TrackAppLaunch();
		void TrackTutorialComplete();
		void TrackLevelProgressEvent(string level);
		void TrackAdEvent(DravaRioSDK.AdEventNames name, DravaRioSDK.AdTypes adType, string placement);
		void TrackIAP(DravaRioSDK.IapTrackingTypes type, double revenue, string currency, string sku, string transactionId);
		void TrackCustomEvent(string name, Dictionary<string, string> data);
		void TrackCSEvent(DravaRioSDK.CSEventNames name, Dictionary<string, string> data);
		void TrackEventWithToken(string token, string name, Dictionary<string, string> data);
	}

	/// <summary>
	/// Attribution through Adjust. An event goes out under the token the config gives its name, and
	/// is skipped when there is none. Revenue is reported only for a paid purchase, and not from a
	/// test device when the purchase leaves that to the SDK.
	/// </summary>
	public class AdjustTracker : IAttributionTracker {
		public static event Action<string> OnDeferredDeeplinkData;

		/// <summary>
		/// Read from the SDK instance on each access, so these calls need DravaRioSDK.Instance set
		/// and see its current config.
		/// </summary>
		static DravaRioSDKConfig Config {
			get { return DravaRioSDK.Instance.AppConfig; }
		}

		public void Initialize() {
			// SandboxMode picks Adjust's sandbox environment, otherwise production.
			var adjustConfig = new AdjustConfig(Config.AdjustAppToken, Config.SandboxMode ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production);
			// Attribution changes go back to the SDK; deferred deep links reach
			// OnDeferredDeeplinkData only when something has subscribed.
			adjustConfig.setAttributionChangedDelegate(attribution => DravaRioSDK.Instance.TrackAttributionChanged(attribution));
			adjustConfig.setDeferredDeeplinkDelegate(url => {
				if (OnDeferredDeeplinkData != null) {
					OnDeferredDeeplinkData(url);
				}
			});
			Adjust.start(adjustConfig);
		}

		public void TrackAppLaunch() { Track("app_launch", null); }
		public void TrackTutorialComplete() { Track("tutorial_complete", null); }
		public void TrackLevelProgressEvent(string level) { Track("level_progress", new Dictionary<string, string> { { "level", level } }); }
		public void TrackCustomEvent(string name, Dictionary<string, string> data) { Track(name, data); }
		/// <summary>
		/// Unlike the analytics default, the Adjust event name is the bare enum name with no
		/// prefix.
		/// </summary>
		public void TrackCSEvent(DravaRioSDK.CSEventNames name, Dictionary<string, string> data) { Track(name.ToString(), data); }

		public void TrackAdEvent(DravaRioSDK.AdEventNames name, DravaRioSDK.AdTypes adType, string placement) {
			Track(name.ToString(), new Dictionary<string, string> { { "ad_type", adType.ToString() }, { "placement", placement } });
		}

		public void TrackIAP(DravaRioSDK.IapTrackingTypes type, double revenue, string currency, string sku, string transactionId) {
			// Success always counts as paid, SuccessAutoDetermineTestMode counts only when
			// IsTestDevice is false, and any other type is not paid.
			bool paid = type == DravaRioSDK.IapTrackingTypes.Success
				|| (type == DravaRioSDK.IapTrackingTypes.SuccessAutoDetermineTestMode && !DravaRioSDK.Instance.IsTestDevice);
			string token;
			// A paid purchase still reports nothing when the config has no "iap" token; both skip
			// cases log the sku and type.
			if (!paid || !Config.AdjustEventTokens.TryGetValue("iap", out token)) {
				TPLogger.Log("[Attribution] No revenue reported for " + sku + " (" + type + ")");
				return;
			}
			// Only the sku goes as a callback parameter; revenue and transaction id are set on the
			// event itself.
			AdjustEvent adjustEvent = Event(token, new Dictionary<string, string> { { "sku", sku } });
			adjustEvent.setRevenue(revenue, currency);
			adjustEvent.setTransactionId(transactionId);
			Adjust.trackEvent(adjustEvent);
		}

		/// <summary>
		/// Skips the token lookup and sends under the caller's token directly.
		/// </summary>
		public void TrackEventWithToken(string token, string name, Dictionary<string, string> data) {
			Adjust.trackEvent(Event(token, data));
		}

		void Track(string name, Dictionary<string, string> data) {
			string token;
			// A name with no configured token is logged and dropped, so adding an event means
			// adding its token to AdjustEventTokens.
			if (Config.AdjustEventTokens.TryGetValue(name, out token)) {
				Adjust.trackEvent(Event(token, data));
			} else {
				TPLogger.Log("[Attribution] No event token for " + name);
			}
		}

		/// <summary>
		/// Null data gives an event with no callback parameters.
		/// </summary>
		static AdjustEvent Event(string token, Dictionary<string, string> data) {
			var adjustEvent = new AdjustEvent(token);
			if (data != null) {
				foreach (KeyValuePair<string, string> kv in data) {
					adjustEvent.addCallbackParameter(kv.Key, kv.Value);
				}
			}
			return adjustEvent;
		}
	}
}
