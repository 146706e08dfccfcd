using UnityEngine;
using PhotoFinish.Storage;

/// <summary>
/// Changes the player's cash, horseshoes (premium) and energy.
/// </summary>
public class ResourceManager : MonoBehaviour {
	public const int MAX_ENERGY = 10;

	/// <summary>Where a change came from, for the records.</summary>
	public enum Category {
		ADS,
		IAP,
		RaceCost,
		Reward
	}

	public static ResourceManager Instance;

	void Awake() {
		Instance = this;
	}

	public void AddPremium(int amount, Category category, string label) {
		UserDataManager.Instance.userData.premium += amount;
		Changed("premium", amount, category, label);
	}

	public void AddCash(int amount, Category category, string label) {
		UserDataManager.Instance.userData.cash += (uint)amount;
		Changed("cash", amount, category, label);
	}

	/// <summary>Energy never goes below zero.</summary>
	public void DeductEnergy(int amount, Category category = Category.RaceCost, string label = "") {
		User user = UserDataManager.Instance.userData;
		user.energy = Mathf.Max(0, user.energy - amount);
		Changed("energy", -amount, category, label);
	}

	public void RefillEnergy(Category category, string label) {
		User user = UserDataManager.Instance.userData;
		int added = Mathf.Max(0, MAX_ENERGY - user.energy);
		user.energy = Mathf.Max(user.energy, MAX_ENERGY);
		Changed("energy", added, category, label);
	}

	/// <summary>
	/// Buys the shop item through the store: once paid, its horseshoes, cash and energy are the
	/// player's; a failure shows why.
	/// </summary>
	public void ConfirmPurchase(StoreItem item) {
		TTIAPManager.Instance.AttemptPurchase(item, OnPurchaseSuccess, OnPurchaseFailure);
	}

	void OnPurchaseSuccess(StoreItem item) {
		User user = UserDataManager.Instance.userData;
		AddPremium(item.premium, Category.IAP, item.productId);
		AddCash(item.cash, Category.IAP, item.productId);
		user.energy += item.energy;
		user.highestIAPSpend = Mathf.Max(user.highestIAPSpend, item.costUsd);
		PersistentData.SetDirty(true);
		HUDScript.Instance.DoHUDUpdate();
		ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupPurchaseComplete", new iLocHash("item", iLoc.T(item.title))), new PopupButton("OKAY!"));
	}

	void OnPurchaseFailure(string reason) {
		ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupPurchaseFailed") + reason, new PopupButton("OKAY"));
	}

	void Changed(string resource, int amount, Category category, string label) {
		Logger.Debug(resource + " " + amount + " (" + category + " " + label + ")");
		PersistentData.SetDirty(false);
	}
}
