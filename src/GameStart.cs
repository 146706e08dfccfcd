using System.Collections.Generic;
using UnityEngine;
using DravaRio;
using PhotoFinish.Storage;

/// <summary>
/// The game's start: creates the managers the scene holds and the interface, loads localization, the
/// remote data and the saved game, joins the online services (Facebook's startup signs in to AWS, a
/// registered device subscribes to its language's topic), starts the cloud-save checker, then opens
/// the main menu. The SDK and Plunder League start with the game; the SDK's analytics and ads start
/// once the player's identity is known (the device is registered).
/// </summary>
public class GameStart : MonoBehaviour {
	void Awake() {
		DontDestroyOnLoad(gameObject);

		TextAssetManager texts = gameObject.AddComponent<TextAssetManager>();
		texts.MISSION_DATA = Resources.Load<TextAsset>("Data/Missions");
		texts.UPGRADE_DATA = Resources.Load<TextAsset>("Data/Upgrades");
		texts.MYSTERYBOX_DATA = Resources.Load<TextAsset>("Data/MysteryBoxes");
		gameObject.AddComponent<FontManager>();
		gameObject.AddComponent<UserDataManager>();
		gameObject.AddComponent<RegionDataManager>();
		gameObject.AddComponent<UpgradeManager>();
		gameObject.AddComponent<MysteryBoxManager>();
		gameObject.AddComponent<ResourceManager>();
		gameObject.AddComponent<StoreItemManager>();
		gameObject.AddComponent<Helpers>();
		gameObject.AddComponent<TTNativeUtils>();
		gameObject.AddComponent<SocialInterface>();
		gameObject.AddComponent<AchievementManager>();
		gameObject.AddComponent<NotificationManager>();
		FacebookManager.OnFacebookStartup += (facebookId, accessToken) => AWSManager.Instance.Initialize(accessToken);
		AWSManager.OnDeviceRegistered += () => {
			DravaRioSDK.Instance.PlayerID = AWSManager.Instance.GetCognitoId();
			AWSManager.Instance.SubscribeToTopics(iLoc.Instance.CurLanguage);
			AdManager.Instance.Initialize();
		};
		gameObject.AddComponent<AWSManager>();
		gameObject.AddComponent<FacebookManager>();
		gameObject.AddComponent<CloudSaveManager>();
		gameObject.AddComponent<TTIAPManager>();
		gameObject.AddComponent<AdManager>();
		gameObject.AddComponent<FTUEManager>();
		Instantiate(Resources.Load<GameObject>("Prefabs/UIRoot")).name = "UIRoot";

		iLoc.Initialize(Resources.Load<LocalizationConfig>("LocalizationConfig"));
		TTDynamicData.Initialize();
		PersistentData.Initialize(UserDataManager.Instance, RegionDataManager.Instance, UserHorseManager.Instance, UpgradeManager.Instance, iLoc.Instance);

		DravaRioSDK.OnAppStateChange += OnAppStateChange;
		DravaRioSDK.OnInAppMessageAction += OnInAppMessageAction;
		DravaRioSDK.Instance.Initialize();

		PlunderLeague.Initialize(TTRuntime.Instance.Variables.plunderLeagueClientApp);
		PlunderLeague.ReportLaunch();
	}

	/// <summary>The game pauses while an in-app message covers it.</summary>
	void OnAppStateChange(DravaRioSDK.StateChangeActions action, DravaRioSDK.StateChangeReasons reason) {
		TTUtils.SetTimeScale(action == DravaRioSDK.StateChangeActions.Pause ? 0f : 1f);
	}

	void OnInAppMessageAction(Dictionary<string, string> data, string action) {
		Logger.Info("In-app message action " + action);
	}

	void Start() {
		TTDynamicData.LoadDynamicDataFromWeb();
		CloudSaveManager.Instance.Resume();
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAINMENU);
	}
}
