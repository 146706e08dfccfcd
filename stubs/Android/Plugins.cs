// Stand-in for the Android native plug-ins the game calls from C#: local notifications, the
// device's locale (PreciseLocale; the "android" setting "locale", else the machine's culture),
// mail and social sharing, and the screenshot maker. What they are told goes to the device.
using System;
using System.Collections;
using System.Globalization;
using StandIn.Android;
using UnityEngine;

public static class AndroidLocalNotification
{
    public static void SendNotification(int id, long delayInSeconds, string title, string message)
    {
        AndroidDevice.Notifications[id] = title + ": " + message;
        AndroidDevice.Tell("Notification " + id + " in " + delayInSeconds + "s: " + title + ": " + message);
    }

    public static void CancelNotification(int id)
    {
        if (AndroidDevice.Notifications.Remove(id)) AndroidDevice.Tell("Notification " + id + " cancelled");
    }

    public static void CancelAllNotifications()
    {
        AndroidDevice.Notifications.Clear();
        AndroidDevice.Tell("Notifications cancelled");
    }
}

public static class PreciseLocale
{
    /// <summary>A device always has a locale: a machine without one (the invariant culture) reads as en-US.</summary>
    static CultureInfo Culture
    {
        get
        {
            var name = (string)AndroidDevice.Settings["locale"] ?? CultureInfo.CurrentCulture.Name;
            return new CultureInfo(name.Length == 0 ? "en-US" : name);
        }
    }
    static RegionInfo Region { get { var c = Culture; return c.IsNeutralCulture ? null : new RegionInfo(c.Name); } }

    public static string GetLanguageID() { return Culture.TwoLetterISOLanguageName; }
    public static string GetLanguage() { return CultureInfo.GetCultureInfo(Culture.TwoLetterISOLanguageName).EnglishName; }
    public static string GetRegion() { return Region?.TwoLetterISORegionName ?? string.Empty; }
    public static string GetCurrencyCode() { return Region?.ISOCurrencySymbol ?? string.Empty; }
    public static string GetCurrencySymbol() { return Region?.CurrencySymbol ?? string.Empty; }
}

public static class AndroidSocialGate
{
    public static void SendMail(string subject, string body, string chooserTitle, string recipients, Texture2D texture = null)
    {
        AndroidDevice.Tell("Mail to " + recipients + ": " + subject + ": " + body + Picture(texture));
    }

    internal static string Picture(Texture2D texture) { return texture == null ? string.Empty : " [image " + texture.width + "x" + texture.height + "]"; }
}

public static class UM_ShareUtility
{
    public static void TwitterShare(string status, Texture2D texture = null) { AndroidDevice.Tell("Twitter share: " + status + AndroidSocialGate.Picture(texture)); }
    public static void FacebookShare(string message, Texture2D texture = null) { AndroidDevice.Tell("Facebook share: " + message + AndroidSocialGate.Picture(texture)); }
}

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(_instance);
            }
            return _instance;
        }
    }
}

/// <summary>Takes a screenshot at the end of the frame: a blank texture of the screen's size.</summary>
public class SA_ScreenShotMaker : SA_Singleton<SA_ScreenShotMaker>
{
    public event Action<Texture2D> OnScreenshotReady;

    public void GetScreenshot() { StartCoroutine(Grab()); }

    IEnumerator Grab()
    {
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D(Screen.width, Screen.height);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        OnScreenshotReady?.Invoke(texture);
    }
}
