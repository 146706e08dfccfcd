/*
 * Creates its one instance on first access, applies the data already loaded, then subscribes Apply
 * so each later download overwrites the sections it carries.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Tuning values from the remote data ("variables" and "purchase_behaviour"), updated when new data
/// is downloaded.
/// </summary>
public class TTRuntime {
	public class RuntimeVariables {
		public float dynamicDifficultyBump;
		public int latestAndroidVersion;
		public bool forceUpgradeAndroidVersion;
		public int maxWatchToEarnPerSession;
		public string plunderLeagueClientApp;
	}

	public class PurchaseBehaviourSettings {
		public bool show_free_horseshoes_button;
	}

	static TTRuntime _instance;

	public static TTRuntime Instance {
		get {
			if (_instance == null) {
				_instance = new TTRuntime();
				_instance.Apply(TTDynamicData.GetDynamicData());
				TTDynamicData.OnDataDownloaded += _instance.Apply;
			}
			return _instance;
		}
	}

	public RuntimeVariables Variables = new RuntimeVariables();
	public PurchaseBehaviourSettings PurchaseBehaviour;

	void Apply(Dictionary<string, JObject> data) {
		JObject section;
		if (data.TryGetValue("variables", out section)) {
			Variables = section.ToObject<RuntimeVariables>();
		}
		// When "variables" is absent, Variables keeps its previous value, but PurchaseBehaviour
		// becomes null when its section is missing, so callers must check it for null.
		PurchaseBehaviour = data.TryGetValue("purchase_behaviour", out section) ? section.ToObject<PurchaseBehaviourSettings>() : null;
	}
}
