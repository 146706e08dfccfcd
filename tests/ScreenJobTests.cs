/*
 * Drives the loading, stable, major-race-intro and winner's-circle screens and the attribute bar
 * through the engine loop. WinMajors completes the current major of region 1 a given number of
 * times, which moves on which major is current. Each test then sets an active mission, opens a
 * screen, and follows scene loads and InGameFlowManager states.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ScreenJobTests : EngineTest
{
	static UserDataManager Data { get { return UserDataManager.Instance; } }
	static RegionDataManager Regions { get { return RegionDataManager.Instance; } }
	static string Text(GameObject root, string child) { return root.transform.Find(child).GetComponent<UILabel>().text; }

	void WinMajors(int count)
	{
		// Each pass makes the current major of region 1 active and completes it, so the next
		// GetCurMajorMission returns the following major.
		for (int i = 0; i < count; i++) { Data._activeMission = Regions.GetCurMajorMission(1); Data.CompleteActiveMission(); }
	}

	[Fact]
	public void LoadingScreenShowsATipLoadsTheRaceAndFadesIntoIt()
	{
		Boot();
		Data._activeMission = Regions.GetCurAmateurMission(1);
		// SCENE_TO_LOAD tells the loading screen which scene to load, and it is cleared once
		// loading completes.
		Helpers.instance.SCENE_TO_LOAD = "Gameplay";
		bool loaded = false;
		LoadingScreenScript.OnLoadComplete += () => loaded = true;
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LOADING);
		var screen = ScreenManager.Instance.CurrentScreen;
		Assert.Equal("TIP", Text(screen, "TitleLabel"));
		Assert.Equal("Upgrade your horse to meet each race's requirements.", Text(screen, "TipLabel"));
		Assert.NotNull(screen.transform.Find("loading01(Clone)"));
		// Showing a tip moves the stored tip index on, and from a fresh boot it reads 2
		// afterwards.
		Assert.Equal(2, PlayerPrefs.GetInt(PlayerPrefKeys.LoadingTipIndex));

		// Loading must finish within 3 seconds of loop time.
		Assert.True(EngineLoop.RunUntil(() => loaded, 3f));
		Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
		Assert.True(Helpers.instance.IsInRace);
		Assert.Equal(string.Empty, Helpers.instance.SCENE_TO_LOAD);
		EngineLoop.Run(0.6f);
		// 0.6 seconds after loading, the loading panel is disabled and the race is in countdown.
		Assert.False(screen.GetComponent<UIPanel>().enabled);
		Assert.Equal(InGameFlowManager.FlowState.Countdown, InGameFlowManager.Instance.State);
	}

	[Fact]
	public void TheFifthMajorLoadsTheWinnersCircleFirstAndOpensWithItsIntro()
	{
		Boot();
		// Four wins make the fifth major current. For that major, the WinnersCircle scene is the
		// one active after loading.
		WinMajors(4);
		Data._activeMission = Regions.GetCurMajorMission(1);
		Helpers.instance.SCENE_TO_LOAD = "Gameplay";
		PlayerPrefs.SetInt(PlayerPrefKeys.LoadingTipIndex, 3);
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LOADING);
		// The tip index still moves on by exactly one from the preset 3.
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefKeys.LoadingTipIndex) - 3);
		EngineLoop.Run(3f);
		Assert.Equal("WinnersCircle", SceneManager.GetActiveScene().name);
		Assert.NotNull(Object.FindObjectOfType<WinnersCircleHelper>());
		// With the WinnersCircle loaded, the flow starts at Intro and shows the major race intro
		// screen.
		Assert.Equal(InGameFlowManager.FlowState.Intro, InGameFlowManager.Instance.State);
		Assert.Equal(Screens.SCREEN_MAJORRACEINTRO, ScreenManager.Instance.CurrentScreen.name);
	}

	[Fact]
	public void BarnOpensBreedingOnlyForAnAdultWithABabyNextTier()
	{
		Boot();
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MYSTABLE);
		EngineLoop.Step();
		var barn = ScreenManager.Instance.CurrentScreen;
		Assert.Equal("Horse 1", Text(barn, "CurHorseLabel"));
		GameObject.Find("BtnBreeding").SendMessage("OnClick");
		// At boot a tier 2 horse is already bred, so breeding is refused with this message.
		Assert.Equal("Breeding is not available. You have already bred a tier 2 horse.", Text(GameObject.Find("FTUEPopup"), "Body"));
		GameObject.Find("OKAY").SendMessage("OnClick");

		// A baby at tier 2 no longer blocks breeding, but a foal as the active horse does, since
		// an adult tier 1 horse is needed.
		UserHorseManager.GetHorseByTier(2).lifeStage = Horse.LifeStage.BABY;
		UserHorseManager.GetActiveHorse().lifeStage = Horse.LifeStage.FOAL;
		GameObject.Find("BtnBreeding").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.EndsWith("You need an adult tier 1 horse.", Text(GameObject.Find("FTUEPopup"), "Body"));
		GameObject.Find("OKAY").SendMessage("OnClick");

		// With an adult active horse and a baby at the next tier, breeding opens.
		UserHorseManager.GetActiveHorse().lifeStage = Horse.LifeStage.ADULT;
		GameObject.Find("BtnBreeding").SendMessage("OnClick");
		EngineLoop.Run(0.5f);
		Assert.Equal(Screens.SCREEN_HORSEBREEDING, ScreenManager.Instance.CurrentScreen.name);

		// GoBack returns to the stable within the call.
		ScreenManager.Instance.GoBack();
		Assert.Equal(Screens.SCREEN_MYSTABLE, ScreenManager.Instance.CurrentScreen.name);
		EngineLoop.Step();
		GameObject.Find("BtnUpgrades").SendMessage("OnClick");
		EngineLoop.Run(0.5f);
		Assert.Equal(Screens.SCREEN_UPGRADES, ScreenManager.Instance.CurrentScreen.name);

		// In region 10, breeding is refused as the end of the game.
		Regions.ChangeCurRegion(10);
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MYSTABLE);
		EngineLoop.Step();
		GameObject.Find("BtnBreeding").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.EndsWith("No new horses available at the end of the game.", Text(GameObject.Find("FTUEPopup"), "Body"));
	}

	[Fact]
	public void MajorRaceIntroShowsTheRaceAndItsPrizeOrBadgeThenCountsDown()
	{
		Boot();
		// After two wins the third major is shown, and its reward is formatted with a thousands
		// separator.
		WinMajors(2);
		Data._activeMission = Regions.GetCurMajorMission(1);
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAJORRACEINTRO);
		var intro = ScreenManager.Instance.CurrentScreen;
		EngineLoop.Run(1.7f);
		Assert.Equal("THE USA GUINEAS", Text(intro, "RaceLabel"));
		Assert.Equal("8,000", Text(intro, "RewardContainer/RaceRewardLabel"));
		// After 1.7 seconds the race label has slid to x -20 and the separator has reached full
		// width, checked to 1 and 2 decimal places.
		Assert.Equal(-20f, intro.transform.Find("RaceLabel").localPosition.x, 1);
		Assert.Equal(1f, intro.transform.Find("LineSeparator").localScale.x, 2);
		GameObject.Find("TapToContinue").SendMessage("OnClick");
		// Tapping continue starts the countdown and plays the bugle. About three seconds later,
		// racing begins.
		Assert.Equal(InGameFlowManager.FlowState.Countdown, InGameFlowManager.Instance.State);
		Assert.Equal("bugle", AudioManager.instance.LastEffect);
		EngineLoop.Run(3.1f);
		Assert.Equal(InGameFlowManager.FlowState.Racing, InGameFlowManager.Instance.State);

		// For a seasonal mission at index 25, the intro hides the reward and shows the season
		// badge instead.
		Regions.ChangeCurViewingRegion(101);
		Data._activeMission = Regions.GetCurSeasonalMission(101);
		Data._activeMission.idx = 25;
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAJORRACEINTRO);
		intro = ScreenManager.Instance.CurrentScreen;
		EngineLoop.Step();
		Assert.Equal("THE SPRING WHIP CHAMPIONSHIP", Text(intro, "RaceLabel"));
		Assert.False(intro.transform.Find("RewardContainer").gameObject.activeSelf);
		Assert.Equal("seasonBadgeWhip", intro.transform.Find("SpecialSprite").GetComponent<UISprite>().spriteName);
		Assert.True(intro.transform.Find("SpecialSprite").gameObject.activeSelf);
	}

	[Fact]
	public void WinnersCircleStagesTheHorseWithTheRacesFlowersBlanketTrophyAndConfetti()
	{
		Boot();
		SceneManager.LoadScene("WinnersCircle", LoadSceneMode.Additive);
		var circle = Object.FindObjectOfType<WinnersCircleHelper>();
		// The stage stays hidden until a horse is put in.
		Assert.False(circle.Container.activeSelf);
		Data._activeMission = Regions.GetCurSeasonalMission(101);
		AudioManager.instance.PlayBackgroundMusic();
		// Putting the horse in shows the stage, starts the crowd sound and stops the background
		// music.
		circle.PutUserHorseInWinnersCircle(UserHorseManager.GetActiveHorse());

		Assert.True(circle.Container.activeSelf);
		Assert.True(circle.WinnerCrowdSound.isPlaying);
		Assert.False(AudioManager.instance.Music.isPlaying);
		var horse = circle.UserHorseLocator.GetChild(0);
		Assert.Equal(LayerMask.NameToLayer("WinnersCircle"), horse.gameObject.layer);
		// The placed horse is moved to the WinnersCircle layer and its particles are off.
		Assert.False(horse.Find("HorseParticles").gameObject.activeSelf);
		Assert.Same(ScreenManager.Instance.GameRenderTexture.mainTexture, circle.VideoBoards[1].material.mainTexture);
		// For this seasonal mission the flowers and blanket use roses, the trophy is the whip
		// trophy and the confetti is red.
		Assert.Equal("rosesbase", circle.FlowerBottomLayer.material.mainTexture.name);
		Assert.Equal("roses", GameObject.Find("BlanketMesh").GetComponent<Renderer>().material.mainTexture.name);
		Assert.StartsWith("Trophy_Whip_Prefab", circle.TrophyParent.GetChild(0).name);
		Assert.Equal(circle.RedColor, circle.Confetti.startColor);

		// Destroying the helper stops the crowd and resumes the music by the next step.
		Object.Destroy(circle.gameObject);
		EngineLoop.Step();
		Assert.False(circle.WinnerCrowdSound.isPlaying);
		Assert.True(AudioManager.instance.Music.isPlaying);
	}

	[Fact]
	public void AttributeBarFillsToTheValueAndShowsTheGain()
	{
		Boot();
		var bar = OpenTestView("AttributeBar").GetComponent<AttributeBarComponent>();
		bar.SetData(100f, 150f, 200f, "SPEED", 0f, 200f);
		// With these values the bar later reads a gain of (+50) and a value of 150, and its max
		// marker sits at y 100, shown only after Animate.
		Assert.False(bar.MaxContainer.activeSelf);
		bar.Animate();
		EngineLoop.Run(1.1f);
		Assert.Equal("(+50)", bar.AttribGain.text);
		Assert.Equal("150", bar.AttribValue.text);
		Assert.True(bar.MaxContainer.activeSelf);
		Assert.Equal(100f, bar.Max.transform.localPosition.y);
		// The fill height reaches 76 within 4 seconds and stays there.
		Assert.True(EngineLoop.RunUntil(() => bar.FillBar.height == 76, 4f));
		EngineLoop.Run(0.5f);
		Assert.Equal(76, bar.FillBar.height);
	}
}
