/*
 * Plays the tutorial, difficulty and prompt rules through a booted game, reading popup labels and
 * user fields after each tap or screen change. Returning to the map screen is what moves the
 * tutorial on to its next phase, so the order of the map visits and taps matters. Every popup is
 * closed by tapping a named button.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : EngineTest
{
	static User Player { get { return UserDataManager.Instance.userData; } }
	static FTUEManager Ftue { get { return FTUEManager.Instance; } }
	static string Title { get { return GameObject.Find("FTUEPopup/Title").GetComponent<UILabel>().text; } }
	static void Tap(string name) { GameObject.Find(name).SendMessage("OnClick"); }

	static void ToMap()
	{
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAP);
		EngineLoop.Step();
	}

	[Fact]
	public void TutorialRunsItsPhasesFromTheMenuAndTheMapReturns()
	{
		// Boot(false) starts in a state where the WELCOME tutorial popup appears after one step.
		Boot(false);
		EngineLoop.Step();
		Assert.Equal("WELCOME", Title);
		Tap("OKAY");
		// Closing the welcome popup starts phase 1 as an "ftue" mission and heads to the loading
		// screen for the Gameplay scene, with the HUD, whip and barn buttons off and the CPU
		// attribute limit at -8.
		Assert.Equal(1, Player.ftuePhaseIndex);
		Assert.Equal("ftue", UserDataManager.Instance._activeMission.type);
		Assert.Equal("Gameplay", Helpers.instance.SCENE_TO_LOAD);
		Assert.Equal(Screens.SCREEN_LOADING, ScreenManager.Instance.CurrentScreen.name);
		Assert.False(HUDScript.Instance.gameObject.activeSelf);
		Assert.False(Ftue.IsWhipButtonActive());
		Assert.False(Ftue.IsBarnButtonActive());
		Assert.Equal(-8f, Ftue.CpuHorseMaxAttrib(null));

		// Each map visit shows the popup of the next phase: NICE RACE at phase 2, then WELL DONE,
		// which leads to the triple crown intro and switches the barn button on.
		ToMap();
		Assert.Equal("NICE RACE!", Title);
		Assert.Equal(2, Player.ftuePhaseIndex);
		Tap("OKAY");
		ToMap();
		Assert.Equal("WELL DONE!", Title);
		Tap("OKAY");
		Assert.Equal(Screens.SCREEN_TRIPLECROWNINTRO, ScreenManager.Instance.CurrentScreen.name);
		Assert.True(Ftue.IsBarnButtonActive());
		Assert.False(Ftue.IsRegionSelectorActive());

		// With Facebook not initialized, the last phase ends the tutorial and switches on the
		// region selector; a further map visit shows no tutorial popup.
		FacebookManager.Instance.IsInitialized = false;
		ToMap();
		Assert.Equal("You are ready to race on your own!", GameObject.Find("FTUEPopup/Body").GetComponent<UILabel>().text);
		Assert.True(Ftue.IsFtueDone());
		Tap("OKAY");
		Assert.True(Ftue.IsRegionSelectorActive());
		ToMap();
		Assert.Null(GameObject.Find("FTUEPopup"));
	}

	[Fact]
	public void DifficultyFollowsWinsAndLosses()
	{
		Boot();
		// Two wins give a streak of 2 and a fudge of 4, and a call with no argument adds 1 more,
		// to 5; outside the tutorial the CPU attribute limit follows that fudge.
		Ftue.BumpDynamicDifficulty(true);
		Ftue.BumpDynamicDifficulty(true);
		Assert.Equal(2, Player.winStreak);
		Assert.Equal(4f, Player.dynamicDifficultyFudge);
		Ftue.BumpDynamicDifficulty();
		Assert.Equal(5f, Player.dynamicDifficultyFudge);
		Assert.Equal(5f, Ftue.CpuHorseMaxAttrib(null));
		// The first reset sets the fudge to 0 and the streak to -1; a second one takes both to -2.
		Ftue.ResetDynamicDifficulty(true);
		Assert.Equal(0f, Player.dynamicDifficultyFudge);
		Assert.Equal(-1, Player.winStreak);
		Ftue.ResetDynamicDifficulty(true);
		Assert.Equal(-2f, Player.dynamicDifficultyFudge);
		Assert.Equal(-2, Player.winStreak);
	}

	[Fact]
	public void RatingBreedingInviteAndWhipPromptsFollowTheirRules()
	{
		// A user in the facebook section lets AttemptLogin succeed.
		StandIn.StandInSettings.Section("facebook")["user"] = Newtonsoft.Json.Linq.JObject.Parse("{\"id\": \"1001\"}");
		Boot();
		Ftue.ShowRateUsPopup();
		Tap("SEND FEEDBACK");
		EngineLoop.Step();
		// SEND FEEDBACK opens a mail link with a feedback subject and RATE 5 STARS opens the store
		// page; after that, the rate popup is not shown again.
		Assert.StartsWith("mailto:support@game.example?subject=Photo%20Finish%20Feedback&body=", Application.OpenedUrls.Last());
		Ftue.ShowRateUsPopup();
		Tap("RATE 5 STARS");
		EngineLoop.Step();
		Assert.Equal("market://details?id=com.jalvenex.derbyking", Application.OpenedUrls.Last());
		Ftue.ShowRateUsPopup();
		Assert.Null(GameObject.Find("Popup"));

		// The invite popup shows only after login, and YES blocks input while the invite runs.
		Ftue.ShowInviteFriendsPopup();
		Assert.Null(GameObject.Find("FTUEPopup"));
		FacebookManager.Instance.AttemptLogin();
		EngineLoop.Run(0.5f);
		Ftue.ShowInviteFriendsPopup();
		Assert.Equal("INVITE FRIENDS", Title);
		Tap("YES!");
		Assert.True(InputThief.Instance.IsActive);
		EngineLoop.Run(0.5f);

		var regions = RegionDataManager.Instance;
		// Ten major missions and one amateur mission are completed first; then breeding is offered
		// at 8 total missions but not at 7, and only once.
		for (int i = 0; i < 10; i++) { UserDataManager.Instance._activeMission = regions.GetCurMajorMission(1); UserDataManager.Instance.CompleteActiveMission(); }
		UserDataManager.Instance._activeMission = regions.GetCurAmateurMission(1);
		UserDataManager.Instance.CompleteActiveMission();
		Player.totalMissions = 7;
		Assert.False(Ftue.CheckToShowBreeding());
		Player.totalMissions = 8;
		Assert.True(Ftue.CheckToShowBreeding());
		Assert.False(Ftue.CheckToShowBreeding());
		Tap("OKAY");
		Assert.Equal(Screens.SCREEN_HORSEBREEDING, ScreenManager.Instance.CurrentScreen.name);

		// The whip timer is 2 at first, 1.5 in region 4 and 1.75 in region 101.
		Assert.Equal(2f, Ftue.GetWhipTimerPerRegion());
		regions.ChangeCurRegion(4);
		Assert.Equal(1.5f, Ftue.GetWhipTimerPerRegion());
		regions.ChangeCurRegion(101);
		Assert.Equal(1.75f, Ftue.GetWhipTimerPerRegion());
	}
}
