/*
 * Runs a four-step first-time tutorial driven by the saved ftuePhaseIndex, and answers
 * feature-gating questions for the rest of the game. The chain starts when the main menu first
 * transitions in. ProcessFTUEPhase shows the popup for the current phase. Each popup's close
 * handler sets up the next screen and subscribes a one-shot ScreenManager.OnScreenTransitionIn
 * handler, which calls ProcessFTUEPhase again when the map appears. Phase advances are written
 * into UserDataManager's userData, which the Is...Active gates read, so gates change the moment
 * the index increments. Breeding, rate-us and invite prompts and the dynamic difficulty fudge live
 * here too.
 */
using UnityEngine;
using System;
using DravaRio;
using System.Linq;

public class FTUEManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the last FTUEManager to wake is the one other code
    /// reaches.
    /// </summary>
    public static FTUEManager Instance;

    /// <summary>
    /// Seconds since the last ProcessFTUEPhase call. It is reset at the end of that method, so each
    /// tracked step reports the gap since the previous one.
    /// </summary>
    private float _elapsedTimeBetweenFtueSteps = 0.0f;
    /// <summary>
    /// Seconds since this component began updating. It is never reset, so it reports the running
    /// total across all steps.
    /// </summary>
    private float _elapsedTotalFtueTime = 0.0f;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // The handler removes itself on the first main-menu transition, so the tutorial chain is
        // entered once per run.
        ScreenManager.OnScreenTransitionIn += HandleOnScreenTransitionIn;
    }

    // Update is called once per frame
    void Update()
    {
        _elapsedTimeBetweenFtueSteps += Time.deltaTime;
        _elapsedTotalFtueTime += Time.deltaTime;
    }

    private void HandleOnScreenTransitionIn(string screenName)
    {
        // Other screens are ignored, and the handler stays subscribed until the main menu shows.
        if (screenName == Screens.SCREEN_MAINMENU)
        {
            ScreenManager.OnScreenTransitionIn -= HandleOnScreenTransitionIn;
            ProcessFTUEPhase();
        }
    }

    private void ProcessFTUEPhase()
    {
        // Phases 0 to 3 each show a popup. Phase 4 or higher means the tutorial is finished, so
        // the switch falls to default and nothing is shown.
        int curPhase = UserDataManager.Instance.userData.ftuePhaseIndex;

        switch (curPhase)
        {
            case 0:
                ShowInitialPopup();
                break;
            case 1:
                ShowFirstRaceCompletePopup();
                break;
            case 2:
                ShowSecondRaceCompletePopup();
                break;
            case 3:
                ShowGoodLuckPopup();
                break;
			default:
				break;
        }

		// At phase 4 nothing is tracked, but the step timer below is still reset.
		if (curPhase < 4)
		{
			TTAnalyticsManager.Instance.TrackFTUEStep(curPhase, _elapsedTimeBetweenFtueSteps, _elapsedTotalFtueTime);
		}
        _elapsedTimeBetweenFtueSteps = 0.0f;
    }

    /// <summary>
    /// Only increments the index. The three later phases call this right after opening their popup,
    /// while phase 0 calls it only when its popup is closed.
    /// </summary>
    private void OnFtuePhaseComplete()
    {
        //iterate to next ftue phase
        UserDataManager.Instance.userData.ftuePhaseIndex++;
    }

    /// <summary>
    /// Hidden only while the tutorial is before phase 2 and fewer than 3 missions are done. For
    /// example, phase 1 with 5 missions returns true, and phase 1 with 2 missions returns false.
    /// </summary>
    public bool IsMajorEventButtonActive()
    {
        bool result = true;
        if(UserDataManager.Instance.userData.ftuePhaseIndex < 2 && UserDataManager.Instance.userData.totalMissions < 3)
        {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Same rule and thresholds as IsMajorEventButtonActive.
    /// </summary>
    public bool IsTrainingButtonActive()
    {
        bool result = true;
        if(UserDataManager.Instance.userData.ftuePhaseIndex < 2 && UserDataManager.Instance.userData.totalMissions < 3)
        {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Same rule and thresholds as IsMajorEventButtonActive.
    /// </summary>
    public bool IsBarnButtonActive()
    {
        bool result = true;
        if(UserDataManager.Instance.userData.ftuePhaseIndex < 2 && UserDataManager.Instance.userData.totalMissions < 3)
        {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Stays hidden until the index reaches 4, the same threshold IsFtueDone uses.
    /// </summary>
    public bool IsRegionSelectorActive()
    {
        bool result = true;
        if(UserDataManager.Instance.userData.ftuePhaseIndex < 4)
        {
            result = false;
        }
        return result;
    }

    public bool IsFtueDone()
    {
        bool isDone = false;
        if (UserDataManager.Instance.userData.ftuePhaseIndex >= 4)
        {
            isDone = true;
        }
        return isDone;
    }

    /// <summary>
    /// Depends on the phase only. The whip button appears from phase 2, which
    /// ShowFirstRaceCompletePopup sets.
    /// </summary>
    public bool IsWhipButtonActive()
    {
        bool result = true;
        if(UserDataManager.Instance.userData.ftuePhaseIndex < 2)
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Returns a fudge value, not an attribute. Normally it is the stored dynamic difficulty value,
    /// but during the tutorial a fixed -8 replaces whatever is stored.
    /// </summary>
    public float CpuHorseMaxAttrib(Mission m)
    {
        float fudge = GetDynamicDifficultyFudge();
        //FTUE EXCEPTION: cpu is slower than optimum
        if (UserDataManager.Instance.userData.ftuePhaseIndex < 4)
        {
            fudge = -8f;
        }
        return fudge; 
    }

    /// <summary>
    /// Returns the inverse of IsBarnButtonActive, so editing is allowed exactly when the barn
    /// button is hidden.
    /// </summary>
    public bool IsHorseEditingAllowed()
    {
        bool result = true;
        if (this.IsBarnButtonActive())
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// The learned flags are independent of ftuePhaseIndex, and the setters only ever turn them on.
    /// </summary>
    public bool HasLearnedStartMechanic()
    {
        return UserDataManager.Instance.userData.learnedStartMechanic;
    }

    public void SetHasLearnedStartMechanic()
    {
        UserDataManager.Instance.userData.learnedStartMechanic = true;
    }

    public bool HasLearnedWhipMechanic()
    {
        return UserDataManager.Instance.userData.learnedWhipMechanic;
    }

    public void SetHasLearnedWhipMechanic()
    {
        UserDataManager.Instance.userData.learnedWhipMechanic = true;
    }

    /// <summary>
    /// Phase 0 handler. The index is advanced in OnInitialPopupClosed, not here.
    /// </summary>
    void ShowInitialPopup()
    {
        //award first horse achievement
        AchievementManager.Instance.SetAchievementComplete(AchievementManager.ACH_FIRST_HORSE);

        // The button receives this GameObject plus the handler's name as a string, so the string
        // must keep matching the method name below.
        PopupButton okayButton = new PopupButton("OKAY", this.gameObject, "OnInitialPopupClosed");
        string header = "tutPhaseOneTitle";
        string body = "tutPhaseOneBody";
        ScreenManager.Instance.CreateFTUEPopup(header, body, okayButton);
    }

    void OnInitialPopupClosed()
    {
        // Moving to phase 1 before the race means the next map transition shows the first-race
        // popup.
        OnFtuePhaseComplete();
        UserDataManager.Instance._activeMission = RegionDataManager.Instance.GetCurFTUEMission();
        //launch the race (skip amateur event screen)
        HUDScript.Instance.HideHUD();
        Helpers.instance.SCENE_TO_LOAD = "Gameplay";
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LOADING);
        // Armed after the loading screen is requested, and fires on the next map transition.
        ScreenManager.OnScreenTransitionIn += WaitForRaceComplete;
    }

    void WaitForRaceComplete(string screenName)
    {
        if (screenName == Screens.SCREEN_MAP)
        {
            ScreenManager.OnScreenTransitionIn -= WaitForRaceComplete;
            ProcessFTUEPhase();
        }
    }

    /// <summary>
    /// Phase 1. The index moves to 2 as soon as the popup opens, so the whip button and the other
    /// phase-2 gates unlock before OK is pressed.
    /// </summary>
    void ShowFirstRaceCompletePopup()
    {
        PopupButton okayButton = new PopupButton("OKAY", this.gameObject, "OnFirstRaceCompletePopupClosed");
        string header = "tutPhaseTwoTitle";
        string body = "tutPhaseTwoBody";  
        ScreenManager.Instance.CreateFTUEPopup(header, body, okayButton);

        OnFtuePhaseComplete();
    }

    void OnFirstRaceCompletePopupClosed()
    {
        // Only arms the wait. The next map transition runs phase 2.
        ScreenManager.OnScreenTransitionIn += WaitForSecondRaceComplete;
    }

    void WaitForSecondRaceComplete(string screenName)
    {
        if (screenName == Screens.SCREEN_MAP)
        {
            ScreenManager.OnScreenTransitionIn -= WaitForSecondRaceComplete;
            ProcessFTUEPhase();
        }
    }

    /// <summary>
    /// Phase 2. Advances the index to 3 on display, and closing the popup opens the triple crown
    /// intro.
    /// </summary>
    void ShowSecondRaceCompletePopup()
    {
        PopupButton okayButton = new PopupButton("OKAY", this.gameObject, "OnSecondRaceCompletePopupClosed");
        string header = "tutPhaseThreeTitle";
        string body = "tutPhaseThreeBody";
        ScreenManager.Instance.CreateFTUEPopup(header, body, okayButton);

        OnFtuePhaseComplete();
    }

    void OnSecondRaceCompletePopupClosed()
    {
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_TRIPLECROWNINTRO, ScreenTweens.NONE, false, null);
        // Phase 3 runs on the first map transition after the intro.
        ScreenManager.OnScreenTransitionIn += WaitForMapReturn;
    }

    void WaitForMapReturn(string screenName)
    {
        if(screenName == Screens.SCREEN_MAP)
        {
            ScreenManager.OnScreenTransitionIn -= WaitForMapReturn;
            ProcessFTUEPhase();
        }
    }

    /// <summary>
    /// Phase 3, the last popup. The index reaches 4 here, which finishes the tutorial for every
    /// gate that checks for 4.
    /// </summary>
    void ShowGoodLuckPopup()
    {
        PopupButton okayButton = new PopupButton("OKAY", this.gameObject, "OnGoodLuckPopupClosed");

        string header = "tutPhaseFourTitle";
        string body = "tutPhaseFourBody";

        // No facebook / iTunes connect account found
        if (!FacebookManager.Instance.IsInitialized)
        {
            // For example, "tutPhaseFourTitle" becomes "tutPhaseFourTitleNoFacebook" while
            // FacebookManager has not finished initializing.
            header = header + "NoFacebook";
            body = body + "NoFacebook";
        }

        ScreenManager.Instance.CreateFTUEPopup(header, body, okayButton,true, true);

        OnFtuePhaseComplete();
        // Completion is reported to the SDK when the popup is shown, not when it is closed.
        DravaRio.DravaRioSDK.Instance.TrackFtueCompleted(null, true);
    }

    void OnGoodLuckPopupClosed()
    {
        // With the index now at 4, this call shows nothing and tracks nothing; it only resets the
        // step timer.
        ProcessFTUEPhase();
    }

    /// <summary>
    /// Example: with breeding available, prompts allowed and an amateur mission idx above 1, 8
    /// total missions shows the popup, while 6 or 0 do not.
    /// </summary>
    public bool CheckToShowBreeding()
    {
        bool didPopup = false;
        int totalMissions = UserDataManager.Instance.userData.totalMissions;
        Mission amateurMission = RegionDataManager.Instance.GetCurAmateurMission(-1);

        if (amateurMission != null && UserHorseManager.IsBreedingAvailable() && Helpers.instance.ALLOW_BREEDING_PROMPTS && totalMissions > 0 && totalMissions % 4 == 0 && amateurMission.idx > 1)
        {
            ShowBreedingPopup();
            // Clears the shared flag so no further breeding prompt appears until something sets it
            // back to true.
            Helpers.instance.ALLOW_BREEDING_PROMPTS = false;
            didPopup = true;
        }
        return didPopup;
    }

    private void ShowBreedingPopup()
    {
        PopupButton continueButton = new PopupButton("OKAY", this.gameObject, "OnBreedingPopupClosed");

        var breedingHeaderText = iLoc.T("lblBreeding");
        var breedingBodyText = iLoc.T("lblBreedingInfo");

        // Unlike the tutorial popups, header and body here have already been passed through
        // iLoc.T.
        ScreenManager.Instance.CreateFTUEPopup(breedingHeaderText, breedingBodyText, continueButton, true);
    }

    private void OnBreedingPopupClosed()
    {
        //show breeding
        ScreenManager.Instance.ShowHorseBreedingScreen(false);
    }

    /// <summary>
    /// Shown unless the stored rateVersion equals the running bundle version. Only the rate choice
    /// records the version, so choosing feedback leaves the popup eligible to appear again.
    /// </summary>
    public void ShowRateUsPopup()
    {
        // Only show once for each new version
        if (UserDataManager.Instance.userData.rateVersion != CurrentBundleVersion.version)
        {
            PopupButton rateButton = new PopupButton("rateUs5Stars", this.gameObject, "OnShowRateChooseToRate");
            PopupButton feedbackButton = new PopupButton("rateUs14Stars", this.gameObject, "OnShowRateChooseToSendFeedback");

            ScreenManager.Instance.CreatePopup(iLoc.T("rateUsTitle"), iLoc.T("rateUsBody"), true, rateButton, feedbackButton);
        }
    }

    public void OnShowRateChooseToRate()
    {
        Application.OpenURL("market://details?id=com.jalvenex.derbyking");
        // Recorded after opening the store page, which stops ShowRateUsPopup for this version.
        UserDataManager.Instance.userData.rateVersion = CurrentBundleVersion.version;
    }

    public void OnShowRateChooseToSendFeedback()
    {
        Logger.Debug("OnShowRateChooseToSendFeedback");

        // Builds the body with <br/> line breaks, then appends device, OS, user id, app version,
        // active horse tier, language and the genuine flag in upper case.
        string emailContent = String.Concat("<br/><br/><br/>-----------------------------------------<br/>", (string)iLoc.T("emailFiveStarFeedbackHeader"),
            "<br/>Device: ", SystemInfo.deviceModel,
            "<br/>Device OS: ", SystemInfo.operatingSystem,
            "<br/>User ID: ", AWSManager.Instance.GetCognitoId(),
            "<br/>App Version: ", CurrentBundleVersion.version,
            "<br/>Current Tier: ", UserHorseManager.GetActiveHorse().tier,
            "<br/>App Language: ", Application.systemLanguage,
            "<br/>Low performance check: ", Application.genuine.ToString().ToUpper(),
            "<br/><br/>");

        TTNativeUtils.Instance.Email("Photo Finish Feedback", emailContent);
    }

    public void ShowInviteFriendsPopup()
    {
        if (FacebookManager.Instance.IsLoggedIn())
        {
            PopupButton yesButton = new PopupButton("YES!", this.gameObject, "InviteFriends");

            string popupHeaderText = "popupInviteFriendsTitle";
            string popupBodyText = "popupInviteFriends";

            ScreenManager.Instance.CreateFTUEPopup(popupHeaderText, popupBodyText, yesButton, true);
        }
    }

    public void InviteFriends()
    {
        FacebookManager.Instance.SendInviteAppRequest();
    }

    /// <summary>
    /// Reads the value that BumpDynamicDifficulty and ResetDynamicDifficulty maintain.
    /// </summary>
    public float GetDynamicDifficultyFudge()
    {
        return UserDataManager.Instance.userData.dynamicDifficultyFudge;
    }

    /// <summary>
    /// Example with a bump of 2: an offline race in region 1 adds 1, and elsewhere adds 2. An
    /// online call always adds the full 2 and extends a positive win streak (3 becomes 4) or starts
    /// one at 1.
    /// </summary>
    public void BumpDynamicDifficulty(bool fromOnline = false)
    {
        float bump = TTRuntime.Instance.Variables.dynamicDifficultyBump;
        if (fromOnline)
        {
            if (UserDataManager.Instance.userData.winStreak > 0)
                UserDataManager.Instance.userData.winStreak++;
            else
                UserDataManager.Instance.userData.winStreak = 1;
        }
        // make this bump not as powerful when playing in the first region
        else if(RegionDataManager.Instance.CUR_REGION == 1)
        {
            bump = bump * 0.5f;
        }

        UserDataManager.Instance.userData.dynamicDifficultyFudge += bump;
    }

    /// <summary>
    /// Example with a bump of 2: a positive fudge such as 3 drops straight to 0, while 0 becomes -2
    /// and -2 becomes -4. An online call extends a losing streak (-2 becomes -3) or starts one at
    /// -1.
    /// </summary>
    public void ResetDynamicDifficulty(bool fromOnline = false)
    {
        float currentFudge = UserDataManager.Instance.userData.dynamicDifficultyFudge;
        float bump = TTRuntime.Instance.Variables.dynamicDifficultyBump;
        if (fromOnline)
        {
            if (UserDataManager.Instance.userData.winStreak < 0)
                UserDataManager.Instance.userData.winStreak--;
            else
                UserDataManager.Instance.userData.winStreak = -1;
        }

        if (currentFudge <= 0)
            UserDataManager.Instance.userData.dynamicDifficultyFudge -= bump;
        else
            UserDataManager.Instance.userData.dynamicDifficultyFudge = 0.0f;
    }

    /// <summary>
    /// Special regions get a fixed 1.75 seconds. Other regions are mapped from the 1 to 10 region
    /// span onto 2.0 down to 0.5.
    /// </summary>
    public float GetWhipTimerPerRegion()
    {
        float whipTime = 2.0f;

        int curRegion = RegionDataManager.Instance.CUR_REGION;
        if (TTUtils.Contains(RegionDataManager.Instance.SPECIAL_REGIONS, curRegion))
        {
            whipTime = 1.75f;
        }
        else
        {
            whipTime = TTUtils.MapRange(RegionDataManager.Instance.CUR_REGION, 1.0f, 10.0f, 2.0f, 0.5f, true);
        }

        return whipTime;
    }
}
