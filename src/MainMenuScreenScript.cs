/*
 * Runs the main menu: staged entrance animations for its buttons, an input lock, boot-time popups,
 * and exit animations that lead into other screens. Start hides every animated element, hands each
 * to a ScreenManager transition coroutine with its own delay, and unlocks input after 0.7 s. It
 * also runs the boot popup checks and shows goal progress. Most button handlers play a sound, then
 * either open a screen directly or run DoCustomScreenTransitionOut, which animates everything off
 * screen and then calls back to open the next screen. Popup buttons reach methods here by name,
 * such as KillTheApp, GoToAppStore and OnCreateRaceSeasonHorse.
 */
using UnityEngine;
using System.Collections;

public class MainMenuScreenScript : MonoBehaviour {

    public GameObject BottomBacking;
    public GameObject BtnSpecials;
    public GameObject BtnOptions;
    public GameObject BtnPlay;
    public GameObject BtnLiveEvent;
    public GameObject Logo;
    public GameObject BtnFacebook;
    public GameObject BtnAskFriends;
    public GameObject BtnFreeHorseshoes;
    public UILabel ProgressLabel;
    public GameObject MainContainer;
    public GameObject BtnShare;
    public GameObject BtnSeasonCompetition;
    public UISprite[] SpecialFlowerGraphics;

    /// <summary>
    /// Set by LockInput and by the foal tap, cleared only by the delayed UnlockInput; exit
    /// transitions and the foal tap do nothing while it is set.
    /// </summary>
    private bool _isInputLocked = false;
    /// <summary>
    /// Chooses between the free horseshoes button and the two Facebook buttons, in both the
    /// entrance and the exit animations; stays false when there is no purchase behaviour.
    /// </summary>
    private bool _showFreeHorseshoes;
    void Awake() {
        MainContainer.SetActive(true);
        UserDataManager.Instance.userData.RefreshSpecialRaceTime();

        BarnHelpers.Instance.EnableLastCamera();
        ScreenManager.Instance.ShowEngineTexture();
    }

    void Start() {
        if(TTRuntime.Instance.PurchaseBehaviour != null) {
            _showFreeHorseshoes = TTRuntime.Instance.PurchaseBehaviour.show_free_horseshoes_button;
        }

        // Every flower sprite gets the same sprite name for the current season.
        foreach(UISprite sprite in SpecialFlowerGraphics){
            sprite.spriteName = TimedSeasonManager.GetCurrentSpriteNameForSeason();
        }
        BarnHelpers.Instance.EnableMainCamera();
        BtnFreeHorseshoes.SetActive(false);
        BtnFacebook.SetActive(false);
        BtnAskFriends.SetActive(false);
        // Input stays locked until the delayed UnlockInput, so an exit transition cannot start
        // during the entrance animation.
        LockInput();
        if (HUDScript.Instance != null) {
            HUDScript.Instance.ShowHUD();
            HUDScript.Instance.DisableBackButton();
        }
        ScreenManager.Instance.SetBackgroundVisibility(false, BackgroundManager.Backgrounds.NORMAL);

        // Every animated element starts inactive before DoCustomScreenTransitionIn staggers them
        // in.
        BottomBacking.SetActive(false);
        BtnSpecials.SetActive(false);
        BtnOptions.SetActive(false);
        BtnPlay.SetActive(false);
        BtnShare.SetActive(false);
        BtnSeasonCompetition.SetActive(false);
        BtnLiveEvent.SetActive(false);
        Logo.SetActive(false);
        DoCustomScreenTransitionIn();
        DoBootPopupChecks();

        FoalManager.Instance.ShowFoalPoppitIfExists();

        // Goals
        int goalsComplete = 0;
        // The three goals are the golden whip, saddle and reins; with whip and reins unlocked the
        // label reads "2/3".
        int goalsMax = 3;

        if(AwardItemManager.IsAwardItemUnlocked(AwardItem.GOLDEN_WHIP)) {
            goalsComplete++;
        }
        if(AwardItemManager.IsAwardItemUnlocked(AwardItem.GOLDEN_SADDLE)) {
            goalsComplete++;
        }
        if (AwardItemManager.IsAwardItemUnlocked(AwardItem.GOLDEN_REINS)) {
            goalsComplete++;
        }

        ProgressLabel.text = goalsComplete + "/" + goalsMax;
    }

    public void KillTheApp() {
        Logger.Debug("Killing the app!");
        // Reached from the YES button of the exit confirmation popup, which calls it by name.
        Application.Quit();
    }

    private void Update() {
        // Escape is also the Android back key; the exit confirmation only opens when no other
        // popup is showing, and NO has no target.
        if(Input.GetKeyUp(KeyCode.Escape)) {
            if(!ScreenManager.Instance.IsPopupActive) {
                PopupButton yesButton = new PopupButton("YES", gameObject, "KillTheApp");
                PopupButton noButton = new PopupButton("NO THANKS", null, string.Empty);
                ScreenManager.Instance.CreatePopup(
                    iLoc.T("CONFIRMATION"), 
                    iLoc.T("lblExitConfirmation"), 
                    true, 
                    yesButton, 
                    noButton, 
                    null, 
                    false);
            }
        }
    }

    private void DoBootPopupChecks() {
        // Only runs once the FTUE is done and while BOOT_PROMPT is set. An upgrade prompt takes
        // priority; the interstitial, season-complete and special-offer checks run only when no
        // upgrade popup is shown.
        if (FTUEManager.Instance.IsFtueDone() && Helpers.instance.BOOT_PROMPT) {

            bool showUpgradePopup = false;
            bool showForceUpgradePopup = false;

            int latestBundleVersion = TTRuntime.Instance.Variables.latestAndroidVersion;
            // Compares the remote latest version with this build; latest 120 against build 118
            // shows the prompt, and the forced flag routes the button to GoToAppStoreForced.
            if(latestBundleVersion > CurrentBundleVersion.buildNumber) {
                showUpgradePopup = true;

                //If the forced flag is set, then show the forced popup!
                if(TTRuntime.Instance.Variables.forceUpgradeAndroidVersion) {
                    showForceUpgradePopup = true;
                }
            }
            
            if(showUpgradePopup) {
                LocalizedString title;
                LocalizedString details;
                title = iLoc.T("newUpdateTitle");
                details = iLoc.T("newUpdateDetails");

                string funcName = "GoToAppStore";
                
                if(showForceUpgradePopup) {
                    funcName = "GoToAppStoreForced";
                }
                
                PopupButton btn = new PopupButton("GET IT NOW", gameObject, funcName);
                // The forced and optional popups differ only in the target method and in this
                // fourth argument, which is false for the forced case.
                ScreenManager.Instance.CreateFTUEPopup(title, details, btn, !showForceUpgradePopup, false);
            } else {
                // Bundles
                System.Collections.Generic.List<StoreItem> bundles = TTBundleManager.Instance.GetMyActiveBundles();
                // The first active bundle tagged interstitial shows the interstitial and clears
                // BOOT_PROMPT, which also blocks the special race offer below.
                if(bundles.Count > 0 && Helpers.instance.BOOT_PROMPT) {
                    foreach(StoreItem bundle in bundles) {
                        if(bundle != null && bundle.HasTag(TTStoreItemTag.interstitial)) {
                            Helpers.instance.BOOT_PROMPT = false;
                            ScreenManager.Instance.ShowInterstitialPopup();
                            break;
                        }
                    }
                }

                // Season
                if (TimedSeasonManager.GetSeasonStatus() == TimedSeasonManager.Status.COMPLETED || TimedSeasonManager.GetSeasonStatus() == TimedSeasonManager.Status.EXPIRED) {
                    // The flag is set before the popup, so the season-complete popup shows once
                    // per saved user data; it is not gated by BOOT_PROMPT and can follow an
                    // interstitial.
                    if(!UserDataManager.Instance.userData.hasSeenRaceSeasonCompletePopup) {
                        UserDataManager.Instance.userData.hasSeenRaceSeasonCompletePopup = true;
                        ScreenManager.Instance.CreateFTUEPopup(iLoc.T("raceSeasonCompleteTitle"), iLoc.T("raceSeasonCompleteBody"), new PopupButton("OKAY", gameObject, null), false, false);
                    }
                }

                // Special race.
                if (UserDataManager.Instance.userData.specialRaceOfferSecondsRemaining > 0 && Helpers.instance.BOOT_PROMPT) {
                    Helpers.instance.BOOT_PROMPT = false;
                    ScreenManager.Instance.ShowTimedSpecialOfferScreen();
                }
            }
        }
    }

    public void GoToAppStore() {
        Application.OpenURL("market://details?id=com.example.horseracing");
    }
    /// <summary>
    /// Opens the store page, then quits the app, so the player cannot stay on an outdated build.
    /// </summary>
    public void GoToAppStoreForced() {
        Application.OpenURL("market://details?id=com.example.horseracing");
        Application.Quit();
    }

    private void OnMotdChosen() {
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_HORSEAPPEARANCE, ScreenTweens.TWEEN_UP);
    }

    private void DoCustomScreenTransitionIn() {
        // Delays in seconds stagger the entrance: the bottom row from 0.1 to 0.5, the logo and
        // share at 0.7 and 0.75, the side buttons from 1.1 to 1.2.
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(BottomBacking, 0.1f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(BtnSpecials, 0.3f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(BtnOptions, 0.4f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(BtnPlay, 0.5f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionLeftFromRight(Logo, 0.7f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionLeftFromRight(BtnShare, 0.75f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionRightFromLeft(BtnSeasonCompetition, 1.2f));
        // Input unlocks at 0.7 s, before the later side buttons have finished arriving.
        Invoke("UnlockInput", 0.7f);
        if(_showFreeHorseshoes) {
            StartCoroutine(ScreenManager.Instance.CustomTransitionRightFromLeft(BtnFreeHorseshoes, 1.1f));
        } else {
            StartCoroutine(ScreenManager.Instance.CustomTransitionRightFromLeft(BtnFacebook, 1.1f));
            StartCoroutine(ScreenManager.Instance.CustomTransitionRightFromLeft(BtnAskFriends, 1.1f));
        }
        
        // The live event button appears only while a season is active; the exit transition checks
        // the same condition.
        if (TimedSeasonManager.IsSeasonActive()) {
            StartCoroutine(ScreenManager.Instance.CustomTransitionLeftFromRight(BtnLiveEvent, 1.2f));
        }
    }

    /// <summary>
    /// Plays the exit: punches the clicked button, then after 0.1 s sends the bottom row down and
    /// the side elements out, and calls onComplete 0.3 s later. If input is already locked it ends
    /// at once and onComplete never runs, so repeated taps are ignored.
    /// </summary>
    private IEnumerator DoCustomScreenTransitionOut(GameObject clicked, GameObject other1, GameObject other2, System.Action onComplete) {
        if (!_isInputLocked) {
            FoalManager.Instance.HideFoalPoppit();
            // Locking before the first wait keeps taps during the 0.4 s animation from starting a
            // second transition.
            LockInput();
            UIUtils.PunchScale(clicked);
            yield return new WaitForSeconds(0.1f);
            ScreenManager.Instance.CustomTransitionItemDown(other1);
            ScreenManager.Instance.CustomTransitionItemDown(other2);
            ScreenManager.Instance.CustomTransitionItemDown(clicked);

            ScreenManager.Instance.CustomTransitionItemRight(Logo);
            ScreenManager.Instance.CustomTransitionItemRight(BtnShare);

            ScreenManager.Instance.CustomTransitionItemLeft(BtnSeasonCompetition);
            if(_showFreeHorseshoes) {
                ScreenManager.Instance.CustomTransitionItemLeft(BtnFreeHorseshoes);
            } else {
                ScreenManager.Instance.CustomTransitionItemLeft(BtnFacebook);
                ScreenManager.Instance.CustomTransitionItemLeft(BtnAskFriends);
            }
            
            if (TimedSeasonManager.IsSeasonActive()) {
                ScreenManager.Instance.CustomTransitionItemRight(BtnLiveEvent);
            }

            // WAIT FOR THE THING TO TRANSITION!
            yield return new WaitForSeconds(0.3f);
            onComplete();
        }
    }

    #region button calls
    private void OnPlayButtonClicked() {
        if (AudioManager.instance != null) {AudioManager.instance.PlayButtonSound();}
        System.Action onComplete = () => {
            ScreenManager.Instance.SetBackgroundVisibility(true, BackgroundManager.Backgrounds.NORMAL);
            ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAP, ScreenTweens.NONE);
        };
        // Each exit handler passes its own button as clicked and the other two bottom-row buttons
        // as the ones to slide away.
        StartCoroutine(DoCustomScreenTransitionOut(BtnPlay, BtnOptions, BtnSpecials, onComplete));
    }

    private void OnLiveEventButtonClicked() {
        if (AudioManager.instance != null) {AudioManager.instance.PlayButtonSound();}

        bool goToLiveEvent = false;
        if(RegionDataManager.Instance != null) {
            // The live event opens when the current major mission index for region 1 is above 1 or
            // region 2 is unlocked; otherwise the not-ready popup is shown.
            if(RegionDataManager.Instance.GetCurrentMajorMissionIndex(1) > 1) {
                goToLiveEvent = true;
            }
            if(!(RegionDataManager.Instance.GetIsRegionLocked(2))) {
                goToLiveEvent = true;
            }
        }

        if (goToLiveEvent) {
            System.Action onCompleteFtue = null;

            // Checks the player's horse for the first special region's tier. An adult horse leads
            // straight to the live event screen once the punch ends; a non-adult horse gets a
            // popup offering to create one. With no horse for that tier, only the punch runs.
            int tier = RegionDataManager.Instance.SPECIAL_REGIONS[0];
            Horse horse = UserHorseManager.GetHorseByTier(tier);
            if(horse != null) {
                if(horse.lifeStage == Horse.LifeStage.ADULT) {
                    // User has an adult horse, just transition to screen.
                    onCompleteFtue = () => {
                        ScreenManager.Instance.SetBackgroundVisibility(true, BackgroundManager.Backgrounds.WINNERS_CIRCLE);
                        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LIVE_EVENT, ScreenTweens.NONE);
                        FoalManager.Instance.HideFoalPoppit();
                    };
                } else {
                    // If we don't have an adult horse, offer to create with a popup.
                    UIUtils.PunchScale(BtnLiveEvent, new Vector3(0.1f, 0.1f, 0.1f));
                    PopupButton okayButton = new PopupButton("OKAY!", gameObject, "OnCreateRaceSeasonHorse");
                    LocalizedString title = iLoc.T("lblRaceSeasonNewHorseTitle");
                    LocalizedString body = iLoc.T("lblRaceSeasonNewHorseBody");
                    ScreenManager.Instance.CreateFTUEPopup(title, body, okayButton, false, false);
                }
            }
            // onCompleteFtue is still null unless an adult horse was found, in which case the
            // screen change waits for the 0.3 s punch to finish.
            UIUtils.PunchScale(BtnLiveEvent, new Vector3(0.1f, 0.1f, 0.1f), 0.3f, onCompleteFtue);
        } else {
            UIUtils.PunchScale(BtnLiveEvent, new Vector3(0.1f, 0.1f, 0.1f));
            PopupButton okayButton = new PopupButton("OKAY!", gameObject, null);
            LocalizedString title = iLoc.T("lblNotReadyForLiveEventTitle");
            LocalizedString body = iLoc.T("lblNotReadyForLiveEventBody");
            ScreenManager.Instance.CreateFTUEPopup(title, body, okayButton, false, false);
        }        
    }

    private void OnCreateRaceSeasonHorse() {
        System.Collections.Hashtable ht = new System.Collections.Hashtable();
        // The flag tells the breeding screen to select a race season horse; the active tier is
        // switched to the first special region before opening it.
        ht.Add("isRaceSeasonHorseSelect", true);
        UserHorseManager.SetActiveTier(RegionDataManager.Instance.SPECIAL_REGIONS[0]);
        ScreenManager.Instance.SetBackgroundVisibility(true, BackgroundManager.Backgrounds.NORMAL);
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_HORSEBREEDING, ScreenTweens.NONE, false, ht);
    }

    public void OnWheelButtonClicked(GameObject btn) {
        if (AudioManager.instance != null) { AudioManager.instance.PlayButtonSound(); }
        System.Action onComplete = () => {
            ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_WHEELSPIN, ScreenTweens.TWEEN_UP);
        };
        StartCoroutine(DoCustomScreenTransitionOut(BtnOptions, BtnPlay, BtnSpecials, onComplete));
    }

    private void OnNewPlayButtonClicked(GameObject btn) {
        if (AudioManager.instance != null) { AudioManager.instance.PlayButtonSound(); }

        System.Action onComplete = () => {
            ScreenManager.Instance.SetBackgroundVisibility(true, BackgroundManager.Backgrounds.NORMAL);
            ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_ONLINE_STAKES_LEADERBOARD, ScreenTweens.TWEEN_UP);
        };

        // A SeasonCompetitionButton gets the exit transition as its callback, so the transition
        // waits for that button's own press handling; without one it starts at once.
        SeasonCompetitionButton seasonButton = btn.GetComponent<SeasonCompetitionButton>();
        if(seasonButton != null) {
            seasonButton.OnButtonPressed(() => {
                StartCoroutine(DoCustomScreenTransitionOut(BtnSeasonCompetition, BtnPlay, BtnSpecials, onComplete));
            });
        } else {
            StartCoroutine(DoCustomScreenTransitionOut(BtnSeasonCompetition, BtnPlay, BtnSpecials, onComplete));
        }
    }

    private void OnOptionsButtonClicked() {
        if (AudioManager.instance != null) {AudioManager.instance.PlayButtonSound();}
        // Options opens directly, without the exit animation or the input lock check.
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_OPTIONS, ScreenTweens.TWEEN_UP, false, null);
    }

    private void OnNewsButtonClicked() {
        if (AudioManager.instance != null) {AudioManager.instance.PlayButtonSound();}
        ScreenManager.Instance.ShowBuyPremiumScreen();
    }

    private void OnStableButtonClicked() {
        if (AudioManager.instance != null) {AudioManager.instance.PlayButtonSound();}

        System.Action onComplete = () => {
            ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MYSTABLE, ScreenTweens.TWEEN_UP);
        };

        StartCoroutine(DoCustomScreenTransitionOut(BtnSpecials, BtnOptions, BtnPlay, onComplete));
    }
    #endregion

    #region lock/unlock
    private void LockInput() {
        _isInputLocked = true;
    }
    private void UnlockInput() {
        _isInputLocked = false;
    }
    #endregion

    #region Logo
    public void OnLogoClicked() {
        AudioManager.instance.PlayNeighSnort();
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_CREDITS, ScreenTweens.TWEEN_UP);
    }
    #endregion
    

    #region Facebook buttons
    public void OnInvitePressed() {
        AudioManager.instance.PlayButtonSound();
        // A logged-in player sends an invite request, otherwise a login is attempted; nothing
        // happens when there is no Facebook manager.
        if(FacebookManager.Instance != null) {
            if(FacebookManager.Instance.IsLoggedIn()) {
                FacebookManager.Instance.SendInviteAppRequest();
            }else{
                FacebookManager.Instance.AttemptLogin();
            }
        }
    }

    #endregion

    public void OnFreeHorseshoesClicked(){
        AudioManager.instance.PlayButtonSound();
        ScreenManager.Instance.ShowFreeHorseshoesScreen();
    }

    public void OnBarnTap() {
        Logger.Debug("OnBarnTap()");
    }

    private void GoToFoalTraining() {
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_FOALTRAINING, ScreenTweens.TWEEN_LEFT);
    }

    public void OnFoalPoppitTap(GameObject btn) {
        // Shares the input lock with the exit transitions and leaves it set; the foal training
        // screen opens 0.3 s later, after the punch.
        if (!_isInputLocked) {
            _isInputLocked = true;
            if (AudioManager.instance != null) { AudioManager.instance.PlayButtonSound(); }
            UIUtils.PunchScale(btn);
            Invoke("GoToFoalTraining", 0.3f);

        }
    }

    #region Screenshot

    public void OnShareButtonClicked() {
        // The screenshot arrives later through OnScreenshotReady.
        TTScreenshotMaker.Instance.GetScreenshot(OnScreenshotReady);

        if (AudioManager.instance != null) { AudioManager.instance.PlayButtonSound(); }
    }

    private void OnScreenshotReady(Texture2D screenGrab) {
        TTNativeUtils.Instance.ShareMedia("Check out this horse racing game I found! http://game.example/horseracing", screenGrab);
        // The captured texture is destroyed as soon as ShareMedia returns.
        Destroy(screenGrab);
    }
    #endregion
}
