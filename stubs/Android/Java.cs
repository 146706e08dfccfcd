// Stand-in for the Android Java classes the game reaches through AndroidJavaClass and
// AndroidJavaObject: the SDK's UnitySupport (permissions), its activity, Unity's player, intents,
// URIs and the AWS push wrapper. What they are told goes to the device (AndroidDevice).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace StandIn.Android
{
    [JavaClass("com.dravario.unitytools.UnitySupport")]
    public class UnitySupport
    {
        public static int getPermissionStatus(Activity activity, string permission) { return AndroidDevice.Permission(permission) == "granted" ? 0 : -1; }
        public static bool shouldShowRequestPermissionRationale(Activity activity, string permission) { return AndroidDevice.Permission(permission) == "denied"; }

        /// <summary>Asks the user; the answers come back as TPAndroidPermissionCallback, one JSON result per permission, joined by '|'.</summary>
        public static void requestPermission(Activity activity, string[] permissions)
        {
            var results = new List<string>();
            foreach (var permission in permissions)
            {
                if (AndroidDevice.Permission(permission) == null) AndroidDevice.SetPermission(permission, "granted");
                AndroidDevice.Tell("Permission " + permission + ": " + AndroidDevice.Permission(permission));
                results.Add(new JObject { ["Permission"] = permission, ["Status"] = getPermissionStatus(activity, permission) }.ToString(Formatting.None));
            }
            AndroidDevice.SendMessage("DravaRioSDK", "TPAndroidPermissionCallback", string.Join("|", results));
        }

        public static void gotoAppSettings(Activity activity) { AndroidDevice.Tell("App settings opened"); }
    }

    /// <summary>The game's activity (the SDK's subclass of Unity's).</summary>
    [JavaClass("com.dravario.unitytools.DravaRioUnityActivity")]
    public class Activity
    {
        public static Activity activity = new Activity();

        /// <summary>
        /// Android would launch the matching activity or show a chooser; here nothing starts, and
        /// the intent (or the one a chooser wraps) is only told to the device as a share line.
        /// </summary>
        public void startActivity(Intent intent)
        {
            var target = intent.extras.TryGetValue(Intent.EXTRA_INTENT, out var inner) ? (Intent)inner : intent;
            AndroidDevice.Tell("Share: " + target);
        }
    }

    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayer
    {
        public static Activity currentActivity = Activity.activity;
    }

    [JavaClass("android.content.Intent")]
    public class Intent
    {
        public const string ACTION_SEND = "android.intent.action.SEND", ACTION_CHOOSER = "android.intent.action.CHOOSER";
        public const string EXTRA_STREAM = "android.intent.extra.STREAM", EXTRA_TEXT = "android.intent.extra.TEXT";
        public const string EXTRA_INTENT = "android.intent.extra.INTENT", EXTRA_TITLE = "android.intent.extra.TITLE";
        public string action, type;
        public readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent setAction(string value) { action = value; return this; }
        public Intent setType(string value) { type = value; return this; }
        public Intent putExtra(string name, object value) { extras[name] = value; return this; }
        public static Intent createChooser(Intent target, string title) { return new Intent().setAction(ACTION_CHOOSER).putExtra(EXTRA_INTENT, target).putExtra(EXTRA_TITLE, title); }

        public override string ToString()
        {
            return action + " " + type + string.Concat(extras.Select(e => " " + e.Key.Substring(e.Key.LastIndexOf('.') + 1) + "=" + e.Value));
        }
    }

    [JavaClass("android.net.Uri")]
    public class AndroidUri
    {
        readonly string _text;
        AndroidUri(string text) { _text = text; }
        /// <summary>
        /// Android's Uri.parse splits the text into scheme, path and other parts; this one only
        /// keeps the text, which ToString gives back.
        /// </summary>
        public static AndroidUri parse(string text) { return new AndroidUri(text); }
        public override string ToString() { return _text; }
    }

    /// <summary>The AWS push wrapper: a registration id for the sender ids and this device.</summary>
    [JavaClass("com.amazonaws.unity.AWSUnityGCMWrapper")]
    public class AWSUnityGCMWrapper
    {
        public static string register(string senderIds)
        {
            return string.IsNullOrEmpty(senderIds) ? string.Empty : "APA91" + AndroidDevice.Id("gcm/" + senderIds, 48);
        }
    }
}
