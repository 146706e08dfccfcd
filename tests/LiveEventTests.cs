/*
 * Walks the live event screen through its UI: the track buttons, the event pane, the checks made
 * on Play, and the mystery boxes. OpenTrack restarts the game and gives the player an adult tier
 * 101 horse. It then wins some seasonal races, can mark every mystery-box race as claimed, opens
 * the screen and taps a track. Taps send OnClick to objects found by name, and EngineLoop.Run
 * gives transitions time to finish.
 */
using System.Linq;
using StandIn.Android;
using UnityEngine;
using Xunit;

public class LiveEventTests : EngineTest
{
	static User Player { get { return UserDataManager.Instance.userData; } }
	static GameObject Find(string path) { return GameObject.Find(path); }
	static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }
	static void Tap(string name) { Find(name).SendMessage("OnClick"); }

	static void Win(int races)
	{
		// Each win completes the current seasonal mission of region 101.
		for (int i = 0; i < races; i++) { UserDataManager.Instance._activeMission = RegionDataManager.Instance.GetCurSeasonalMission(101); UserDataManager.Instance.CompleteActiveMission(); }
	}

	/// <summary>A player with a grown season horse opens the live event and picks the current track.</summary>
	void OpenTrack(int wonRaces = 0, bool pick = true, bool boxesClaimed = true)
	{
		// Restart rather than Boot lets a test call OpenTrack again.
		Restart();
		UserHorseManager.GetHorseByTier(101).lifeStage = Horse.LifeStage.ADULT;
		// Marking the breeding popup seen keeps the new-tier popup from opening over the screen.
		RegionDataManager.Instance.SetHasSeenRegionBreedingPopup(101);
		Win(wonRaces);
		// Claiming every box race keeps box popups out of tests that are not about them.
		if (boxesClaimed) Player.claimedLiveEventAwards.AddRange(TimedSeasonManager.GetRaceIndexesWithMysteryBoxes().Select(i => i.ToString()));
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LIVE_EVENT);
		EngineLoop.Run(0.9f);
		if (!pick) return;
		// The first track is tapped below 25 wins and the second from 25 on.
		Tap(wonRaces < 25 ? "LiveEventButton01" : "LiveEventButton02");
		EngineLoop.Run(1f);
	}

	[Fact]
	public void TrackChoiceOpensTheEventPaneAndPlayStartsTheRace()
	{
		OpenTrack(0, false);
		Assert.Equal("1/25", Text("LiveEventButton01/ProgressLabel"));
		Assert.Equal("LOCKED", Text("LiveEventButton02/ProgressLabel"));
		Assert.Equal(0, ScreenManager.Instance.CurrentScreen.transform.Find("ScreenTwo/MeterArea/ProgressMeter").GetComponent<UISprite>().width);
		Assert.NotNull(Find("LiveEventOverviewPopup"));
		Assert.StartsWith("RACE SEASON ENDS IN ", Text("ScreenOneTitle"));
		Tap("LiveEventButton02");
		EngineLoop.Run(0.5f);
		// Tapping the locked track opens no event pane.
		Assert.False(Find("EventInfoPane") != null);

		Tap("LiveEventButton01");
		EngineLoop.Run(1f);
		Assert.Equal("RACE 1 OF 25", Text("EventDescriptionLabel"));
		Assert.Equal("REWARD:  2,100", Text("EventRewardAmountLabel"));
		Assert.Equal("iconCash", Find("CurrencyIconSprite").GetComponent<UISprite>().spriteName);
		Assert.Equal("QUARTER MILE", Text("RaceTypeLabel"));
		Assert.Equal("weatherSunSet", Find("WeatherSprite").GetComponent<UISprite>().spriteName);
		Assert.Equal("HORSE 101  |  TIER 101 THOROUGHBRED", Text("HorseNameLabel"));
		Assert.Equal(4, Find("MysteryBoxPrizeMarkerMountTransform").transform.childCount);
		Assert.True(TimedSeasonManager.InLiveSeasonScreenPhaseTwo);

		Tap("BtnPlay");
		EngineLoop.Run(0.3f);
		// Play takes one energy from 10 and schedules a notification for when the horses are
		// rested.
		Assert.Equal(9, Player.energy);
		Assert.Equal("Notification 1 in 600s: HORSE RACING: Your horses are rested and ready to race!", AndroidDevice.Told.Last(l => l.StartsWith("Notification")));
		EngineLoop.Run(1.6f);
		Assert.Equal(Screens.SCREEN_LOADING, ScreenManager.Instance.CurrentScreen.name);
		Assert.Equal("Gameplay", Helpers.instance.SCENE_TO_LOAD);
	}

	[Fact]
	public void PlayChecksEnergyThenRequiredThenRecommendedAttributes()
	{
		OpenTrack();
		Player.energy = 0;
		Tap("BtnPlay");
		EngineLoop.Run(0.3f);
		Assert.Equal("NOT ENOUGH ENERGY", Text("Popup/Title"));
		Tap("REFILL NOW");
		EngineLoop.Run(0.2f);
		Assert.Equal("Energy refill failed: Payment method declined.", Text("MiniPopup/Body"));
		Tap("OK");
		Player.energy = 10;

		// attr1 at 50 brings a NOT PREPARED warning that still allows play. At 24 wins, attr4 at
		// 120 marks the 4_Finish row as required, which blocks the race and offers upgrades.
		UserHorseManager.GetActiveHorse().attr1 = 50;
		// A frame lets the pane pick up the changed attribute before Play.
		EngineLoop.Step();
		Tap("BtnPlay");
		EngineLoop.Run(0.3f);
		Assert.Equal("NOT PREPARED", Text("Popup/Title"));
		Tap("PLAY ANYWAY");
		EngineLoop.Run(2f);
		Assert.Equal(Screens.SCREEN_LOADING, ScreenManager.Instance.CurrentScreen.name);

		OpenTrack(24);
		UserHorseManager.GetActiveHorse().attr4 = 120;
		Tap("BtnPlay");
		EngineLoop.Run(0.3f);
		Assert.Equal("CAN'T RACE", Text("Popup/Title"));
		Assert.Equal("reqRequired", Find("4_Finish/StatusSprite").GetComponent<UISprite>().spriteName);
		Tap("UPGRADE NOW");
		EngineLoop.Run(0.4f);
		Assert.Equal(Screens.SCREEN_UPGRADES, ScreenManager.Instance.CurrentScreen.name);
	}

	[Fact]
	public void MysteryBoxesAreClaimedOnceAndBackReturnsToTheTracks()
	{
		// Six wins and no claims: the first marker pulses, and Play claims the box for race index
		// 5.
		OpenTrack(6, true, false);
		var marker = Find("MysteryBoxPrizeMarkerMountTransform").transform.GetChild(0);
		Assert.True(marker.Find("Pulse").gameObject.activeSelf);
		int premium = Player.premium; uint cash = Player.cash;
		Tap("BtnPlay");
		EngineLoop.Step();
		Assert.Contains("5", Player.claimedLiveEventAwards);
		Assert.NotNull(Find("MysteryBoxPopup"));
		// A rise in any one of premium, cash or energy passes.
		Assert.True(Player.premium > premium || Player.cash > cash || Player.energy > 10);
		marker = Find("MysteryBoxPrizeMarkerMountTransform").transform.GetChild(0);
		Assert.True(marker.Find("Collected").gameObject.activeSelf);
		Assert.False(marker.Find("Pulse").gameObject.activeSelf);
		// Tapping a collected marker only plays the tick sound and claims nothing more.
		marker.SendMessage("OnClick");
		Assert.Equal("tick", AudioManager.instance.LastEffect);
		Assert.Equal(new[] { "5" }, Player.claimedLiveEventAwards);

		// BtnGrind starts a training mission instead of the seasonal race.
		Tap("BtnGrind");
		Assert.Equal("training", UserDataManager.Instance._activeMission.type);
		EngineLoop.Run(2f);
		Assert.Equal(Screens.SCREEN_LOADING, ScreenManager.Instance.CurrentScreen.name);

		OpenTrack(6);
		// Back leaves the event pane for the track choice, and a second back goes to the main
		// menu.
		ScreenManager.Instance.OnBackButtonPressed();
		EngineLoop.Run(1f);
		Assert.False(TimedSeasonManager.InLiveSeasonScreenPhaseTwo);
		Assert.True(Find("LiveEventButton01") != null && Find("LiveEventButton02") != null);
		ScreenManager.Instance.OnBackButtonPressed();
		Assert.Equal(Screens.SCREEN_MAINMENU, ScreenManager.Instance.CurrentScreen.name);
	}

	[Fact]
	public void ArrivingChecksForTheNewTierPopupAndEmptyEnergy()
	{
		Boot();
		UserHorseManager.GetHorseByTier(101).lifeStage = Horse.LifeStage.ADULT;
		Player.energy = 0;
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LIVE_EVENT);
		EngineLoop.Step();
		// The first visit with the tier's popup unseen shows the new-tier message and marks it
		// seen.
		Assert.Equal("Horse 101 is ready to race in the new tier!", Text("FTUEPopup/Body"));
		Assert.True(RegionDataManager.Instance.HasSeenBreedingPopupInRegion(101));

		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_LIVE_EVENT);
		EngineLoop.Step();
		// A visit with zero energy and no popup due gets the one-time grant of 10.
		Assert.True(Player.firstTimeEnergyGrant);
		Assert.Equal(10, Player.energy);
	}
}
