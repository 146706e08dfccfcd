// Stand-in for the Adjust attribution SDK: start, events (kept and logged), attribution and
// deferred deep links (from the "adjust" settings: "attribution": {"network": ..., "campaign": ...},
// "deeplink": "app://..."; told on the frame after start), and the small JSON reader Adjust ships.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public class AdjustConfig
    {
        public readonly string appToken;
        public readonly AdjustEnvironment environment;
        internal Action<AdjustAttribution> attributionChanged;
        internal Action<string> deferredDeeplink;
        public AdjustConfig(string appToken, AdjustEnvironment environment) { this.appToken = appToken; this.environment = environment; }
        public void setAttributionChangedDelegate(Action<AdjustAttribution> callback) { attributionChanged = callback; }
        public void setDeferredDeeplinkDelegate(Action<string> callback) { deferredDeeplink = callback; }
    }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;
        public string transactionId;
        public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
        public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
        public void setTransactionId(string transactionId) { this.transactionId = transactionId; }
        public void addCallbackParameter(string key, string value) { callbackParameters[key] = value; }
    }

    public class AdjustAttribution
    {
        public string trackerToken, trackerName, network, campaign, adgroup, creative, clickLabel;
    }

    public class Adjust : MonoBehaviour
    {
        /// <summary>
        /// Nothing here reads eventBuffering: each tracked event is added to Tracked and logged at
        /// once, and nothing is buffered or sent anywhere.
        /// </summary>
        public bool eventBuffering;
        static AdjustConfig _config;
        /// <summary>Stand-in only: the events tracked since start.</summary>
        public static readonly List<AdjustEvent> Tracked = new List<AdjustEvent>();

        static Adjust() { EngineLoop.Resetting += () => { _config = null; Tracked.Clear(); }; }

        /// <summary>
        /// No Adjust server is contacted, and the config's environment is stored but never read, so
        /// Sandbox and Production behave alike here, while the real SDK sends to a separate sandbox
        /// for testing.
        /// </summary>
        public static void start(AdjustConfig config)
        {
            _config = config;
            var settings = StandInSettings.Section("adjust");
            EngineLoop.RunOnMainThread(() =>
            {
                if (settings["attribution"] is JObject attribution) config.attributionChanged?.Invoke(attribution.ToObject<AdjustAttribution>());
                if (settings["deeplink"] != null) config.deferredDeeplink?.Invoke((string)settings["deeplink"]);
            });
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (_config == null) { Debug.LogError("Adjust: event " + adjustEvent.eventToken + " tracked before start"); return; }
            Tracked.Add(adjustEvent);
            Debug.Log("Adjust event " + adjustEvent.eventToken + (adjustEvent.revenue == null ? "" : " revenue " + adjustEvent.revenue + " " + adjustEvent.currency));
        }
    }

    /// <summary>A JSON value; strings convert to their text, other values to their JSON.</summary>
    public class JSONNode
    {
        internal readonly JToken Token;
        internal JSONNode(JToken token) { Token = token; }
        internal static JSONNode Wrap(JToken t) { return t is JObject o ? new JSONClass(o) : new JSONNode(t); }
        public JSONClass AsObject { get { return this as JSONClass; } }
        public string Value { get { return Token is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : Token.ToString(Formatting.None); } }
        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        internal JSONClass(JObject o) : base(o) { }
        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return ((JObject)Token).Properties().Select(p => new KeyValuePair<string, JSONNode>(p.Name, Wrap(p.Value))).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return JSONNode.Wrap(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }));
        }
    }
}

namespace com.adjust.sdk.purchase
{
    public enum ADJPVerificationState { ADJPVerificationStatePassed, ADJPVerificationStateFailed, ADJPVerificationStateUnknown, ADJPVerificationStateNotVerified }

    public class ADJPVerificationInfo
    {
        public ADJPVerificationState VerificationState;
        public string Message;
        public int StatusCode;
    }

    /// <summary>Purchase verification: every purchase answers not verified, unless a test has called
    /// PassNextVerification. The answer comes on the next frame.</summary>
    public class AdjustPurchase : MonoBehaviour
    {
        static bool _passNext;
        static AdjustPurchase() { EngineLoop.Resetting += () => _passNext = false; }

        /// <summary>Stand-in only, for tests: the next verification passes.</summary>
        public static void PassNextVerification() { _passNext = true; }

        /// <summary>
        /// Unlike the real purchase SDK, no server check takes place: developerPayload and
        /// sceneName are ignored, and the answer depends only on PassNextVerification and a
        /// non-empty itemToken.
        /// </summary>
        public static void VerifyPurchaseAndroid(string itemSku, string itemToken, string developerPayload, Action<ADJPVerificationInfo> callback, string sceneName)
        {
            bool pass = _passNext && !string.IsNullOrEmpty(itemToken);
            _passNext = false;
            var info = pass
                ? new ADJPVerificationInfo { VerificationState = ADJPVerificationState.ADJPVerificationStatePassed, StatusCode = 200, Message = "Purchase of " + itemSku + " verified" }
                : new ADJPVerificationInfo { VerificationState = ADJPVerificationState.ADJPVerificationStateNotVerified, StatusCode = 204, Message = "Purchase of " + itemSku + " not verified" };
            EngineLoop.RunOnMainThread(() => callback(info));
        }
    }
}
