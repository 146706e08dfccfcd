// Stand-in for the Swrve SDK (events, user properties, in-app message and push listeners, remote
// resources). Events and user updates sent after Init are kept and logged. The user's resources
// come from the "swrve" settings ("resources": {"id": {"attribute": "value"}}) and arrive on a
// later frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using SwrveUnity.ResourceManager;
using UnityEngine;

public interface ISwrveMessageListener { void OnShow(); void OnClose(); }
public interface ISwrveCustomButtonListener { void OnAction(string customAction); }
public interface ISwrvePushNotificationListener
{
    void OnNotificationReceived(Dictionary<string, object> notification);
    void OnOpenedFromPushNotification(Dictionary<string, object> notification);
}

public class SwrveConfig
{
    public string UserId;
    public string GCMPushNotificationIconId;
    public string GCMPushNotificationMaterialIconId;
    public string GCMPushNotificationLargeIconId;
    public int GCMPushNotificationAccentColor;
}

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance;
    public bool InitialiseOnStart = true;
    public int AppId;
    public string ApiKey;
    public SwrveConfig Config = new SwrveConfig();
    public SwrveSDK SDK = new SwrveSDK();

    void Awake() { Instance = this; }
    void Start() { if (InitialiseOnStart) Init(AppId, ApiKey); }

    public void Init(int appId, string apiKey) { SDK.Init(appId, apiKey, Config); }
}

public class SwrveSDK
{
    public readonly SwrveResourceManager ResourceManager = new SwrveResourceManager();
    /// <summary>
    /// This stub shows no in-app messages and receives no push notifications, so these listeners
    /// are never called.
    /// </summary>
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public ISwrvePushNotificationListener PushNotificationListener;
    public Action ResourcesUpdatedCallback;
    public string UserId { get; private set; }
    /// <summary>Stand-in only: what was sent, in order ("user.update" for user updates).</summary>
    public readonly List<KeyValuePair<string, Dictionary<string, string>>> Sent = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public void Init(int appId, string apiKey, SwrveConfig config)
    {
        if (appId <= 0 || string.IsNullOrEmpty(apiKey)) throw new ArgumentException("Please use a valid Swrve app id and API key");
        UserId = string.IsNullOrEmpty(config.UserId) ? SystemInfo.deviceUniqueIdentifier : config.UserId;
        EngineLoop.RunOnMainThread(() =>
        {
            ResourceManager.UserResources = ReadResources().ToDictionary(r => r.Key, r => new SwrveResource(r.Value));
            ResourcesUpdatedCallback?.Invoke();
        });
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null) { Send(name, payload ?? new Dictionary<string, string>()); }
    public void UserUpdate(Dictionary<string, string> attributes) { Send("user.update", attributes); }

    /// <summary>
    /// No network is used here: events and user updates are only copied into Sent and logged,
    /// whereas the Swrve SDK queues them and uploads them to Swrve's servers.
    /// </summary>
    void Send(string name, Dictionary<string, string> data)
    {
        if (UserId == null) { Debug.LogWarning("Swrve: not initialised, dropping " + name); return; }
        Sent.Add(new KeyValuePair<string, Dictionary<string, string>>(name, new Dictionary<string, string>(data)));
        Debug.Log("Swrve " + name + ": " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value)));
    }

    public void GetUserResources(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
    {
        EngineLoop.RunOnMainThread(() =>
        {
            Dictionary<string, Dictionary<string, string>> resources;
            try { resources = ReadResources(); }
            catch (Exception e) { onError(e); return; }
            onResult(resources, JObject.FromObject(resources).ToString());
        });
    }

    /// <summary>
    /// Resources are read from the settings on each call instead of being downloaded from Swrve's
    /// servers.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> ReadResources()
    {
        var json = StandInSettings.Section("swrve")["resources"] ?? new JObject();
        return ((JObject)json).Properties().ToDictionary(r => r.Name, r => ((JObject)r.Value).Properties().ToDictionary(a => a.Name, a => (string)a.Value));
    }
}

namespace SwrveUnity.ResourceManager
{
    public class SwrveResource
    {
        public readonly Dictionary<string, string> Attributes;
        public SwrveResource(Dictionary<string, string> attributes) { Attributes = attributes; }

        public T GetAttribute<T>(string name, T defaultValue)
        {
            return Attributes.TryGetValue(name, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public class SwrveResourceManager
    {
        public Dictionary<string, SwrveResource> UserResources = new Dictionary<string, SwrveResource>();

        public SwrveResource GetResource(string resourceId)
        {
            return UserResources.TryGetValue(resourceId, out var resource) ? resource : null;
        }

        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            var resource = GetResource(resourceId);
            return resource == null ? defaultValue : resource.GetAttribute(attributeName, defaultValue);
        }
    }
}
