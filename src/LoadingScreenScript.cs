/*
 * Shows a loading screen with a rotating tip and background, then loads the requested scene
 * asynchronously and announces completion through a static event. Awake picks the tip and
 * instantiates its background prefab, then sets a flag. Start subscribes to the
 * screen-transition-in event. That handler unsubscribes itself, corrects the target scene name and
 * starts loading; when a tip label exists, loading first waits for the flag. The load may bring in
 * WinnersCircle first and the target additively, then logs timing, holds briefly, raises
 * OnLoadComplete and clears the target name.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using GameAnalyticsSDK;
using RenmeTec;

public class LoadingScreenScript : MonoBehaviour {
    public delegate void LoadCompleteHandler();

    public UILabel TitleLabel;
    public UILabel TipLabel;
	public bool isLoadingScreenNoImage = false;

    private bool isTextureLoaded = false;

    public static event LoadCompleteHandler OnLoadComplete;
    /// <summary>
    /// Does nothing when no handler is subscribed.
    /// </summary>
    public static void RaiseLoadComplete() {
        if (OnLoadComplete != null) {
            OnLoadComplete();
        }
    }

    private void Awake() {
        if (TipLabel != null) {
            GetRandomTip();
        }
        if(HUDScript.Instance != null) {
            HUDScript.Instance.DisableBackButton();
        }
    }

    void Start() {
        ScreenManager.OnScreenTransitionIn += HandleOnScreenTransitionIn;
    }

    void GetRandomTip(){
        // The stored index defaults to 1, and anything 4 or above wraps back to 1, so tips cycle
        // 1, 2, 3, 1. The index only advances when the prefab loads, so a missing prefab keeps the
        // same tip for the next load.
        int tip = PlayerPrefs.GetInt(PlayerPrefKeys.LoadingTipIndex, 1);
        if(tip >= 4) {
            tip = 1;
        }
        Logger.Debug("Loading tip " + tip);
        string prefix = "loading";
        Mission activeMission = UserDataManager.Instance._activeMission;
        // Training and seasonal missions take their title, body and prefab from the
        // raceSeasonLoading keys instead of loading.
        if (activeMission != null && (activeMission.type == "training" || activeMission.type == "seasonal")) {
            prefix = "raceSeasonLoading";
        }
        TitleLabel.text = iLoc.T(prefix + tip + "Title");
        TipLabel.text = iLoc.T(prefix + tip + "Body");

		// For example, prefix "loading" and tip 2 give "Prefabs/loading02".
		string assetPath = "Prefabs/" + prefix + "0" + tip;
        GameObject loadingBg = RenmeTec.AssetLoader.Load<GameObject>(assetPath);
        if(loadingBg != null) {
            GameObject loadingBg_16x9 = Instantiate(loadingBg);
            loadingBg_16x9.transform.SetParent(transform);
            TTUtils.ResetToZero(loadingBg_16x9.transform);
            PlayerPrefs.SetInt(PlayerPrefKeys.LoadingTipIndex, tip + 1);
        }else{
            Logger.Error("Couldnt load load screen: " + assetPath);
        }

		// Set even when the prefab failed to load, so LoadScene does not wait forever on a missing
		// asset.
		isTextureLoaded = true;

    }

    private void HandleOnScreenTransitionIn(string screenName) {
        // Unsubscribing first makes the handler run once for this screen.
        ScreenManager.OnScreenTransitionIn -= HandleOnScreenTransitionIn;

        string sceneToLoad = Helpers.instance.SCENE_TO_LOAD;
        // Any other name, including an empty one, falls back to Main.
        if (sceneToLoad == "Main" || sceneToLoad == "UI" || sceneToLoad == "Gameplay") {
			//Valid options
		}else{
            Helpers.instance.SCENE_TO_LOAD = "Main";
        }

        if (TipLabel != null) {
			StartCoroutine(LoadScene());
        } else {
            StartCoroutine(AsyncLoadSceneForReal());
        }
    }

    IEnumerator LoadScene(){
		while (!isTextureLoaded) {
			yield return new WaitForEndOfFrame();
		}

        // Allow loading screen texture to be displayed before starting async load.
        StartCoroutine(AsyncLoadSceneForReal());
    }

    IEnumerator AsyncLoadSceneForReal() {
        // Determine if we are in race.
        Helpers.instance.IsInRace = false;
        if (Helpers.instance.SCENE_TO_LOAD == "Gameplay") {
            Helpers.instance.IsInRace = true;
        }

        Stopwatch load_watch = new Stopwatch();
        load_watch.Start();

        UnityEngine.SceneManagement.LoadSceneMode loadMode = UnityEngine.SceneManagement.LoadSceneMode.Single;

        Mission active = UserDataManager.Instance._activeMission;
        if (active != null && Helpers.instance.IsInRace) {
            // && binds tighter than ||, so this reads: major mission whose current major index is
            // 5, or seasonal race that counts as a major. Then WinnersCircle loads in Single mode
            // and the target scene is added on top of it.
            if (active.type == "major" && RegionDataManager.Instance.GetCurMajorMission(-1).idx == 5 || (active.type == "seasonal" && TimedSeasonManager.IsRaceAMajor(active))) {
                loadMode = UnityEngine.SceneManagement.LoadSceneMode.Additive;
                UnityEngine.AsyncOperation specialLoadOp = TTSceneManager.instance.LoadSceneAsync("WinnersCircle", UnityEngine.SceneManagement.LoadSceneMode.Single);
                while (!specialLoadOp.isDone) {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        UnityEngine.AsyncOperation loadOp = TTSceneManager.instance.LoadSceneAsync(Helpers.instance.SCENE_TO_LOAD, loadMode);
        while (!loadOp.isDone) {
            yield return new WaitForEndOfFrame();
        }

        load_watch.Stop();
        Logger.Info("Loading took: " + load_watch.Elapsed.TotalMilliseconds + "ms", "cyan");
        GameAnalytics.NewDesignEvent("loadgameplay", (float)load_watch.Elapsed.TotalMilliseconds);

        // The screen is held 1.75 s after a normal load, or only 0.35 s when loading took over
        // 3250 ms; a 4000 ms load waits 0.35 s.
        float artificialWait = 1.75f;
        if(load_watch.Elapsed.TotalMilliseconds > 3250) {
            artificialWait = 0.35f;
        }
        yield return new WaitForSeconds(artificialWait);

        if(Helpers.instance.IsInRace) {
            // In a race, the fade callback hides the menu background, disables this panel and
            // starts the in-game flow.
            TTCameraFade.DoFadeOut(0.5f, () => {
                ScreenManager.Instance.SetBackgroundVisibility(false, BackgroundManager.Backgrounds.NORMAL);
                gameObject.GetComponent<UIPanel>().enabled = false;
                InGameFlowManager.Instance.Initialize();
            });
        }

        RaiseLoadComplete();

        // Cleared so a later load has to set its own target; an empty name would otherwise become
        // Main at the next transition.
        Helpers.instance.SCENE_TO_LOAD = string.Empty;
    }
}
