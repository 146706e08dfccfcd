/*
 * Exercises the main menu through simulated engine frames. Buttons are tapped with
 * SendMessage("OnClick"), time is advanced with EngineLoop so tweens and delays finish, and the
 * current screen's name is compared to Screens constants. RemoteData edits the shipped
 * DynamicData.json and writes it to the text-asset cache, so the next Boot or Restart starts from
 * it as if it had been downloaded. The tests cover the intro animation, boot popups in order,
 * navigation from each button, and the gating of the live event.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Android;
using UnityEngine;
using Xunit;

public class MainMenuTests : EngineTest
{
	static GameObject Menu { get { return ScreenManager.Instance.CurrentScreen; } }
	static void Tap(string name) { GameObject.Find(name).SendMessage("OnClick"); }
	static string Current { get { return ScreenManager.Instance.CurrentScreen.name; } }

	/// <summary>The remote data as the game ships it, changed, as a download would have cached it.</summary>
	static void RemoteData(Action<JObject> change)
	{
		// Reads the copy of DynamicData.json in the test output's Resources/Data folder, so each
		// change starts from the shipped values.
		var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "DynamicData.json")));
		change(data);
		// Written under the same cache name that RemoteDataTests read back, so this takes effect
		// only at the next Boot or Restart.
		TextAssetCache.Write(data.ToString(), "trashstash");
	}

	/// <summary>Opens the menu and waits for every button to be in.</summary>
	static void OpenMenu()
	{
		ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAINMENU);
		// 1.6 seconds is the time these tests allow for every button to animate in.
		EngineLoop.Run(1.6f);
	}

	[Fact]
	public void MenuAnimatesInUnlocksCountsGoalsAndEscapeAsksBeforeQuitting()
	{
		Boot();
		UserDataManager.Instance.userData.unlockedAwardItems.AddRange(new[] { AwardItem.GOLDEN_WHIP, AwardItem.GOLDEN_REINS });
		EngineLoop.Step();
		// With two award items unlocked, the progress label reads 2/3 after one step.
		Assert.Equal("2/3", Menu.transform.Find("MainContainer/ProgressLabel").GetComponent<UILabel>().text);
		// Right after boot the play button is still hidden. A tap at 0.6s leaves the menu in place
		// 0.5s later. Only after a further 0.2s does a tap lead to the map.
		Assert.False(GameObject.Find("MainContainer").transform.Find("BtnPlay").gameObject.activeSelf);
		EngineLoop.Run(0.6f);
		Tap("BtnPlay");
		EngineLoop.Run(0.5f);
		Assert.Equal(Screens.SCREEN_MAINMENU, Current);
		EngineLoop.Run(0.2f);
		Assert.True(GameObject.Find("BtnLiveEvent").activeSelf, "the season is on");
		Tap("BtnPlay");
		EngineLoop.Run(0.5f);
		Assert.Equal(Screens.SCREEN_MAP, Current);
		Assert.True(ScreenManager.Instance.Background.gameObject.activeSelf);

		OpenMenu();
		// Two Escape presses with a step between leave a single confirmation popup, so the second
		// press does not stack another one.
		Input.PressKey(KeyCode.Escape);
		EngineLoop.Step();
		Input.PressKey(KeyCode.Escape);
		EngineLoop.Step();
		Assert.Single(GameObject.FindObjectsOfType<TTPopupBase>());
		Tap("YES");
		Assert.True(Application.QuitRequested);
	}

	[Fact]
	public void BootPopupsComeOnceInTheirOrder()
	{
		RemoteData(d =>
		{
			// latestAndroidVersion 2 brings up the update popup. The bundle and the season window
			// make the interstitial and the special offer eligible too, yet on this boot only the
			// update popup shows.
			d["variables"]["latestAndroidVersion"] = 2;
			d["active_bundles"] = JObject.Parse("{\"ids\": [\"STARTER_A\"]}");
			d["timed_season"]["special_race_start"] = "2020-01-01T00:00:00Z";
			d["timed_season"]["special_race_end"] = "2029-01-01T00:00:00Z";
		});
		Boot();
		EngineLoop.Step();
		Assert.Equal("NEW UPDATE", GameObject.Find("FTUEPopup/Title").GetComponent<UILabel>().text);
		Assert.Null(GameObject.Find("InterstitialPopup"));
		Tap("GET IT NOW");
		// GET IT NOW opens the store page without quitting, because the upgrade is not forced.
		Assert.Equal("market://details?id=com.example.horseracing", Application.OpenedUrls.Last());
		Assert.False(Application.QuitRequested);

		// Each later step drops the setting behind the popup just seen, so the next one in the
		// order appears: first the interstitial, then the timed special offer.
		RemoteData(d => { d["active_bundles"] = JObject.Parse("{\"ids\": [\"STARTER_A\"]}"); d["timed_season"]["special_race_start"] = "2020-01-01T00:00:00Z"; d["timed_season"]["special_race_end"] = "2029-01-01T00:00:00Z"; });
		Restart();
		EngineLoop.Step();
		Assert.NotNull(GameObject.Find("InterstitialPopup"));
		Assert.Null(GameObject.Find("TimedSpecialOfferScreen"));

		RemoteData(d => { d["timed_season"]["special_race_start"] = "2020-01-01T00:00:00Z"; d["timed_season"]["special_race_end"] = "2029-01-01T00:00:00Z"; });
		Restart();
		EngineLoop.Step();
		Assert.NotNull(GameObject.Find("TimedSpecialOfferScreen"));

		// An ended season shows SEASON COMPLETE once. After persistent data is saved, the next
		// restart shows no popup.
		RemoteData(d => d["timed_season"]["end"] = "2021-01-01T00:00:00Z");
		Restart();
		EngineLoop.Step();
		Assert.Equal("SEASON COMPLETE", GameObject.Find("FTUEPopup/Title").GetComponent<UILabel>().text);
		PhotoFinish.Storage.PersistentData.Save();
		Restart();
		EngineLoop.Step();
		Assert.Null(GameObject.Find("FTUEPopup"));

		// With forceUpgradeAndroidVersion set, the same button quits the app.
		RemoteData(d => { d["variables"]["latestAndroidVersion"] = 2; d["variables"]["forceUpgradeAndroidVersion"] = true; });
		Restart();
		EngineLoop.Step();
		Tap("GET IT NOW");
		Assert.True(Application.QuitRequested);
	}

	[Fact]
	public void MenuButtonsLeadToTheirScreens()
	{
		StandInSettings.Section("facebook")["user"] = JObject.Parse("{\"id\": \"1001\", \"first_name\": \"Ann\"}");
		Boot();
		EngineLoop.Run(1.6f);
		Tap("BtnOptions");
		EngineLoop.Run(0.5f);
		// BtnOptions leads to the wheel spin screen and BtnSpecials to the stable; these asserts
		// pin those mappings as they stand.
		Assert.Equal(Screens.SCREEN_WHEELSPIN, Current);
		OpenMenu();
		Tap("BtnSpecials");
		EngineLoop.Run(0.5f);
		Assert.Equal(Screens.SCREEN_MYSTABLE, Current);
		OpenMenu();
		Tap("BtnSeasonCompetition");
		EngineLoop.Run(0.8f);
		Assert.Equal(Screens.SCREEN_ONLINE_STAKES_LEADERBOARD, Current);
		OpenMenu();
		Tap("BtnSettings");
		// Settings and Logo switch screens within the tap, without running the loop.
		Assert.Equal(Screens.SCREEN_OPTIONS, Current);
		OpenMenu();
		Tap("Logo");
		Assert.Equal(Screens.SCREEN_CREDITS, Current);
		OpenMenu();
		Tap("BtnNews");
		// BtnNews opens a premium purchase popup rather than a screen. It is closed so the menu
		// can be reopened.
		Assert.NotNull(GameObject.Find("BuyPremiumScreen"));
		GameObject.Find("BuyPremiumScreen").GetComponent<TTPopupBase>().ClosePopup();

		OpenMenu();
		Tap("BtnShare");
		EngineLoop.Step();
		Assert.StartsWith("Share: android.intent.action.SEND image/png", AndroidDevice.Told.Last());

		// The first tap logs in. The second blocks input through InputThief for less than half a
		// second.
		Tap("BtnAskFriends");
		EngineLoop.Run(0.5f);
		Assert.True(FacebookManager.Instance.IsLoggedIn());
		Tap("BtnAskFriends");
		Assert.True(InputThief.Instance.IsActive);
		EngineLoop.Run(0.5f);
		Assert.False(InputThief.Instance.IsActive);

		// Making the tier 2 horse a foal enables FoalPoppit, which leads to foal training.
		UserHorseManager.GetHorseByTier(2).lifeStage = Horse.LifeStage.FOAL;
		OpenMenu();
		Tap("FoalPoppit");
		EngineLoop.Run(0.8f);
		Assert.Equal(Screens.SCREEN_FOALTRAINING, Current);

		// With show_free_horseshoes_button on, the free horseshoes button replaces ask friends
		// after the restart.
		RemoteData(d => d["purchase_behaviour"]["show_free_horseshoes_button"] = true);
		Restart();
		EngineLoop.Run(1.6f);
		Assert.Null(GameObject.Find("BtnAskFriends"));
		Tap("BtnFreeHorseshoes");
		Assert.NotNull(GameObject.Find("FreeHorseshoesScreen"));
	}

	[Fact]
	public void LiveEventOpensOnlyPastTheFirstMajorWithAGrownSeasonHorse()
	{
		Boot();
		EngineLoop.Run(1.6f);
		Tap("BtnLiveEvent");
		EngineLoop.Run(0.4f);
		// Before any major win, the live event answers NOT READY YET.
		Assert.Equal("NOT READY YET", GameObject.Find("FTUEPopup/Title").GetComponent<UILabel>().text);
		Tap("OKAY!");

		var data = UserDataManager.Instance;
		// Completing the current major of region 1 lets the button go further. With no grown
		// season horse, it prompts for one and opens breeding with a tier 101 horse and
		// isRaceSeasonHorseSelect set.
		data._activeMission = RegionDataManager.Instance.GetCurMajorMission(1);
		data.CompleteActiveMission();
		Tap("BtnLiveEvent");
		EngineLoop.Run(0.4f);
		Assert.Equal("NEW SEASON HORSE", GameObject.Find("FTUEPopup/Title").GetComponent<UILabel>().text);
		Tap("OKAY!");
		Assert.Equal(Screens.SCREEN_HORSEBREEDING, Current);
		Assert.Equal(101, UserHorseManager.GetActiveHorse().tier);
		Assert.Equal(true, ScreenManager.Instance.ScreenParameters["isRaceSeasonHorseSelect"]);

		// Once that horse is an adult, the button opens the live event screen with the
		// winner's-circle background.
		UserHorseManager.GetActiveHorse().lifeStage = Horse.LifeStage.ADULT;
		OpenMenu();
		Tap("BtnLiveEvent");
		EngineLoop.Run(0.4f);
		Assert.Equal(Screens.SCREEN_LIVE_EVENT, Current);
		Assert.Equal("bgWinnersCircle", ScreenManager.Instance.Background.spriteName);
	}
}
