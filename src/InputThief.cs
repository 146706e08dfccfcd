using UnityEngine;

/// <summary>
/// A blocker over the whole screen while the game waits, with or without a message.
/// </summary>
public class InputThief : MonoBehaviour {
	public static InputThief Instance;

	public GameObject Blocker;
	public UILabel MessageLabel;

	float _timeLeft;

	void Awake() {
		Instance = this;
	}

	void Update() {
		if (_timeLeft > 0f) {
			_timeLeft -= Time.unscaledDeltaTime;
			if (_timeLeft <= 0f) Deactivate(true);
		}
	}

	/// <summary>Blocks input showing the message; with a timeout it lets go by itself after that many seconds.</summary>
	public void Activate(LocalizedString message, float timeoutSeconds = 0f) {
		Blocker.SetActive(true);
		MessageLabel.text = message;
		_timeLeft = timeoutSeconds;
	}

	public void ActivateHidden() {
		Blocker.SetActive(true);
		MessageLabel.text = string.Empty;
		_timeLeft = 0f;
	}

	public void Deactivate(bool immediate = false) {
		Blocker.SetActive(false);
		_timeLeft = 0f;
	}

	public bool IsActive {
		get { return Blocker.activeSelf; }
	}
}
