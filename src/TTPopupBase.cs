using UnityEngine;

/// <summary>
/// A popup: counted by ScreenManager.IsPopupActive from PopupInit until ClosePopup removes it.
/// </summary>
public class TTPopupBase : MonoBehaviour {
	public void PopupInit() {
		ScreenManager.Instance.RegisterPopup(this);
	}

	public void ClosePopup() {
		ScreenManager.Instance.UnregisterPopup(this);
		Destroy(gameObject);
	}
}
