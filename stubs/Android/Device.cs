// Stand-in for the Android device behind the native plug-ins. It keeps what it is told (alerts,
// permission answers, notifications, shares, mails, settings opened) and prints each, one line.
// Which permissions are granted comes from the "android" settings ("permissions":
// {"android.permission.CAMERA": "granted" | "denied" | "never"}) and from the requests it
// answered: a permission never asked about is granted when asked; "denied" is asked again and
// denied; "never" is denied without asking ("don't ask again"). Other settings: "locale"
// ("fr-FR"), "launchUrl" and "launchPush" (a deep link or push payload the app was opened with).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Android;
using UnityEngine;

namespace StandIn.Android
{
    public static class AndroidDevice
    {
        /// <summary>What the device was told, one line each, in order.</summary>
        public static readonly List<string> Told = new List<string>();
        /// <summary>The local notifications scheduled, by id.</summary>
        public static readonly Dictionary<int, string> Notifications = new Dictionary<int, string>();

        static AndroidDevice() { EngineLoop.Resetting += () => { Told.Clear(); Notifications.Clear(); }; }

        internal static JObject Settings { get { return StandInSettings.Section("android"); } }

        internal static void Tell(string line) { Told.Add(line); Console.WriteLine(line); }

        /// <summary>A native plug-in's message to a script's object (UnitySendMessage), on the next frame.</summary>
        internal static void SendMessage(string objectName, string method, string message)
        {
            EngineLoop.RunOnMainThread(() => GameObject.Find(objectName)?.SendMessage(method, message, SendMessageOptions.DontRequireReceiver));
        }

        internal static string Permission(string permission) { return (string)Settings["permissions"]?[permission]; }
        internal static void SetPermission(string permission, string state)
        {
            if (!(Settings["permissions"] is JObject permissions)) Settings["permissions"] = permissions = new JObject();
            permissions[permission] = state;
        }

        /// <summary>A stable id of this device for one purpose, in hex.</summary>
        internal static string Id(string purpose, int length)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(purpose + "/" + SystemInfo.deviceUniqueIdentifier));
            return Convert.ToHexString(hash).ToLowerInvariant().Substring(0, length);
        }
    }
}

/// <summary>The SDK's native plug-in: device ids, alerts, notifications, push registration.</summary>
public static class NativeUtils
{
    public static string GetAndroidID() { return AndroidDevice.Id("android_id", 16); }
    public static string GetGoogleAdvertisingIdSynchronous() { return new Guid(AndroidDevice.Id("advertising_id", 32)).ToString(); }

    /// <summary>Registers for push; the registration id comes back as GCMRegistrationCallback.</summary>
    public static void RegisterWithGcm(string senderId)
    {
        AndroidDevice.SendMessage("DravaRioSDK", "GCMRegistrationCallback", AWSUnityGCMWrapper.register(senderId));
    }

    /// <summary>Shows a dialog described by the config's fields (title, message, button labels); the
    /// answer comes back as TPAlertCallback("positive" or "negative"), e.g. by the host's send command.</summary>
    public static void ShowNativeAlert(object dialogConfig)
    {
        var texts = JObject.Parse(JsonUtility.ToJson(dialogConfig)).Properties().Select(p => (string)p.Value).Where(t => !string.IsNullOrEmpty(t));
        AndroidDevice.Tell("Alert: " + string.Join(" | ", texts));
    }

    public static void ScheduleLocalNotification(string title, string message, int delayInSeconds)
    {
        AndroidLocalNotification.SendNotification(AndroidDevice.Notifications.Keys.DefaultIfEmpty(0).Max() + 1, delayInSeconds, title, message);
    }

    public static void ClearAllLocalNotifications() { AndroidLocalNotification.CancelAllNotifications(); }
    public static void SetCustomPushNotificationIconResource(string resourceName) { AndroidDevice.Tell("Notification icon: " + resourceName); }
    public static void SetCustomPushNotificationSoundResource(string resourceName) { AndroidDevice.Tell("Notification sound: " + resourceName); }

    /// <summary>Unity is up: the deep link the app was opened with, if any, is handed over.</summary>
    public static void UnityIsReady()
    {
        var url = (string)AndroidDevice.Settings["launchUrl"];
        if (url != null) AndroidDevice.SendMessage("DravaRioSDK", "UrlDataReceived", url);
    }

    /// <summary>Tracking is up: the push the app was opened from, if any, is handed over for tracking.</summary>
    public static string TrackingIsReady()
    {
        var push = AndroidDevice.Settings["launchPush"]?.ToString(Newtonsoft.Json.Formatting.None);
        if (push != null) AndroidDevice.SendMessage("DravaRioSDK", "LaunchFromPushNotitification", push);
        return push ?? string.Empty;
    }
}
