using UnityEngine;

/// <summary>
/// The heads-up display: cash, horseshoes and energy, the Back button (also the device's back key)
/// and the energy offers.
/// </summary>
public class HUDScript : MonoBehaviour {
	public static HUDScript Instance;

	public UILabel CashLabel;
	public UILabel PremiumLabel;
	public UILabel EnergyLabel;
	public GameObject BackButton;
	public GameObject AddButton;
	public GameObject EnergyPoppit;

	void Awake() {
		Instance = this;
	}

	void Update() {
		if (BackButton.activeSelf && Input.GetKeyUp(KeyCode.Escape)) {
			OnBackButtonClicked();
		}
	}

	void OnBackButtonClicked() {
		ScreenManager.Instance.OnBackButtonPressed();
	}

	public void ShowHUD() {
		gameObject.SetActive(true);
		DoHUDUpdate();
	}

	public void HideHUD() {
		gameObject.SetActive(false);
	}

	public void DoHUDUpdate() {
		User user = UserDataManager.Instance.userData;
		CashLabel.text = user.cash.ToString("N0");
		PremiumLabel.text = user.premium.ToString("N0");
		EnergyLabel.text = user.energy + "/" + ResourceManager.MAX_ENERGY;
	}

	public void EnableBackButton() {
		BackButton.SetActive(true);
	}

	public void DisableBackButton() {
		BackButton.SetActive(false);
	}

	public void SetAddButtonVisibility(bool visible) {
		AddButton.SetActive(visible);
	}

	public void ShowEnergyPoppit() {
		EnergyPoppit.SetActive(true);
	}

	/// <summary>The first time the player runs out of energy, it is refilled for free, once.</summary>
	public void ShowFirstTimeEnergyRefill() {
		UserDataManager.Instance.userData.firstTimeEnergyGrant = true;
		ResourceManager.Instance.RefillEnergy(ResourceManager.Category.Reward, "firstTimeEnergyGrant");
		DoHUDUpdate();
		ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupFirstTimeEnergyRefill"), new PopupButton("OKAY!"));
	}
}
