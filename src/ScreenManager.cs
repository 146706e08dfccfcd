using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>The names of the screens, as their views are named under Screens/.</summary>
public static class Screens {
	public const string SCREEN_MAINMENU = "MainMenuScreen";
	public const string SCREEN_MAP = "MapScreen";
	public const string SCREEN_LIVE_EVENT = "LiveEventScreen";
	public const string SCREEN_LOADING = "LoadingScreen";
	public const string SCREEN_MYSTABLE = "MyBarnScreen";
	public const string SCREEN_MAJORRACEINTRO = "MajorRaceIntroScreen";
	public const string SCREEN_CREDITS = "CreditsScreen";
	public const string SCREEN_FOALTRAINING = "FoalTrainingScreen";
	public const string SCREEN_HORSEAPPEARANCE = "HorseAppearanceScreen";
	public const string SCREEN_HORSEBREEDING = "HorseBreedingScreen";
	public const string SCREEN_ONLINE_STAKES_LEADERBOARD = "OnlineStakesLeaderboardScreen";
	public const string SCREEN_OPTIONS = "OptionsScreen";
	public const string SCREEN_TRIPLECROWNINTRO = "TripleCrownIntroScreen";
	public const string SCREEN_UPGRADES = "UpgradesScreen";
	public const string SCREEN_WHEELSPIN = "WheelSpinScreen";
}

/// <summary>How a new screen comes in: the TWEEN_UP and TWEEN_LEFT ones slide in, the others appear.</summary>
public static class ScreenTweens {
	public const string NONE = "NONE";
	public const string TWEEN_NONE = "TWEEN_NONE";
	public const string TWEEN_UP = "TWEEN_UP";
	public const string TWEEN_LEFT = "TWEEN_LEFT";
}

public class BackgroundManager {
	public enum Backgrounds {
		NORMAL,
		WINNERS_CIRCLE
	}
}

/// <summary>
/// A popup's button: its label (a localization key), and the method named ButtonCallback that a tap
/// sends to ButtonCallbackObject before the popup closes.
/// </summary>
public class PopupButton {
	public string ButtonLabel;
	public GameObject ButtonCallbackObject;
	public string ButtonCallback;
	public Color ButtonColor;

	public PopupButton(LocalizationKey label, GameObject callbackObject = null, string callback = null, Color color = default(Color)) {
		ButtonLabel = label;
		ButtonCallbackObject = callbackObject;
		ButtonCallback = callback;
		ButtonColor = color;
	}
}

/// <summary>
/// Opens screens (one at a time, from the views under Screens/; a screen without a view opens blank)
/// and popups on top of them, keeps the screen Back returns to, and moves items in and out.
/// </summary>
public class ScreenManager : MonoBehaviour {
	public static ScreenManager Instance;

	public delegate void ScreenTransitionHandler(string screenName);
	/// <summary>Raised once a new screen has started and finished coming in.</summary>
	public static event ScreenTransitionHandler OnScreenTransitionIn;

	public delegate void BackPressedHandler();
	/// <summary>Raised for Back instead of going back, while anything listens.</summary>
	public static event BackPressedHandler OnBackPressed;

	const float TRANSITION_TIME = 0.3f;
	const float OFFSCREEN = 1000f;

	public UITexture GameRenderTexture;
	public UISprite Background;
	public Transform ScreenParent;
	public Transform PopupParent;

	public GameObject CurrentScreen { get; private set; }
	/// <summary>What the opener of the current screen passed it.</summary>
	public Hashtable ScreenParameters { get; private set; }

	string _currentScreenName;
	string _lastScreen;
	readonly List<TTPopupBase> _popups = new List<TTPopupBase>();
	readonly Dictionary<GameObject, Vector3> _homePositions = new Dictionary<GameObject, Vector3>();

	void Awake() {
		Instance = this;
		DontDestroyOnLoad(gameObject);
		GameRenderTexture.mainTexture = new Texture2D(Screen.width, Screen.height);
	}

	public bool IsPopupActive {
		get {
			_popups.RemoveAll(p => p == null);
			return _popups.Count > 0;
		}
	}

	#region Screens
	public void InitializeNewScreen(string screenName, string tween = ScreenTweens.NONE, bool rememberCurrentScreen = false, Hashtable parameters = null) {
		if (rememberCurrentScreen && _currentScreenName != null) {
			_lastScreen = _currentScreenName;
		}
		if (CurrentScreen != null) {
			Destroy(CurrentScreen);
		}
		ScreenParameters = parameters;
		_currentScreenName = screenName;
		CurrentScreen = Open("Screens/" + screenName, ScreenParent);
		StartCoroutine(TransitionIn(CurrentScreen, screenName, tween));
	}

	IEnumerator TransitionIn(GameObject screen, string screenName, string tween) {
		// The screen's Start runs first, so it can listen for its own transition.
		yield return null;
		if (tween == ScreenTweens.TWEEN_UP || tween == ScreenTweens.TWEEN_LEFT) {
			Vector3 home = screen.transform.localPosition;
			screen.transform.localPosition = home + (tween == ScreenTweens.TWEEN_UP ? new Vector3(0f, -OFFSCREEN, 0f) : new Vector3(OFFSCREEN, 0f, 0f));
			screen.transform.DOLocalMove(home, TRANSITION_TIME);
			yield return new WaitForSeconds(TRANSITION_TIME);
		}
		if (OnScreenTransitionIn != null) {
			OnScreenTransitionIn(screenName);
		}
	}

	/// <summary>Sets the screen Back returns to.</summary>
	public void ResetLastScreen(string screenName) {
		_lastScreen = screenName;
	}

	public void GoBack() {
		if (_lastScreen != null) {
			string screenName = _lastScreen;
			_lastScreen = null;
			InitializeNewScreen(screenName);
		}
	}

	/// <summary>The Back button: a listener handles it when there is one, else the last screen opens.</summary>
	public void OnBackButtonPressed() {
		if (OnBackPressed != null) {
			OnBackPressed();
		} else {
			GoBack();
		}
	}

	GameObject Open(string path, Transform parent) {
		GameObject view = RenmeTec.AssetLoader.Load<GameObject>(path);
		GameObject go = view != null ? (GameObject)Instantiate(view, parent) : new GameObject();
		go.transform.SetParent(parent, false);
		go.name = path.Substring(path.LastIndexOf('/') + 1);
		return go;
	}
	#endregion

	#region Popups
	public void CreatePopup(LocalizedString title, LocalizedString body, bool showScrim, PopupButton button1, PopupButton button2 = null, PopupButton button3 = null, bool showCloseButton = false) {
		OpenPopup("Popups/Popup", title, body, showScrim, showCloseButton, button1, button2, button3);
	}

	public void CreateMiniPopup(LocalizedString body, PopupButton button) {
		OpenPopup("Popups/MiniPopup", null, body, true, false, button);
	}

	/// <summary>A tutorial-style popup; title and body given as keys are translated.</summary>
	public void CreateFTUEPopup(LocalizationKey title, LocalizationKey body, PopupButton button, bool showCloseButton = true, bool celebrate = false) {
		CreateFTUEPopup(iLoc.T(title), iLoc.T(body), button, showCloseButton, celebrate);
	}

	public void CreateFTUEPopup(LocalizationKey title, LocalizedString body, PopupButton button, bool showCloseButton = true, bool celebrate = false) {
		CreateFTUEPopup(iLoc.T(title), body, button, showCloseButton, celebrate);
	}

	public void CreateFTUEPopup(LocalizedString title, LocalizedString body, PopupButton button, bool showCloseButton = true, bool celebrate = false) {
		GameObject popup = OpenPopup("Popups/FTUEPopup", title, body, true, showCloseButton, button);
		SetActive(popup, "Celebration", celebrate);
	}

	/// <summary>Pays out the box and shows what it held.</summary>
	public void CreateMysteryBoxPopup(MysteryBox prize) {
		ResourceManager.Instance.AddCash(prize.cash, ResourceManager.Category.Reward, prize.id);
		ResourceManager.Instance.AddPremium(prize.premium, ResourceManager.Category.Reward, prize.id);
		UserDataManager.Instance.userData.energy += prize.energy;
		if (HUDScript.Instance != null) HUDScript.Instance.DoHUDUpdate();
		LocalizedString body = iLoc.T("mysteryBoxPrize", new iLocHash("cash", prize.cash.ToString("N0"), "premium", prize.premium.ToString(), "energy", prize.energy.ToString()));
		OpenPopup("Popups/MysteryBoxPopup", iLoc.T("mysteryBoxTitle"), body, true, false, new PopupButton("OKAY!"));
	}

	/// <summary>
	/// A popup with its texts and one active button per PopupButton, named after its label; a tap sends
	/// the button's callback to its object, then closes the popup.
	/// </summary>
	GameObject OpenPopup(string path, string title, string body, bool showScrim, bool showCloseButton, params PopupButton[] buttons) {
		GameObject popup = ShowPopup(path);
		if (title != null) SetLabel(popup.transform.Find("Title"), title);
		SetLabel(popup.transform.Find("Body"), body);
		SetActive(popup, "Scrim", showScrim);
		SetActive(popup, "CloseButton", showCloseButton);
		for (int i = 1; popup.transform.Find("Button" + i) != null; i++) {
			GameObject btn = popup.transform.Find("Button" + i).gameObject;
			PopupButton button = i <= buttons.Length ? buttons[i - 1] : null;
			btn.SetActive(button != null);
			if (button == null) continue;
			string label = iLoc.T(button.ButtonLabel);
			SetLabel(btn.transform.Find("Label"), label);
			btn.name = label;
			UIButtonMessage callback = btn.GetComponent<UIButtonMessage>();
			callback.target = button.ButtonCallbackObject;
			callback.functionName = button.ButtonCallback;
			UIButtonMessage close = btn.AddComponent<UIButtonMessage>();
			close.target = popup;
			close.functionName = "ClosePopup";
		}
		return popup;
	}

	static void SetLabel(Transform t, string text) {
		if (t != null) t.GetComponent<UILabel>().text = text;
	}

	static void SetActive(GameObject popup, string child, bool active) {
		Transform t = popup.transform.Find(child);
		if (t != null) t.gameObject.SetActive(active);
	}

	/// <summary>Opens a popup view (blank when the game has none) on top of everything.</summary>
	GameObject ShowPopup(string path) {
		GameObject popup = Open(path, PopupParent);
		TTPopupBase script = popup.GetComponent<TTPopupBase>() ?? popup.AddComponent<TTPopupBase>();
		script.PopupInit();
		return popup;
	}

	internal void RegisterPopup(TTPopupBase popup) {
		if (!_popups.Contains(popup)) _popups.Add(popup);
	}

	internal void UnregisterPopup(TTPopupBase popup) {
		_popups.Remove(popup);
	}

	public void ShowBuyCashScreen() { ShowPopup("Popups/BuyCashScreen"); }
	public void ShowBuyPremiumScreen() { ShowPopup("Popups/BuyPremiumScreen"); }
	public void ShowFreeHorseshoesScreen() { ShowPopup("Popups/FreeHorseshoesScreen"); }
	public void ShowInterstitialPopup() { ShowPopup("Popups/InterstitialPopup"); }
	public void ShowLiveEventOverviewPopup() { ShowPopup("Popups/LiveEventOverviewPopup"); }
	public void ShowTargetedEnergyOfferScreen() { ShowPopup("Popups/TargetedEnergyOfferScreen"); }
	public void ShowTimedSpecialOfferScreen() { ShowPopup("Popups/TimedSpecialOfferScreen"); }

	public void ShowHorseBreedingScreen(bool isRaceSeasonHorseSelect = false) {
		Hashtable parameters = new Hashtable();
		parameters.Add("isRaceSeasonHorseSelect", isRaceSeasonHorseSelect);
		InitializeNewScreen(Screens.SCREEN_HORSEBREEDING, ScreenTweens.NONE, false, parameters);
	}
	#endregion

	#region Item transitions
	/// <summary>Where the item sits when it is in: its position the first time it moved.</summary>
	Vector3 Home(GameObject item) {
		Vector3 home;
		if (!_homePositions.TryGetValue(item, out home)) {
			home = item.transform.localPosition;
			_homePositions[item] = home;
		}
		return home;
	}

	IEnumerator ItemIn(GameObject item, float delay, Vector3 from) {
		Vector3 home = Home(item);
		item.SetActive(false);
		yield return new WaitForSeconds(delay);
		item.transform.localPosition = home + from;
		item.SetActive(true);
		item.transform.DOLocalMove(home, TRANSITION_TIME).SetEase(Ease.OutBack);
	}

	void ItemOut(GameObject item, Vector3 to) {
		if (!item.activeSelf) return;
		Vector3 home = Home(item);
		item.transform.DOLocalMove(home + to, TRANSITION_TIME).OnComplete(() => {
			item.SetActive(false);
			item.transform.localPosition = home;
		});
	}

	public IEnumerator CustomTransitionUpFromBottom(GameObject item, float delay) { return ItemIn(item, delay, new Vector3(0f, -OFFSCREEN, 0f)); }
	public IEnumerator CustomTransitionDownFromTop(GameObject item, float delay) { return ItemIn(item, delay, new Vector3(0f, OFFSCREEN, 0f)); }
	public IEnumerator CustomTransitionLeftFromRight(GameObject item, float delay) { return ItemIn(item, delay, new Vector3(OFFSCREEN, 0f, 0f)); }
	public IEnumerator CustomTransitionRightFromLeft(GameObject item, float delay) { return ItemIn(item, delay, new Vector3(-OFFSCREEN, 0f, 0f)); }
	public void CustomTransitionItemDown(GameObject item) { ItemOut(item, new Vector3(0f, -OFFSCREEN, 0f)); }
	public void CustomTransitionItemUp(GameObject item) { ItemOut(item, new Vector3(0f, OFFSCREEN, 0f)); }
	public void CustomTransitionItemLeft(GameObject item) { ItemOut(item, new Vector3(-OFFSCREEN, 0f, 0f)); }
	public void CustomTransitionItemRight(GameObject item) { ItemOut(item, new Vector3(OFFSCREEN, 0f, 0f)); }
	#endregion

	/// <summary>Counts the label up from one number to the other over a second.</summary>
	public void AnimateText(UILabel label, int from, int to) {
		int value = from;
		label.text = from.ToString();
		DOTween.To(() => value, x => { value = x; if (label != null) label.text = x.ToString(); }, to, 1f);
	}

	public void SetBackgroundVisibility(bool visible, BackgroundManager.Backgrounds background = BackgroundManager.Backgrounds.NORMAL) {
		Background.gameObject.SetActive(visible);
		Background.spriteName = background == BackgroundManager.Backgrounds.NORMAL ? "bgNormal" : "bgWinnersCircle";
	}

	/// <summary>Shows the 3D engine's picture behind the interface.</summary>
	public void ShowEngineTexture() {
		GameRenderTexture.gameObject.SetActive(true);
	}
}
