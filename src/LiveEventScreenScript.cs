/*
 * Runs a two-stage live-event screen. Stage one shows three track buttons whose lock, progress and
 * completion come from the current seasonal mission index. Stage two focuses one track and shows a
 * progress meter, mystery-box markers, event details and requirement icons. Start records the
 * buttons' home positions and hides them, then SetupRaceButtonsWithProgress picks the active track
 * and either animates stage one or, when the static TimedSeasonManager.InLiveSeasonScreenPhaseTwo
 * flag is set, jumps straight into stage two through OnAnyLiveEventButtonClicked and
 * SelectActiveMission. The play button runs through TryActiveMission's energy and attribute checks
 * to DoActiveMission and a delayed gameplay load. The shared _allowInput flag blocks taps while
 * animations run, and the first transition-in triggers one prioritized informational popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PhotoFinish.Storage;

public class LiveEventScreenScript : MonoBehaviour
{
    [Header("First Screen")]
    public GameObject ScreenOne;
    public UILabel ScreenOneTitle;
    public LiveEventCategoryButton LiveEventButton01;
    public LiveEventCategoryButton LiveEventButton02;
    public LiveEventCategoryButton LiveEventButton03;
    public GameObject ButtonBG;
    public GameObject Header;
    public GameObject ScreenOneBottomArea;

    /// <summary>
    /// Read in Start before the buttons are hidden; the stage-one transition tweens active buttons
    /// back to these, and the instant path snaps them here.
    /// </summary>
    private Vector3 _liveEventButtonOneHomeLocalPosition;
    private Vector3 _liveEventButtonTwoHomeLocalPosition;
    private Vector3 _liveEventButtonThreeHomeLocalPosition;

    [Header("Second Screen")]    
    public GameObject ScreenTwo;
    /// <summary>
    /// Meter width at a full track; both the fill width and the mystery-box x offsets scale from
    /// it, e.g. half a track gives 343.
    /// </summary>
    private int _meterWidth = 686;	
    public UISprite ProgressMeter;
	/// <summary>
	/// Parent for the mystery-box marker clones; a clone's local x runs along the meter from zero.
	/// </summary>
	public GameObject MysteryBoxPrizeMarkerMountTransform;
    public GameObject MysteryBoxPrizeMarker;
	public GameObject MeterArea;
    /// <summary>
    /// Target position the chosen track button moves to when stage two opens.
    /// </summary>
    public GameObject LiveEventPosition2;
    public UILabel ScreenTwoTitle;

    [Header("Event Information")]
    public GameObject EventInfoPane;
    public UILabel EventHeaderLabel;
    public UILabel EventDescriptionLabel;
    public UILabel EventRewardAmountLabel;
    public CurrencyIcon CurrencyIconSprite;
    public HorseAppearanceIcon HorseIcon;
    public UISprite WeatherSprite;
    public UILabel RaceTypeLabel;

    [Header("Event Requirements")]
    public GameObject ReqIcon01;
    public GameObject ReqIcon02;
    public GameObject ReqIcon03;
    public GameObject ReqIcon04;
    public UILabel HorseNameLabel;
    public UISprite UpgradeButtonIcon;
    /// <summary>
    /// One popup shared by all four requirement icons; ShowRequirementsPopup scales it in and
    /// HideRequirementsPopup deactivates it.
    /// </summary>
    public GameObject RequirementsPopup;

    /// <summary>
    /// Starts at 1 so the first Update already reaches the one-second threshold and fills the
    /// countdown title without waiting.
    /// </summary>
    private float _elapsed = 1f;
    /// <summary>
    /// Gates taps. It is cleared while a punch animation, delayed Invoke or mission launch is
    /// pending, and set again in completion callbacks or popup paths, so a double tap can't start
    /// two transitions.
    /// </summary>
    private bool _allowInput;
    public UISprite[] SpecialFlowerGraphics;
    /// <summary>
    /// Race index, as a string, of the first finished and unclaimed mystery box; while it is set,
    /// the play button claims that box instead of starting a race.
    /// </summary>
    private string _pendingMysteryBoxId;

    /// <summary>
    /// Severity the upgrade button icon displays; REQUIRED outranks RECOMMENDED, which outranks
    /// NORMAL.
    /// </summary>
    public enum UpgradeState
    {
        NORMAL,
        RECOMMENDED,
        REQUIRED,
    }
    /// <summary>
    /// Marker clones made by PlaceMysteryBoxes, kept so the next rebuild can destroy them first;
    /// null until the first placement.
    /// </summary>
    private List<GameObject> MysteryBoxList;

    /// <summary>
    /// Worst requirement state found by the latest UpdateReqIcons pass; reset to NORMAL at its
    /// start and only raised by SetIconStatus.
    /// </summary>
    private UpgradeState _eventUpgradeMaxState = UpgradeState.NORMAL;

    void Awake()
    {
        // Both the current and the viewed region point at the live-event region, so every
        // CUR_VIEWING_REGION read in this class refers to it.
        RegionDataManager.Instance.ChangeCurRegion(RegionDataManager.LIVE_EVENT_REGION);
		RegionDataManager.Instance.ChangeCurViewingRegion(RegionDataManager.LIVE_EVENT_REGION);
		
		ScreenManager.Instance.SetBackgroundVisibility(true, BackgroundManager.Backgrounds.WINNERS_CIRCLE);
		
		// Back from stage one leads to the main menu; SelectActiveMission replaces this target
		// while stage two is up.
		ScreenManager.Instance.ResetLastScreen(Screens.SCREEN_MAINMENU);
		
		// One-shot subscription: the handler removes itself on its first call, so input unlock and
		// popup checks happen once per screen entry.
		ScreenManager.OnScreenTransitionIn += HandleOnScreenTransitionIn;
	}

    void HandleOnScreenTransitionIn(string screenName)
    {
        ScreenManager.OnScreenTransitionIn -= HandleOnScreenTransitionIn;
        _allowInput = true;

        BarnHelpers.Instance.Disable3dCameras();
        // Popup checks run only after the screen has finished transitioning in, so popups don't
        // appear over the incoming animation.
        DoPopupChecks();
    }
	
	void Start()
	{
		if (HUDScript.Instance != null)
		{
			HUDScript.Instance.EnableBackButton();
		}
		
        ScreenOne.SetActive(true);
        ScreenTwo.SetActive(true);
        
        // The race count in this title is the literal 25, not TimedSeasonManager.RACES_PER_TRACK.
        ScreenTwoTitle.text = (string)TimedSeasonManager.GetSeasonName(0) + " - 25 " + (string)iLoc.T("statTotalRaces");

        // Home positions must be captured before the buttons are deactivated below, because
        // TransitionToScreenOne later tweens active buttons back to them.
        _liveEventButtonOneHomeLocalPosition = LiveEventButton01.transform.localPosition;
        _liveEventButtonTwoHomeLocalPosition = LiveEventButton02.transform.localPosition;
        _liveEventButtonThreeHomeLocalPosition = LiveEventButton03.transform.localPosition;
        // Hidden so that TransitionToScreenOne takes the slide-up path for each button rather than
        // the tween-home path.
        LiveEventButton01.gameObject.SetActive(false);
        LiveEventButton02.gameObject.SetActive(false);
        LiveEventButton03.gameObject.SetActive(false);

        // ScreenInit builds the button states and then the season visuals and HUD.
        ScreenInit();
	}
	
	private void ScreenInit()
	{
        // With no seasonal mission this requests the main menu and returns early; the flower
        // sprites, HUD and open sound below still run.
        SetupRaceButtonsWithProgress();

        foreach (var sprite in SpecialFlowerGraphics)
        {
            // Each flower sprite gets the season-0 sprite name, the same season index the titles
            // in Start and UpdateEventInfoPane use.
            sprite.spriteName = TimedSeasonManager.GetCurrentSpriteNameForSeason(0);
        }

        if (HUDScript.Instance != null)
        {
            HUDScript.Instance.ShowHUD();
            HUDScript.Instance.DoHUDUpdate();
        }
		
		AudioManager.instance.PlayPopupOpen();
	}

    /// <summary>
    /// Animates back to the track list. It restores stage-one visuals on each button, slides the
    /// header, button background and bottom area in, and moves the meter and info pane out. It
    /// serves both the first display and the back press from stage two.
    /// </summary>
    private void TransitionToScreenOne()
    {
        ButtonBG.SetActive(true);
        Header.SetActive(true);
        ScreenOneBottomArea.SetActive(true);
        if (LiveEventButton01 != null && LiveEventButton02 != null && LiveEventButton03 != null)
        {
            // The animated path passes false here, while TransitionToScreenOneInstant passes true.
            LiveEventButton01.SetStageOneButton(false);
            LiveEventButton02.SetStageOneButton(false);
            LiveEventButton03.SetStageOneButton(false);
        }

        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(ButtonBG, 0.1f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionDownFromTop(Header, 0.1f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(ScreenOneBottomArea, 0.1f));
        
        // To allow button instant transitioning
        if (LiveEventButton01.gameObject.activeSelf)
        {
            // A button is active here only when it returns from stage two, where it sat at
            // LiveEventPosition2, so it tweens home over 0.5 s; an inactive one was hidden in
            // Start and slides up from the bottom instead.
            LiveEventButton01.transform.DOLocalMove(_liveEventButtonOneHomeLocalPosition, 0.5f);
        }
        else
        {
            StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(LiveEventButton01.gameObject, 0.5f));
        }
        if (LiveEventButton02.gameObject.activeSelf)
        {
            LiveEventButton02.transform.DOLocalMove(_liveEventButtonTwoHomeLocalPosition, 0.5f);
        }
        else
        {
            StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(LiveEventButton02.gameObject, 0.5f));
        }
        if (LiveEventButton03.gameObject.activeSelf)
        {
            LiveEventButton03.transform.DOLocalMove(_liveEventButtonThreeHomeLocalPosition, 0.5f);
        }
        else
        {
            StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(LiveEventButton03.gameObject, 0.5f));
        }
        // The meter and info pane leave through ScreenManager's item transitions, the reverse of
        // TransitionToScreenTwo.
        ScreenManager.Instance.CustomTransitionItemRight(MeterArea);
        ScreenManager.Instance.CustomTransitionItemDown(EventInfoPane);
    }

    /// <summary>
    /// Reverses TransitionToScreenOne for the stage-one chrome and brings in the meter and info
    /// pane; the selected track button itself is moved by OnAnyLiveEventButtonClicked.
    /// </summary>
    private void TransitionToScreenTwo()
    {
        ScreenManager.Instance.CustomTransitionItemDown(ButtonBG);
        ScreenManager.Instance.CustomTransitionItemUp(Header);
        ScreenManager.Instance.CustomTransitionItemDown(ScreenOneBottomArea);
        StartCoroutine(ScreenManager.Instance.CustomTransitionLeftFromRight(MeterArea, 0.1f));
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(EventInfoPane, 0.5f));
    }
    /// <summary>
    /// Reaches the same end state as TransitionToScreenTwo without animation; it is used when
    /// restoring stage two on entry and after a skipped race.
    /// </summary>
    private void TransitionToScreenTwoInstant()
    {
        ButtonBG.SetActive(false);
        Header.SetActive(false);
        ScreenOneBottomArea.SetActive(false);
        MeterArea.SetActive(true);
        EventInfoPane.SetActive(true);
    }

    /// <summary>
    /// Snaps stage one into place so OnAnyLiveEventButtonClicked can re-enter stage two at once;
    /// _allowInput is set first because that method ignores clicks while it is false.
    /// </summary>
    private void TransitionToScreenOneInstant()
    {
        _allowInput = true;

        LiveEventButton01.gameObject.SetActive(true);
        LiveEventButton02.gameObject.SetActive(true);
        LiveEventButton03.gameObject.SetActive(true);
        LiveEventButton01.transform.localPosition = _liveEventButtonOneHomeLocalPosition;
        LiveEventButton02.transform.localPosition = _liveEventButtonTwoHomeLocalPosition;
        LiveEventButton03.transform.localPosition = _liveEventButtonThreeHomeLocalPosition;

        LiveEventButton01.SetStageOneButton(true);
        LiveEventButton02.SetStageOneButton(true);
        LiveEventButton03.SetStageOneButton(true);

        ButtonBG.SetActive(true);
        Header.SetActive(true);
        MeterArea.SetActive(false);
        EventInfoPane.SetActive(false);
        ScreenOneBottomArea.SetActive(true);
    }

    /// <summary>
    /// Slides the three buttons and the stage-one chrome away before leaving for another screen;
    /// the meter and info pane are left as they are.
    /// </summary>
    private void TransitionScreenOut()
    {
        ScreenManager.Instance.CustomTransitionItemDown(LiveEventButton01.gameObject);
        ScreenManager.Instance.CustomTransitionItemDown(LiveEventButton02.gameObject);
        ScreenManager.Instance.CustomTransitionItemDown(LiveEventButton03.gameObject);
        ScreenManager.Instance.CustomTransitionItemDown(ButtonBG);
        ScreenManager.Instance.CustomTransitionItemUp(Header);
        ScreenManager.Instance.CustomTransitionItemDown(ScreenOneBottomArea);
    }

    /// <summary>
    /// Reads the current seasonal mission index, which counts across all three tracks from 1, and
    /// derives each button's lock, progress text and completion plus the meter fill. Indexes up to
    /// 25 belong to button one, 26 to 50 to button two, and above 50 to button three. With idx 30,
    /// button one shows complete, button two shows 5/RACES_PER_TRACK and button three shows locked.
    /// </summary>
    private void SetupRaceButtonsWithProgress()
    {
        Mission regionCurrentMission = RegionDataManager.Instance.GetCurSeasonalMission();
        // Defaults to the first button and is replaced by whichever button holds the active track;
        // stage two reopens on it.
        LiveEventCategoryButton closestRaceButton = LiveEventButton01;

        if (regionCurrentMission != null)
        {
            int activeMissionNumber = regionCurrentMission.idx;
            float meterScale = 1f;
            if (activeMissionNumber > 50)
            {
                LiveEventButton01.SetLocked(false);
                LiveEventButton02.SetLocked(false);
                LiveEventButton03.SetLocked(false);
                LiveEventButton01.SetProgress(iLoc.T("complete"));
                LiveEventButton02.SetProgress(iLoc.T("complete"));
                LiveEventButton01.SetComplete(true);
                LiveEventButton02.SetComplete(true);
                LiveEventButton03.SetProgress((activeMissionNumber - 50) + "/" + TimedSeasonManager.RACES_PER_TRACK);
                // Subtracting 51 rather than 50 counts only finished races on this track, so idx
                // 51 gives an empty meter.
                meterScale = (activeMissionNumber - 51f) / TimedSeasonManager.RACES_PER_TRACK;
                LiveEventButton03.SetActiveEvent();
                closestRaceButton = LiveEventButton03;
            }
            else if (activeMissionNumber > 25)
            {
                LiveEventButton01.SetLocked(false);
                LiveEventButton02.SetLocked(false);
                LiveEventButton03.SetLocked(true);
                LiveEventButton01.SetProgress(iLoc.T("complete"));
                LiveEventButton01.SetComplete(true);
                LiveEventButton02.SetProgress((activeMissionNumber - 25) + "/" + TimedSeasonManager.RACES_PER_TRACK);
                LiveEventButton03.SetProgress(iLoc.T("LOCKED"));
                meterScale = (activeMissionNumber - 26f) / TimedSeasonManager.RACES_PER_TRACK;
                LiveEventButton02.SetActiveEvent();
                closestRaceButton = LiveEventButton02;
            }
            else
            {
                LiveEventButton01.SetLocked(false);
                LiveEventButton02.SetLocked(true);
                LiveEventButton03.SetLocked(true);
                LiveEventButton01.SetProgress(activeMissionNumber + "/" + TimedSeasonManager.RACES_PER_TRACK);
                LiveEventButton02.SetProgress(iLoc.T("LOCKED"));
                LiveEventButton03.SetProgress(iLoc.T("LOCKED"));
                // The meter shows completed races: idx 1 gives width 0, and idx 13 gives 686 * 12
                // / RACES_PER_TRACK, which is round(329.28) = 329 were RACES_PER_TRACK 25.
                meterScale = (activeMissionNumber - 1f) / TimedSeasonManager.RACES_PER_TRACK;
                LiveEventButton01.SetActiveEvent();
                closestRaceButton = LiveEventButton01;
            }

            // Rounds the scaled width to whole units; a meterScale of 1 fills the full
            // _meterWidth.
            ProgressMeter.width = Mathf.RoundToInt(_meterWidth * meterScale);
            // If we just accepted the event, show intro
            if (activeMissionNumber == 1)
            {
                ScreenManager.Instance.ShowLiveEventOverviewPopup();
            }
        }
        else
        {
            // We're out of Events!
            ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAINMENU);
            // Returning here skips the stage transition below.
            return;
        }

        // This static phase flag outlives the screen object, so coming back after a race goes
        // straight to the active track's detail view.
        if (TimedSeasonManager.InLiveSeasonScreenPhaseTwo)
        {
            TransitionToScreenOneInstant();
            // instant true makes the click use a 0.01 s punch and snap positions instead of
            // tweening.
            OnAnyLiveEventButtonClicked(closestRaceButton, true);
        }
        else
        {
            TransitionToScreenOne();
        }
    }

    /// <summary>
    /// Rebuilds the mystery-box markers for the track that holds the current race. It clones the
    /// template for each box index on that track, places each clone along the meter, and marks it
    /// pulsing or collected. It also sets _pendingMysteryBoxId to the first finished, unclaimed box
    /// when none is pending.
    /// </summary>
    private void PlaceMysteryBoxes()
    {
        // The template is activated so the clones start active, and it is deactivated again at the
        // end so it never shows itself.
        MysteryBoxPrizeMarker.SetActive(true);
		
        // Markers from the previous build are destroyed so repeated calls don't stack duplicates.
        if (MysteryBoxList != null)
        {
            foreach (var mysteryBox in MysteryBoxList)
            {
                Destroy(mysteryBox);
            }
        }

        MysteryBoxList = new List<GameObject>();

        // curTrack is the track number counted from 1: were RACES_PER_TRACK 25, idx 30 gives 1 +
        // 29 / 25 = 2 under integer division.
        int curTrack = 1;
        int curRaceNum = RegionDataManager.Instance.GetCurSeasonalMission().idx;
        // If we're on a subsequent track, adjust artificially so that the boxes are placed correctly
        curTrack += Mathf.FloorToInt((curRaceNum - 1) / TimedSeasonManager.RACES_PER_TRACK);

        List<int> mysteryBoxIndexes = TimedSeasonManager.GetRaceIndexesWithMysteryBoxes();

        // Box indexes outside the current track's range are skipped by the check below.
        foreach (int raceIndex in mysteryBoxIndexes)
        {
            // Is this index a part of our current track?
            if (raceIndex > (curTrack - 1) * TimedSeasonManager.RACES_PER_TRACK && raceIndex < curTrack * TimedSeasonManager.RACES_PER_TRACK)
            {
                // The clone is parented under the mount and reset to zero position and unit scale,
                // so the x offset alone places it.
                GameObject raceMarker = Instantiate(MysteryBoxPrizeMarker);
				raceMarker.transform.parent = MysteryBoxPrizeMarkerMountTransform.transform;
                raceMarker.transform.localPosition = Vector3.zero;
                raceMarker.transform.localScale = Vector3.one;

                Vector3 basePos = raceMarker.transform.localPosition;
                int raceInTrack = raceIndex - ((curTrack - 1) * TimedSeasonManager.RACES_PER_TRACK);
                // x is the fraction of a 25-race track times the meter width, e.g. race 10 within
                // its track gives 10 / 25 * 686 = 274.4.
                raceMarker.transform.localPosition = new Vector3((raceInTrack / 25f) * _meterWidth, basePos.y, basePos.z);
                MysteryBoxPrizeMarkerComponent markerComponent = raceMarker.GetComponent<MysteryBoxPrizeMarkerComponent>();

                MysteryBoxList.Add(raceMarker);

                if (markerComponent != null)
                {
                    // A box pulses only when its race is finished (the current idx is above its
                    // index) and its award is unclaimed. With current idx 35, a box at 35 doesn't
                    // pulse yet, while an unclaimed one at 34 does.
                    bool showPulsate = true;

                    // Have we already collected the prize or not reached that race yet?
                    if (UserDataManager.Instance.userData.claimedLiveEventAwards.Contains(raceIndex.ToString())
                        || curRaceNum <= raceIndex)
                    {
                        showPulsate = false;
                    }

                    // Only the first pulsing box in GetRaceIndexesWithMysteryBoxes order becomes
                    // pending; later ones wait until it is claimed and the markers are rebuilt.
                    if (string.IsNullOrEmpty(_pendingMysteryBoxId) && showPulsate)
                    {
                        _pendingMysteryBoxId = raceIndex.ToString();
                    }
                    bool collected = false;
                    if (UserDataManager.Instance.userData.claimedLiveEventAwards.Contains(raceIndex.ToString()))
                    {
                        collected = true;
                    }
                    // OnMysteryBoxPrizeTapped is handed to the marker as its tap callback,
                    // together with the box's position within the track.
                    markerComponent.SetData(raceIndex, showPulsate, OnMysteryBoxPrizeTapped, collected, raceInTrack);
                }
            }
        }
        MysteryBoxPrizeMarker.SetActive(false);
    }

	/// <summary>
	/// Handles marker taps and play taps while a box is pending. It claims an award once per id,
	/// shows a popup with a Gold-class mystery box and rebuilds the markers, which may pick the
	/// next pending box. An already claimed id only plays a tick sound.
	/// </summary>
	private void OnMysteryBoxPrizeTapped(string id)
	{
        // Cleared before the rebuild so PlaceMysteryBoxes can assign the next unclaimed box.
        _pendingMysteryBoxId = null;

		if (!UserDataManager.Instance.userData.claimedLiveEventAwards.Contains(id))
		{
			UserDataManager.Instance.userData.ClaimLiveEventAward(id);
			AudioManager.instance.PlayButtonSound();

			MysteryBox prize = MysteryBoxManager.Instance.GetBoxFromClass(CollectibleClass.Gold);
			ScreenManager.Instance.CreateMysteryBoxPopup(prize);
			PlaceMysteryBoxes();
		}
        else
        {
            AudioManager.instance.PlayTickSound();
        }
	}

    /// <summary>
    /// Enters stage two for the viewed region's current seasonal mission. It makes that mission
    /// UserDataManager's active mission, fills the info pane and markers, and routes the back
    /// button to stage one.
    /// </summary>
    private void SelectActiveMission(bool instant = false)
    {
        AudioManager.instance.PlayButtonSound();

        if (instant)
        {
            TransitionToScreenTwoInstant();
        }
        else
        {
            TransitionToScreenTwo();
        }
        UserDataManager.Instance._activeMission = RegionDataManager.Instance.GetCurSeasonalMission(RegionDataManager.Instance.CUR_VIEWING_REGION);
        UpdateEventInfoPane();

        PlaceMysteryBoxes();

        // Keeps the back target on this screen, so back returns to stage one instead of leaving.
        ScreenManager.Instance.ResetLastScreen(Screens.SCREEN_LIVE_EVENT);

        // Add listener to revert back
        ScreenManager.OnBackPressed -= OnBackToScreenOnePressed;
        // Removing before adding keeps a single subscription when stage two is entered again, as
        // after a skipped race.
        ScreenManager.OnBackPressed += OnBackToScreenOnePressed;
        // Recorded statically so the next visit to this screen restores stage two.
        TimedSeasonManager.InLiveSeasonScreenPhaseTwo = true;
        _allowInput = true;
    }

    /// <summary>
    /// Drops the static back-press subscription so a destroyed screen isn't called.
    /// </summary>
    void OnDestroy()
    {
        ScreenManager.OnBackPressed -= OnBackToScreenOnePressed;
    }

    /// <summary>
    /// Removes itself, so one back press leaves stage two; the next back press uses the main-menu
    /// target set here.
    /// </summary>
    private void OnBackToScreenOnePressed()
    {
        ScreenManager.OnBackPressed -= OnBackToScreenOnePressed;
        TimedSeasonManager.InLiveSeasonScreenPhaseTwo = false;
        TransitionToScreenOne();
        ScreenManager.Instance.ResetLastScreen(Screens.SCREEN_MAINMENU);
    }

    /// <summary>
    /// Handles the play tap. A pending mystery box is claimed first. Otherwise the button is
    /// punched, input is locked, and the race checks start 0.25 s later.
    /// </summary>
    private void OnPlayButtonClicked(GameObject btn)
    {
        if (_allowInput)
        {
            if (AudioManager.instance != null)
            {
                AudioManager.instance.PlayButtonSound();
            }
            bool playedButtonActionSound = false;

            if (!string.IsNullOrEmpty(_pendingMysteryBoxId) && !playedButtonActionSound)
            {
                OnMysteryBoxPrizeTapped(_pendingMysteryBoxId);
            }
            else
            {
                UIUtils.PunchScale(btn);
                _allowInput = false;
                // Invoke finds the method by its name string, so renaming TryActiveMission
                // requires changing this string too.
                Invoke("TryActiveMission", 0.25f);
            }
        }
    }
    /// <summary>
    /// Each requirement icon tap records the attribute name on Helpers and opens the shared
    /// requirements popup for that icon.
    /// </summary>
    private void OnSpeedIconClicked()
    {
        Helpers.instance._lastRequirement = "Speed";
        ShowRequirementsPopup(ReqIcon01);
    }
    private void OnAccelIconClicked()
    {
        Helpers.instance._lastRequirement = "Acceleration";
        ShowRequirementsPopup(ReqIcon02);
    }
    private void OnStaminaIconClicked()
    {
        Helpers.instance._lastRequirement = "Stamina";
        ShowRequirementsPopup(ReqIcon03);
    }
    private void OnFinishIconClicked()
    {
        Helpers.instance._lastRequirement = "Finish";
        ShowRequirementsPopup(ReqIcon04);
    }

    /// <summary>
    /// Launches the active mission after checks. Two PlayerPrefs flags change the flow:
    /// SetHorseToMission copies the mission's first four requirements onto the active horse, and
    /// SkipGameplay completes the mission for one energy without racing. Otherwise energy, then
    /// locked requirements, then soft requirements are checked in that order, and each failure
    /// shows its own popup.
    /// </summary>
    private void TryActiveMission()
    {
        // Sometimes we get derelict objects that make this method throw exceptions. Just return if so. 
        if (this == null || gameObject == null || gameObject.activeSelf == false)
        {
            return;
        }

        if (PlayerPrefs.GetInt(PlayerPrefKeys.SetHorseToMission, 0) == 1)
        {
            UserHorseManager.GetActiveHorse().attr1 = UserDataManager.Instance._activeMission.req_attr1;
            UserHorseManager.GetActiveHorse().attr2 = UserDataManager.Instance._activeMission.req_attr2;
            UserHorseManager.GetActiveHorse().attr3 = UserDataManager.Instance._activeMission.req_attr3;
            UserHorseManager.GetActiveHorse().attr4 = UserDataManager.Instance._activeMission.req_attr4;
        }

        if (PlayerPrefs.GetInt(PlayerPrefKeys.SkipGameplay, 0) == 1)
        {
            PersistentData.DebugStopSyncing();
            ResourceManager.Instance.DeductEnergy(1);
            UserDataManager.Instance.CompleteActiveMission();
            // Re-entering stage two instantly refreshes the info pane and markers for the next
            // mission.
            SelectActiveMission(true);
            HUDScript.Instance.DoHUDUpdate();
        }
        else
        {
            PersistentData.DebugResumeSyncing();
            bool canDoMission = true;
            // The energy check comes before the requirement checks, so a player short on both sees
            // only the refill popup.
            if (UserDataManager.Instance.userData.energy < UserDataManager.Instance._activeMission.energycost)
            {			
                canDoMission = false;
                PopupButton refillBtn = new PopupButton("RefillNow", gameObject, "OnRefillEnergy");
                PopupButton cancelBtn = new PopupButton("CANCEL", gameObject, null);
                LocalizedString header = iLoc.T("popupNotEnoughEnergyTitle");
                LocalizedString body = iLoc.T("popupNotEnoughEnergyBody");
                ScreenManager.Instance.CreatePopup(header, body, true, refillBtn, cancelBtn);
            }
            else if (UserDataManager.Instance._activeMission.lockedreqs && !CanDoMission(UserDataManager.Instance._activeMission))
            {
                // With lockedreqs, failing any of the five attributes blocks the race, and the
                // popup offers only upgrade or cancel.
                canDoMission = false;
                PopupButton upgradeNowBtn = new PopupButton("UPGRADE NOW", gameObject, "OnUpgradeButtonClicked");
                PopupButton cancelBtn = new PopupButton("CANCEL", gameObject, null);
                LocalizedString header = iLoc.T("popupCantRaceTitle");
                LocalizedString body = iLoc.T("popupCantRaceBody");
                ScreenManager.Instance.CreatePopup(header, body, true, upgradeNowBtn, cancelBtn);
            }
            else if (!CanDoMission(UserDataManager.Instance._activeMission))
            {
                // Without lockedreqs the popup still lets the race start through its
                // DoActiveMission button.
                canDoMission = false;
                PopupButton doMissionBtn = new PopupButton("PLAY ANYWAY", gameObject, "DoActiveMission");
                PopupButton upgradeBtn = new PopupButton("UPGRADE", gameObject, "OnUpgradeButtonClicked");
                LocalizedString header = iLoc.T("popupNotPreparedTitle");
                LocalizedString body = iLoc.T("popupNotPreparedBody");
                ScreenManager.Instance.CreatePopup(header, body, true, doMissionBtn, upgradeBtn);
            }

            if (canDoMission)
            {
                DoActiveMission();
            }
            else
            {
                // Input is unlocked again so the player can act on the popup and retry.
                _allowInput = true;
            }
        }
    }

    /// <summary>
    /// Attempts to buy the first store item tagged energy; the outcome arrives in one of the two
    /// callbacks below, and both unlock input.
    /// </summary>
    private void OnRefillEnergy()
    {
        StoreItem storeItem = StoreItemManager.Instance.GetFirstStoreItemByTag(TTStoreItemTag.energy);
        TTIAPManager.Instance.AttemptPurchase
        (
            storeItem, 
            OnEnergyRefillSuccess, 
            OnEnergyRefillFailure
        );
    }

    private void OnEnergyRefillSuccess(StoreItem storeItem)
    {
        PopupButton okBtn = new PopupButton("OK", gameObject, null);
        ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupEnergyRefilled"), okBtn);    
        // Energy is refilled only after the purchase succeeds, and the HUD is redrawn to show it.
        ResourceManager.Instance.RefillEnergy(ResourceManager.Category.IAP, "energyRefill");
        HUDScript.Instance.DoHUDUpdate();
        _allowInput = true;
    }

    private void OnEnergyRefillFailure(string reason)
    {
        PopupButton okBtn = new PopupButton("OK", gameObject, null);
        // The failure reason string is appended directly after the localized message.
        ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupEnergyRefillFail") + reason, okBtn);    
        _allowInput = true;
    }

    /// <summary>
    /// Upgrade popup action: plays the punch, then opens the upgrades screen 0.3 s later through a
    /// name-based Invoke.
    /// </summary>
    private void OnUpgradeButtonClicked(GameObject btn)
    {
        AudioManager.instance.PlayButtonSound();
        UIUtils.PunchScale(btn);
        _allowInput = false;
        Invoke("GoToUpgradeScreen", 0.3f);
    }

    private void GoToUpgradeScreen()
    {
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_UPGRADES, ScreenTweens.TWEEN_UP);
    }

    /// <summary>
    /// True only when the active horse meets all five required attributes; an equal value passes,
    /// e.g. a requirement of 40 against a horse at 40.
    /// </summary>
    private bool CanDoMission(Mission m)
    {
        bool canDo = true;
        if (m.req_attr1 > UserHorseManager.GetActiveHorse().attr1 || m.req_attr2 > UserHorseManager.GetActiveHorse().attr2
            || m.req_attr3 > UserHorseManager.GetActiveHorse().attr3 || m.req_attr4 > UserHorseManager.GetActiveHorse().attr4
            || m.req_attr5 > UserHorseManager.GetActiveHorse().attr5)
        {
            canDo = false;
        }
        return canDo;
    }

    /// <summary>
    /// Spends the mission's energy, schedules an energy-full notification when energy is below the
    /// maximum, and blocks input for 1.5 s before the gameplay load.
    /// </summary>
    private void DoActiveMission()
    {
        _allowInput = false;
        // The tracking label joins region and index, e.g. region 3 mission 12 gives R3L12.
        ResourceManager.Instance.DeductEnergy(UserDataManager.Instance._activeMission.energycost, ResourceManager.Category.RaceCost, "R" + UserDataManager.Instance._activeMission.region + "L" + UserDataManager.Instance._activeMission.idx);

        if (UserDataManager.Instance.userData.energy < ResourceManager.MAX_ENERGY)
        {
            // Show the time until energy is full local notif
            int localEnergyIndex = PlayerPrefs.GetInt(PlayerPrefKeys.CurLocalEnergyNotifIndex);
            // The delay is 600 per missing energy unit: were MAX_ENERGY 10 with 7 left, it is 60 *
            // 3 * 10 = 1800.
            NotificationManager.Notification newNotif = NotificationManager.Instance.ScheduleLocalNotif(60 * (ResourceManager.MAX_ENERGY - UserDataManager.Instance.userData.energy) * 10, iLoc.T("notifRested"), NotificationManager.NotifType.ENERGY_RECHARGE, true);

            // Remove existing datetime local notifs if they exist and we've got a new one
            if (newNotif != null && newNotif.id > localEnergyIndex)
            {
                // Only a newer notification id replaces the stored one; the old notification is
                // killed and the new id is kept in PlayerPrefs for the next race.
                NotificationManager.Instance.KillNotificationById(localEnergyIndex);
                PlayerPrefs.SetInt(PlayerPrefKeys.CurLocalEnergyNotifIndex, newNotif.id);
            }
            if (newNotif != null)
                Logger.Info("Energy is less than 10, scheduling local notif for " + newNotif.scheduleTime + ", id=" + newNotif.id, "cyan");
        }

        HUDScript.Instance.DoHUDUpdate();
        // The hidden input capture stays on until TransitionToGame deactivates it, so taps during
        // the 1.5 s wait don't reach this screen.
        InputThief.Instance.ActivateHidden();
        Invoke("TransitionToGame", 1.5f);
    }

    /// <summary>
    /// Names the scene to load on Helpers before switching to the loading screen, then records
    /// race-start analytics and releases input.
    /// </summary>
    private void TransitionToGame()
    {
        HUDScript.Instance.HideHUD();
        Helpers.instance.SCENE_TO_LOAD = "Gameplay";
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LOADING);
        TTAnalyticsManager.Instance.TrackCustomEvent(TTAMEventType.Race, "start", UserDataManager.Instance.GetAnalyticsCodeForActiveMission());
        TTAnalyticsManager.Instance.TrackRaceEvent(TTEventNames.RaceAction.Start);
        InputThief.Instance.Deactivate();
    }

    /// <summary>
    /// Weather values other than the three handled keep the sunny default sprite.
    /// </summary>
    private void UpdateWeatherIcon()
    {
        RaceType.RaceWeather cw = UserDataManager.Instance._activeMission.weather;
        string weatherIcon = "weatherSunny";
        switch (cw)
        {
            case RaceType.RaceWeather.CLEAR:
                weatherIcon = "weatherSunny";
                break;
            case RaceType.RaceWeather.SUNSET:
                weatherIcon = "weatherSunSet";
                break;
            case RaceType.RaceWeather.RAINY:
                weatherIcon = "weatherRainy";
                break;

        }
        WeatherSprite.spriteName = weatherIcon;
    }

    /// <summary>
    /// Only FULL and QUARTER set text; any other length leaves the previous label text in place.
    /// </summary>
    private void UpdateRaceType()
    {
        RaceType.RaceLength cl = UserDataManager.Instance._activeMission.length;
        if(cl == RaceType.RaceLength.FULL)
        {
            RaceTypeLabel.text = ((string)iLoc.T("raceLengthFull")).ToUpper();
        }else if(cl == RaceType.RaceLength.QUARTER)
        {
            RaceTypeLabel.text = ((string)iLoc.T("raceLengthQuarterMile")).ToUpper();
        }
    }

    /// <summary>
    /// Refills the stage-two info pane from the active mission; with no active mission it only
    /// unlocks input.
    /// </summary>
    private void UpdateEventInfoPane(bool animateIn = true)
    {
        HideRequirementsPopup();

        if (UserDataManager.Instance._activeMission != null)
        {
            EventDescriptionLabel.text = RegionDataManager.Instance.GetFriendlyCountStringForMissionProgress(UserDataManager.Instance._activeMission.type, RegionDataManager.Instance.CUR_VIEWING_REGION);
            UpdateWeatherIcon();
            UpdateRaceType();
            UpdateReqIcons();

            EventHeaderLabel.text = TimedSeasonManager.GetSeasonName(0);
            EventRewardAmountLabel.text = (string)iLoc.T("REWARD") + ":  ";
            // The #,### format groups thousands, e.g. 12500 becomes 12,500. For 0 it yields an
            // empty string, and the check below blanks the whole label in that case.
            EventRewardAmountLabel.text += UserDataManager.Instance._activeMission.reward.ToString("#,###");
            CurrencyIconSprite.SetIconFromCollectibleType(UserDataManager.Instance._activeMission.currency);
            if (UserDataManager.Instance._activeMission.reward <= 0)
            {
                EventRewardAmountLabel.text = "";
            }
            // The requirement icons are refreshed a second time 0.1 s later.
            StartCoroutine(DelayedIconUpdate());
            _allowInput = true;

            // Runs after the icons are set; it may open the requirements popup and set the upgrade
            // deep link.
            CheckForRequirementsPopup();
        }
        else
        {
            _allowInput = true;
        }
    }

    /// <summary>
    /// Second icon pass after a short wait; the guard skips it if the screen was destroyed or
    /// deactivated in the meantime.
    /// </summary>
    private IEnumerator DelayedIconUpdate()
    {
        yield return new WaitForSeconds(0.1f);

        // This guards against invalid instances of this screen being created
        if (gameObject != null && this != null && gameObject.activeSelf)
        {
            UpdateReqIcons();
        }
    }

    /// <summary>
    /// Builds attribute icons for the horse assigned to the viewed region's tier. It compares that
    /// horse's first four attributes with the active mission's requirements, then sets the horse
    /// label and the upgrade icon from the worst state found.
    /// </summary>
    private void UpdateReqIcons()
    {
        // Reset so the state from a previous mission can't carry over; SetIconStatus only raises
        // it.
        _eventUpgradeMaxState = UpgradeState.NORMAL;

        int curDisplayRegion = RegionDataManager.Instance.CUR_VIEWING_REGION;
        Horse h = UserHorseManager.GetHorseByTier(curDisplayRegion);
        Mission m = UserDataManager.Instance._activeMission;

        // A locked region or a horse that isn't adult shows ??? icons and leaves the state NORMAL,
        // so no upgrade icon appears.
        if (RegionDataManager.Instance.GetIsRegionLocked(RegionDataManager.Instance.CUR_VIEWING_REGION) || h.lifeStage != Horse.LifeStage.ADULT)
        {
            SetReqIconLocked(ReqIcon01);
            SetReqIconLocked(ReqIcon02);
            SetReqIconLocked(ReqIcon03);
            SetReqIconLocked(ReqIcon04);
        }
        else
        {
            SetIconStatus(ReqIcon01, h.attr1, m.req_attr1);
            SetIconStatus(ReqIcon02, h.attr2, m.req_attr2);
            SetIconStatus(ReqIcon03, h.attr3, m.req_attr3);
            SetIconStatus(ReqIcon04, h.attr4, m.req_attr4);
        }

        if (RegionDataManager.Instance.GetIsRegionLocked(RegionDataManager.Instance.CUR_VIEWING_REGION))
        {
            HorseNameLabel.text = iLoc.T("TIERLOCKED");
            HorseIcon.SetLockedHorse();
        }
        else if (h.lifeStage != Horse.LifeStage.ADULT)
        {
            HorseNameLabel.text = "???";
            HorseIcon.SetLockedHorse();
        }
        else
        {
            // A tier-2 horse named Blaze of breed Arabian reads BLAZE  |  TIER 2 ARABIAN.
            HorseNameLabel.text = h.name.ToUpper() + "  |  TIER "
                + h.tier + " "
                + h.breed.ToUpper();
            HorseIcon.SetHorseIcon(h);

            // A horse from a lower tier than the viewed region gets an extra marker, e.g. tier 1
            // in region 2 appends ** TIER 1 **.
            if (h.tier < curDisplayRegion)
            {
                HorseNameLabel.text += " ** TIER " + h.tier + " **";
            }
        }

        // Hidden for NORMAL; the switch enables it only for the two warning states.
        UpgradeButtonIcon.enabled = false;
        switch (_eventUpgradeMaxState)
        {
            case UpgradeState.RECOMMENDED:
                UpgradeButtonIcon.enabled = true;
                UpgradeButtonIcon.spriteName = "v2_warning";
                break;
            case UpgradeState.REQUIRED:
                UpgradeButtonIcon.enabled = true;
                UpgradeButtonIcon.spriteName = "v2_error";
                break;
        }
    }

    /// <summary>
    /// Finds the first unmet nonzero requirement of the active horse in reverse order (finish,
    /// stamina, acceleration, then speed) and opens its popup. It also stores an upgrade name on
    /// Helpers for deep linking, preferring the best affordable upgrade over any available one.
    /// </summary>
    private void CheckForRequirementsPopup()
    {
        HideRequirementsPopup();

        GameObject prompt = null;
        Mission m = UserDataManager.Instance._activeMission;
        Horse h = UserHorseManager.GetActiveHorse();
        Upgrade bestUpgradePrompt = null;
        Upgrade secondUpgradePrompt = null;
        
        if (m != null && h != null)
        {
            if (m.req_attr4 > 0 && m.req_attr4 > h.attr4)
            {
                prompt = ReqIcon04;
                bestUpgradePrompt = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Finish");
                secondUpgradePrompt = UpgradeManager.Instance.GetAnyAvailableUpgradeForAttribute("Finish");
            }
            else if (m.req_attr3 > 0 && m.req_attr3 > h.attr3)
            {
                prompt = ReqIcon03;
                bestUpgradePrompt = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Stamina");
                secondUpgradePrompt = UpgradeManager.Instance.GetAnyAvailableUpgradeForAttribute("Stamina");
            }
            else if (m.req_attr2 > 0 && m.req_attr2 > h.attr2)
            {
                prompt = ReqIcon02;
                bestUpgradePrompt = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Acceleration");
                secondUpgradePrompt = UpgradeManager.Instance.GetAnyAvailableUpgradeForAttribute("Acceleration");
            }
            else if (m.req_attr1 > 0 && m.req_attr1 > h.attr1)
            {
                prompt = ReqIcon01;
                bestUpgradePrompt = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Speed");
                secondUpgradePrompt = UpgradeManager.Instance.GetAnyAvailableUpgradeForAttribute("Speed");
            }

            if (prompt != null)
            {
                ShowRequirementsPopup(prompt);
            }
            // If neither lookup finds an upgrade, the previous deep link stays in place.
            if (bestUpgradePrompt != null)
            {
                Helpers.instance._upgradeDeepLink = bestUpgradePrompt.name;
            }
            else if (secondUpgradePrompt != null)
            {
                Helpers.instance._upgradeDeepLink = secondUpgradePrompt.name;
            }
        }
    }

    /// <summary>
    /// Scales the requirements popup from zero to full size over 0.25 s with an overshoot ease; the
    /// requirement text for the icon is written to the log.
    /// </summary>
    private void ShowRequirementsPopup(GameObject parentButton)
    {
        AudioManager.instance.PlayPopupOpen();
        RequirementsPopup.SetActive(true);
		RequirementsPopup.transform.localScale = Vector3.zero;
        Logger.Info(GetRequirementText(parentButton), "cyan");
        RequirementsPopup.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// The guards make this callable while the screen is being torn down; each hide also plays a
    /// whoosh.
    /// </summary>
    private void HideRequirementsPopup()
    {
        if (this != null && gameObject != null && gameObject.activeSelf && RequirementsPopup != null)
        {
            RequirementsPopup.SetActive(false);
            AudioManager.instance.PlayWhooshSound();
        }
    }

    /// <summary>
    /// Matches on the icon object's name, so the four icon objects must keep the names 1_Speed to
    /// 4_Finish; any other name yields an empty attribute name and a value of 0. Locked
    /// requirements select the requirement text instead of the recommended text.
    /// </summary>
    private string GetRequirementText(GameObject btnName)
    {
        string className = string.Empty;
        float value = 0f;
        Mission missionInFocus = UserDataManager.Instance._activeMission;

        switch(btnName.name)
        {
            case("1_Speed"):
            className = iLoc.T("SPEED");
                value = missionInFocus.req_attr1;
                break;
            case("2_Acceleration"):
                className = iLoc.T("ACCELERATION");
                value = missionInFocus.req_attr2;
                break;
            case("3_Stamina"):
                className = iLoc.T("STAMINA");
                value = missionInFocus.req_attr3;
                break;
            case("4_Finish"):
                className = iLoc.T("FINISH");
                value = missionInFocus.req_attr4;
                break;
        }
        iLocHash dict = new iLocHash
        (
            "attr_name", className,
            "attr_value", value.ToString()
        );
        string str = iLoc.T("missionRecommendedText", dict);
        if (UserDataManager.Instance._activeMission.lockedreqs)
        {
            str = iLoc.T("missionRequirementText", dict);
        }
        return str;
    }

    /// <summary>
    /// A locked icon shows ??? in the first slot, empty other slots and normal styling.
    /// </summary>
    private void SetReqIconLocked(GameObject icon)
    {
        ReqIconScript script = icon.GetComponent<ReqIconScript>();
        icon.SetActive(true);
        if (script != null)
        {
            script.SetData("???", "", "");
            script.SetNormal();
        }
    }

    /// <summary>
    /// Writes the current and required values on an icon, styles it by whether the horse falls
    /// short, and raises _eventUpgradeMaxState along the way.
    /// </summary>
    private void SetIconStatus(GameObject icon, float userAttr, float reqAttr, string attrName = "")
    {
        string userAttrString = "0";
        // The # format drops zero, so a requirement of 0 shows empty and 42.6 shows 43; the horse
        // value falls back to 0 when it isn't positive.
        string reqAttrString = reqAttr.ToString("#");
        if (userAttr > 0)
        {
            userAttrString = userAttr.ToString("#");
        }

        ReqIconScript script = icon.GetComponent<ReqIconScript>();
        icon.SetActive(true);

        if (script != null)
        {
            script.SetData(userAttrString, attrName, reqAttrString);

            // Equal values count as met. With lockedreqs a shortfall is REQUIRED and always wins.
            // Otherwise it only lifts NORMAL to RECOMMENDED, so one required icon keeps the error
            // sprite however many others are only recommended.
            if (userAttr < reqAttr)
            {
                if (UserDataManager.Instance._activeMission.lockedreqs)
                {
                    script.SetRequired();
                    _eventUpgradeMaxState = UpgradeState.REQUIRED;
                }
                else
                {
                    script.SetRecommended();
                    if (_eventUpgradeMaxState == UpgradeState.NORMAL)
                    {
                        _eventUpgradeMaxState = UpgradeState.RECOMMENDED;
                    }
                }
            }
            else
            {
                script.SetNormal();
            }
        }
    }

    /// <summary>
    /// Looks for the best affordable upgrade for the first unmet requirement of the viewed region's
    /// seasonal mission, checking speed first. It prompts once if upgrade prompts are allowed and
    /// that tier's horse is adult.
    /// </summary>
    private void CheckForAvailableUpgrades()
    {
        Upgrade bestUpgradePrompt = null;

        UserDataManager userDataManager = UserDataManager.Instance;
        UpgradeManager upgradeManager = UpgradeManager.Instance;
        Horse activeHoarse = UserHorseManager.GetActiveHorse();

        // If one of the attributes doesn't meet the requirement, look for an affordable upgrade
        // for that attribute
        if (userDataManager != null
        && upgradeManager != null
        && this.gameObject != null
        && this != null
        )
        {
            Mission mission = RegionDataManager.Instance.GetCurSeasonalMission(RegionDataManager.Instance.CUR_VIEWING_REGION);
            // Don't suggest any upgrades while another timed one is being applied
            if (mission != null && !TimedUpgradeManager.Instance.AreAnyUpgradesInProgress())
            {
                // No upgrade is searched while a timed upgrade is running, so bestUpgradePrompt
                // stays null and nothing is prompted.
                Upgrade foundUpgrade = null;
                if (mission.req_attr1 > activeHoarse.attr1)
                {
                    foundUpgrade = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Speed");
                }
                else if (mission.req_attr2 > activeHoarse.attr2)
                {
                    foundUpgrade = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Acceleration");
                }
                else if (mission.req_attr3 > activeHoarse.attr3)
                {
                    foundUpgrade = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Stamina");
                }
                else if (mission.req_attr4 > activeHoarse.attr4)
                {
                    foundUpgrade = UpgradeManager.Instance.GetBestAffordableUpgradeForAttribute("Finish");
                }

                if (foundUpgrade != null)
                {
                    bestUpgradePrompt = foundUpgrade;
                }
            }

            // Only prompt when the horse for this tier is fully grown
            Horse curHorse = UserHorseManager.GetHorseByTier(RegionDataManager.Instance.CUR_VIEWING_REGION);
            
            // ALLOW_UPGRADE_PROMPTS is cleared before prompting, so one prompt shows until the
            // flag is set true again.
            if (bestUpgradePrompt != null
            && Helpers.instance.ALLOW_UPGRADE_PROMPTS
            && curHorse != null
            && curHorse.lifeStage == Horse.LifeStage.ADULT
            )
            {
                Helpers.instance.ALLOW_UPGRADE_PROMPTS = false;
                PromptToBuyUpgrade(bestUpgradePrompt);
            }
        }
    }

    /// <summary>
    /// Stores the upgrade name as the deep link and shows a popup whose GO NOW button opens the
    /// upgrades screen through OnGoToUpgrade.
    /// </summary>
    private void PromptToBuyUpgrade(Upgrade upgrade)
    {
        // Make sure the world is still solid
        if (this.gameObject
        && this
        && upgrade != null
        && upgrade.name != string.Empty
        && Helpers.instance != null
        )
        {
            Helpers.instance._upgradeDeepLink = upgrade.name;

            PopupButton btn = new PopupButton("GO NOW", gameObject, "OnGoToUpgrade");
            if (ScreenManager.Instance != null)
            {
                string upgradeName = upgrade.name;
                LocalizedString str = iLoc.T("upgradeAvailablePrompt", new iLocHash("upgrade", iLoc.T(upgradeName)));
                ScreenManager.Instance.CreateFTUEPopup("UPGRADE NOW", str, btn, true, false);
            }
        }
    }

    private void OnGoToUpgrade()
    {
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_UPGRADES, ScreenTweens.TWEEN_UP);
    }

    /// <summary>
    /// Each call reaches at most one branch, chosen by fixed priority. Region-defeated news comes
    /// first, then the tier popups (foal, no horse, new tier, championship, empty energy, invite,
    /// rating), and last an upgrade suggestion. Seen markers and queued flags are updated as popups
    /// show, so each one appears once.
    /// </summary>
    private void DoPopupChecks(bool isDebug = false)
    {
        Horse curHorse = UserHorseManager.GetHorseByTier(RegionDataManager.Instance.CUR_VIEWING_REGION);
            
        if (RegionDataManager.Instance.IsRegionDefeated(RegionDataManager.Instance.CUR_VIEWING_REGION)
        && !RegionDataManager.Instance.HasSeenRegionDefeatedPopup(RegionDataManager.Instance.CUR_VIEWING_REGION)
        )
        {
            // When the viewed region equals MAX_REGIONS the last region is done, so the
            // game-complete popup replaces the next-region one.
            if (RegionDataManager.Instance.CUR_VIEWING_REGION != RegionDataManager.Instance.MAX_REGIONS)
            {
                PopupButton btn = new PopupButton("LET'S GO!", gameObject, "OnNewRegionUnlocked");
                LocalizedString header = iLoc.T("tutRegionDefeatedTitle");
                LocalizedString body = iLoc.T("tutRegionDefeatedBody");
                ScreenManager.Instance.CreateFTUEPopup(header, body, btn, false, false);
            }
            // We just finished the game!!
            else
            {
                PopupButton btn = new PopupButton("OKAY!", gameObject, null);
                LocalizedString header = iLoc.T("tutGameDefeatedTitle");
                LocalizedString body = iLoc.T("tutGameDefeatedBody");
                ScreenManager.Instance.CreateFTUEPopup(header, body, btn, false, false);
            }
            // Marked seen after either popup so it doesn't repeat for this region.
            RegionDataManager.Instance.SetHasSeenRegionDefeatedPopup(RegionDataManager.Instance.CUR_VIEWING_REGION);
        }
        // Don't show these popups until the player breeds their first foal into the next track
        else if (!FTUEManager.Instance.CheckToShowBreeding()
        && FTUEManager.Instance.IsFtueDone())	// Don't want to trigger this popup if tutorial is all cancelled
        {
            // IF last region is loecked they mustn't have access to the breeding center
            if (!RegionDataManager.Instance.GetIsRegionLocked(RegionDataManager.Instance.CUR_VIEWING_REGION))
            {           
                // The horse's life stage picks the redirect: a foal goes to training and no horse
                // goes to breeding; an adult falls through to the later checks.
                if (curHorse.lifeStage == Horse.LifeStage.FOAL)
                {
                    // Bring to training if foal is training
                    LocalizedString header = iLoc.T("lblFoalNotReady");
                    LocalizedString body = iLoc.T("lblFoalNotReadyYet");
                    PopupButton btn = new PopupButton("OKAY!", gameObject, "OnGoToFoalTraining");
                    ScreenManager.Instance.CreateFTUEPopup(header, body, btn, true, false);
                }
                else if (curHorse.lifeStage == Horse.LifeStage.NONE)
                {
                    // Bring to breeding if you don't have a horse
                    LocalizedString header = iLoc.T("lblFoalNewHorseNeeded");
                    LocalizedString body = iLoc.T("lblNoHorseInTier", new iLocHash("tier", RegionDataManager.Instance.CUR_VIEWING_REGION.ToString()));
                    PopupButton btn = new PopupButton("OKAY!", gameObject, "OnGoToBreeding");
                    ScreenManager.Instance.CreateFTUEPopup(header, body, btn, true, false);
                }
                else if (curHorse.lifeStage == Horse.LifeStage.ADULT)
                {
                    // Show these popups if we're in the live event area (when we've gone to a new tier)
                    if (RegionDataManager.Instance.CUR_VIEWING_REGION > 1
                    && !RegionDataManager.Instance.HasSeenBreedingPopupInRegion(RegionDataManager.Instance.CUR_VIEWING_REGION))
                    {
                        // Congrats - this is your first time breeding
                        LocalizedString header = iLoc.T("lblFoalNewTier");
                        LocalizedString body = iLoc.T("lblHorseReadyNewTier", new iLocHash("horse", curHorse.name));
                        PopupButton btn = new PopupButton("OKAY!", gameObject, null);
                        ScreenManager.Instance.CreateFTUEPopup(header, body, btn, true, false);
                        RegionDataManager.Instance.SetHasSeenRegionBreedingPopup(RegionDataManager.Instance.CUR_VIEWING_REGION);
                    }
                    // Championship unlock for previous region
                    else if (RegionDataManager.Instance.IsChampionshipUnlockedInRegion(RegionDataManager.Instance.CUR_VIEWING_REGION)
                    && !RegionDataManager.Instance.HasSeenChampionshipUnlockedPopup(RegionDataManager.Instance.CUR_VIEWING_REGION))
                    {
                        LocalizedString header = iLoc.T("CHAMPIONSHIP SERIES");
                        LocalizedString body = iLoc.T("championshipUnlocked");
                        PopupButton btn = new PopupButton("OKAY!", gameObject, null);
                        ScreenManager.Instance.CreateFTUEPopup(header, body, btn, true, false);
                        RegionDataManager.Instance.SetHasSeenChampionshipUnlockedPopup(RegionDataManager.Instance.CUR_VIEWING_REGION);
                    }
                    // Once you have no energy, show a refill or free energy offer
                    else if (UserDataManager.Instance != null && UserDataManager.Instance.userData.energy == 0)
                    {
                        // With zero energy, the first-time grant comes first, then the targeted
                        // bundle while it is available, and otherwise the general energy popup.
                        if (!UserDataManager.Instance.userData.firstTimeEnergyGrant)
                        {
                            HUDScript.Instance.ShowFirstTimeEnergyRefill();
                        }
                        else if (UserDataManager.Instance.userData.isFirstTimeEnergyBundleAvailable)
                        {
                            ScreenManager.Instance.ShowTargetedEnergyOfferScreen();
                        }
                        else
                        {
                            HUDScript.Instance.ShowEnergyPoppit();
                        }
                    }
                    else if (Helpers.instance.QUEUE_INVITE_FRIENDS && FacebookManager.Instance.IsLoggedIn())
                    {
                        // Queued flags are cleared when consumed, so the invite and rate popups
                        // fire once each time they are queued.
                        Helpers.instance.QUEUE_INVITE_FRIENDS = false;
                        // Ask them to give people freebies
                        FTUEManager.Instance.ShowInviteFriendsPopup();
                    }
                    else if (Helpers.instance.QUEUE_RATE_POPUP)
                    {
                        Helpers.instance.QUEUE_RATE_POPUP = false;
                        FTUEManager.Instance.ShowRateUsPopup();                        
                    }
                    else
                    {
                        CheckForAvailableUpgrades();
                    }
                }
            }
        }
        // If we can afford an upgrade and we don't have the tutorial stuff above up, then prompt the attribute upgrade funnel
        else if (!RegionDataManager.Instance.GetIsRegionLocked(RegionDataManager.Instance.CUR_VIEWING_REGION))
        {
            // Reached when the breeding tutorial is still due or the tutorial isn't done; upgrade
            // suggestions still run for an unlocked region.
            CheckForAvailableUpgrades();
        }
    }

    /// <summary>
    /// Returns true and sets upgrade when an available upgrade for the attribute costs more cash
    /// than the player has; cash is widened to long for the comparison. Otherwise it returns false
    /// with upgrade null.
    /// </summary>
    private bool IsStuckOnUpgrade(string attr, out Upgrade upgrade)
    {
        bool foundIssue = false;

        Upgrade bestUpgrade = UpgradeManager.Instance.GetAnyAvailableUpgradeForAttribute(attr);
        upgrade = null;

        if (bestUpgrade != null && (long)UserDataManager.Instance.userData.cash < bestUpgrade.cost_cash)
        {
            foundIssue = true;
            upgrade = bestUpgrade;
        }
        return foundIssue;
    }

    /// <summary>
    /// Target of the foal-not-ready popup button in DoPopupChecks, which passes the method name as
    /// a string.
    /// </summary>
    public void OnGoToFoalTraining()
    {      
        // Go to foal training
        ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_FOALTRAINING, ScreenTweens.TWEEN_LEFT);
    }

    /// <summary>
    /// Target of the no-horse popup button in DoPopupChecks, passed by name like the others.
    /// </summary>
    public void OnGoToBreeding()
    {
		ScreenManager.Instance.ShowHorseBreedingScreen();
    }

    /// <summary>
    /// Refreshes the expiry countdown in the stage-one title once per second rather than every
    /// frame; the remaining time is truncated to whole seconds.
    /// </summary>
    public void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed >= 1f)
        {
            _elapsed = 0f;

            string timeString = UIUtils.GetLongerTimeStringFromSecs((int)TimedSeasonManager.TimeRemainingUntilEventExpiration().TotalSeconds);
            ScreenOneTitle.text = iLoc.T("lblLiveEventHeaderInfo", new iLocHash("time", timeString));
        }
    }

    /// <summary>
    /// Moves into stage two for a track. It gathers the other two buttons and, if input is allowed
    /// and the track is neither locked nor complete, punches the button. The punch callback then
    /// selects the mission, moves the button to LiveEventPosition2 and hides the others.
    /// </summary>
    private void OnAnyLiveEventButtonClicked(LiveEventCategoryButton button, bool instant = false)
    {
        // Sized for the two buttons other than the clicked one, filled in button order.
        GameObject[] OtherButtons = new GameObject[2];
        int i = 0;
        if (button != LiveEventButton01)
        {
            OtherButtons[i] = LiveEventButton01.gameObject;
            i++;
        }
        if (button != LiveEventButton02)
        {
            OtherButtons[i] = LiveEventButton02.gameObject;
            i++;
        }
        if (button != LiveEventButton03)
        {
            OtherButtons[i] = LiveEventButton03.gameObject;
            i++;
        }
		
        // Locked or complete tracks ignore the tap, so only the active track can open stage two.
        if (_allowInput && !button.GetIsLocked() && !button.GetIsComplete())
        {
            _allowInput = false;
            AudioManager.instance.PlayButtonSound();

            float instaRate = 0.3f;
            if (instant)
            {
                instaRate = 0.01f;
            }

            // Everything after the punch happens in its completion callback, which also unlocks
            // input before SelectActiveMission runs.
            UIUtils.PunchScale(button.gameObject, new Vector3(0.15f, 0.15f, 0.15f), instaRate, () =>
            {
                _allowInput = true;
				
                SelectActiveMission(instant);
                button.SetStageTwoButton(instant);
                if (instant)
                {
                    button.transform.position = LiveEventPosition2.transform.position;
                }
                else
                {
                    // The 0.1 s delay lets the stage-two transitions begin before the button
                    // slides over.
                    button.transform.DOMove(LiveEventPosition2.transform.position, 0.5f).SetDelay(0.1f);
                }
                foreach (var btn in OtherButtons)
                {
                    if (instant)
                    {
                        btn.SetActive(false);
                    }
                    else
                    {
                        ScreenManager.Instance.CustomTransitionItemDown(btn);
                    }
                }
            }
            );
        }
    }

    /// <summary>
    /// The per-button click handlers share OnAnyLiveEventButtonClicked with the animated path.
    /// </summary>
    private void OnLiveEventButton01Clicked()
    {
        OnAnyLiveEventButtonClicked(LiveEventButton01);
    }
    
    private void OnLiveEventButton02Clicked()
    {
        OnAnyLiveEventButtonClicked(LiveEventButton02);
    }
    
    private void OnLiveEventButton03Clicked()
    {
        OnAnyLiveEventButtonClicked(LiveEventButton03);
    }
    
    /// <summary>
    /// The overview tap reopens the same intro popup that shows automatically on race 1.
    /// </summary>
    private void OnOverviewClicked(GameObject btn)
    {
        if (_allowInput)
        {
            _allowInput = false;
            AudioManager.instance.PlayButtonSound();

            UIUtils.PunchScale(btn, new Vector3(0.15f, 0.15f, 0.15f), 0.3f, () =>
            {
                _allowInput = true;
                ScreenManager.Instance.ShowLiveEventOverviewPopup();
            }
            );
        }
    }

    private void OnUpgradesClicked(GameObject btn)
    {
        if (_allowInput)
        {
            _allowInput = false;
            AudioManager.instance.PlayButtonSound();

            UIUtils.PunchScale(btn, new Vector3(0.15f, 0.15f, 0.15f), 0.3f, () =>
            {
                _allowInput = true;
                ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_UPGRADES, ScreenTweens.TWEEN_NONE);
            }
            );
            // The stage-one elements slide out at once while the punch runs; the screen change
            // waits for the punch callback.
            TransitionScreenOut();
        }
    }

    /// <summary>
    /// Swaps the active mission for the viewed region's seasonal training mission and runs the same
    /// checks as play; unlike the other taps, it doesn't test _allowInput.
    /// </summary>
    private void OnGrindClicked(GameObject btn)
    {
        UserDataManager.Instance._activeMission = RegionDataManager.Instance.GetCurSeasonalTrainingMission(RegionDataManager.Instance.CUR_VIEWING_REGION);            
        TryActiveMission();
        TransitionScreenOut();
    }
}
