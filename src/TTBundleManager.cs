using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The bundles on offer to the player now: the store items the remote data's "active_bundles" names
/// ({"ids": ["STARTER_A", ...]}).
/// </summary>
public class TTBundleManager {
	public static readonly TTBundleManager Instance = new TTBundleManager();

	public List<StoreItem> GetMyActiveBundles() {
		List<StoreItem> bundles = new List<StoreItem>();
		JObject active;
		if (TTDynamicData.GetDynamicData().TryGetValue("active_bundles", out active) && active["ids"] != null) {
			foreach (JToken id in active["ids"]) {
				bundles.Add(StoreItemManager.Instance.GetStoreItemById((string)id));
			}
		}
		return bundles;
	}
}
