using System.Collections.Generic;
using UnityEngine;

namespace DravaRio {
	/// <summary>
	/// The SDK's keys and switches, read from Resources/DravaRioSDKConfig. AdjustEventTokens maps the
	/// SDK's attribution event names to the event tokens set up for the app.
	/// </summary>
	public class DravaRioSDKConfig : ScriptableObject {
		public string TpApiKey;
		public bool SandboxMode = true;
		public string GCMSenderId;
		public string SuperSonicAppKey;
		public int SwrveAppId;
		public string SwrveApiKey;
		public string AdjustAppToken;
		public Dictionary<string, string> AdjustEventTokens = new Dictionary<string, string>();

		public static DravaRioSDKConfig LoadFromResources() {
			return Resources.Load<DravaRioSDKConfig>("DravaRioSDKConfig");
		}

		/// <summary>Every service the SDK starts has its key.</summary>
		public bool IsValid {
			get {
				return !string.IsNullOrEmpty(TpApiKey) && !string.IsNullOrEmpty(SuperSonicAppKey) && SwrveAppId > 0
					&& !string.IsNullOrEmpty(SwrveApiKey) && !string.IsNullOrEmpty(AdjustAppToken);
			}
		}

		public override string ToString() {
			return JsonUtility.ToJson(this, true);
		}
	}
}
