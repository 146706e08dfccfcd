using UnityEngine;

/// <summary>
/// Flags and values screens hand each other during a session.
/// </summary>
public class Helpers : MonoBehaviour {
	public static Helpers instance;

	/// <summary>The scene the loading screen loads next: "Main", "UI" or "Gameplay".</summary>
	public string SCENE_TO_LOAD = string.Empty;
	public bool IsInRace;
	/// <summary>The boot popups show once, on the first arrival at the main menu.</summary>
	public bool BOOT_PROMPT = true;
	public bool ALLOW_BREEDING_PROMPTS = true;
	public bool ALLOW_UPGRADE_PROMPTS = true;
	public bool QUEUE_INVITE_FRIENDS;
	public bool QUEUE_RATE_POPUP;
	public string _lastRequirement = string.Empty;
	public string _upgradeDeepLink = string.Empty;

	void Awake() {
		instance = this;
	}
}
