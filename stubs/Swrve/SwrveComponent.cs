// Stand-in for the Swrve SDK (CRM and remote resources): the user's resources come from the
// stand-in settings, section "swrve", as {"resources": {"<resource id>": {"<attribute>": "<value>"}}}.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent _instance;
    public static SwrveComponent Instance
    {
        get { return _instance != null ? _instance : (_instance = new GameObject("SwrvePrefab").AddComponent<SwrveComponent>()); }
    }

    public readonly SwrveSDK SDK = new SwrveSDK();

    void Awake() { _instance = this; }
}

public class SwrveSDK
{
    /// <summary>Answers on a later frame with the resources and their JSON.</summary>
    public void GetUserResources(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
    {
        EngineLoop.RunOnMainThread(() =>
        {
            var json = StandInSettings.Section("swrve")["resources"]?.ToString(Formatting.None) ?? "{}";
            onResult(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json), json);
        });
    }
}
