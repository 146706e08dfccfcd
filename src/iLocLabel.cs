/*
 * Sets a UILabel's text to the translation of a key, optionally uppercased. When asked, it
 * re-translates the text on every language change until it is destroyed.
 */
using UnityEngine;
using ArabicSupport;


[RequireComponent(typeof(UILabel))]
public class iLocLabel : MonoBehaviour 
{
	public string key;
	public bool SUBSCRIBE_TO_CHANGES;
	public bool FORCE_UPPER;

	private UILabel label;

	void Awake() {
		
		label = GetComponent<UILabel>();
		
		// An empty key makes the label's own starting text the key.
		if (key == string.Empty) 
			key = label.text;
		
		string text = iLoc.T(key);
		if (FORCE_UPPER) text = text.ToUpper();
		label.text = text;
		if (SUBSCRIBE_TO_CHANGES) {
			iLoc.OnLanguageChanged += HandleOnLanguageChanged;
		}
	}

	void HandleOnLanguageChanged (iLoc.Language newLanguage)
	{
		label.text = iLoc.T(key);
		if (FORCE_UPPER) label.text = label.text.ToUpper();
		if(iLoc.Instance.CurLanguage ==iLoc.Language.Arabic)
		{
			label.text = ArabicFixer.Fix(label.text);
		}
	}

	void OnDestroy() {
		// Unsubscribes under the same flag that Awake used to subscribe.
		if (SUBSCRIBE_TO_CHANGES) {
			iLoc.OnLanguageChanged -= HandleOnLanguageChanged;
		}
	}

}
