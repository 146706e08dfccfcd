using UnityEngine;

/// <summary>
/// Chooses the font set the labels need for the current language: the languages with their own
/// scripts get the localized font.
/// </summary>
public class FontManager : MonoBehaviour {
	public static FontManager Instance;

	public bool UseLocalizedFont { get; private set; }

	void Awake() {
		Instance = this;
	}

	public void CheckForLocalizedTextFieldSwap() {
		iLoc.Language language = iLoc.Instance.CurLanguage;
		UseLocalizedFont = language == iLoc.Language.Chinese || language == iLoc.Language.Japanese
			|| language == iLoc.Language.Arabic || language == iLoc.Language.Russian;
	}
}
