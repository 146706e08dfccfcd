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

	void Changed(string resource, int amount, Category category, string label) {
		Logger.Debug(resource + " " + amount + " (" + category + " " + label + ")");
		PersistentData.SetDirty(false);
	}
}
