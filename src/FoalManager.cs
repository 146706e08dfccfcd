using UnityEngine;

/// <summary>
/// The bubble that shows while a foal is in training; a tap on it goes to the screen it shows on.
/// </summary>
public class FoalManager : MonoBehaviour {
	public static FoalManager Instance;

	public UIButtonMessage FoalPoppit;

	void Awake() {
		Instance = this;
	}

	public void ShowFoalPoppitIfExists() {
		bool hasFoal = UserHorseManager.GetFoalIfExists() != null;
		FoalPoppit.gameObject.SetActive(hasFoal);
		FoalPoppit.target = ScreenManager.Instance.CurrentScreen;
	}

	public void HideFoalPoppit() {
		FoalPoppit.gameObject.SetActive(false);
	}
}
