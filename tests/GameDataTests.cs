/*
 * Tests the game's data layer through its manager singletons. It covers the store catalogue and
 * the targeted offer picked by the player's highest spend, and the import of a PlayerPrefs save
 * into user, horse, region and language data. It also covers data surviving a restart, and
 * missions moving through the amateur, training, major and seasonal tracks. A last check keeps
 * energy within its bounds.
 */
using System;
using PhotoFinish.Storage;
using UnityEngine;
using Xunit;

public class GameDataTests : EngineTest
{
	static User Player { get { return UserDataManager.Instance.userData; } }
	static RegionDataManager Regions { get { return RegionDataManager.Instance; } }

	[Fact]
	public void StoreCatalogueFindsItemsAndTargetsTheBestBundleThePlayerHasPaidFor()
	{
		Boot();
		var store = StoreItemManager.Instance;
		var cash = store.GetStoreItemById(store.CASH_C);
		Assert.Equal(1340000, cash.cash);
		Assert.Same(cash, store.GetStoreItemByProductId(cash.productId));
		Assert.Null(store.GetStoreItemById("NO_SUCH_ITEM"));
		Assert.Equal(30, store.GetAllProductItemIds().Length);
		// With no spend the target is PREMIUM_A; a 499 spend moves it to bundle A, and 3500 to
		// bundle D.
		Assert.Equal(store.PREMIUM_A, Id(store.GetTargetedStoreItem()));
		Player.highestIAPSpend = 499;
		Assert.Equal(store.TARGETED_BUNDLE_A, Id(store.GetTargetedStoreItem()));
		Player.highestIAPSpend = 3500;
		Assert.Equal(store.TARGETED_BUNDLE_D, Id(store.GetTargetedStoreItem()));
	}

	/// <summary>
	/// Takes the text after the last dot of a product id and upper-cases it, which the assertions
	/// match against the catalogue's id constants.
	/// </summary>
	static string Id(StoreItem item)
	{
		return item.productId.Substring(item.productId.LastIndexOf('.') + 1).ToUpper();
	}

	[Fact]
	public void OlderSaveIsImportedIntoTheLiveGame()
	{
		PlayerPrefs.SetString("install_date", "2019-03-01T10:00:00Z");
		PlayerPrefs.SetInt("cash", 5000);
		// Premium goes through CryptoPlayerPrefs rather than plain PlayerPrefs.
		CryptoPlayerPrefs.SetInt("premium", 42);
		PlayerPrefs.SetInt("ftuePhaseIndex", 4);
		// Region 1 at major index 11 counts as defeated and opens region 2. Amateur progress in
		// region 3 opens region 3.
		PlayerPrefs.SetInt("region.1.curIdxMajor", 11);
		PlayerPrefs.SetInt("region.3.curIdxAmateur", 2);
		PlayerPrefs.SetFloat("horse1.attr1", 180f);
		PlayerPrefs.SetString("horse1.name", "Old Timer");
		PlayerPrefs.SetInt("horse5.tier", 5);
		PlayerPrefs.SetFloat("horse5.minAttr2", 200f);
		PlayerPrefs.SetInt(PlayerPrefKeys.LanguagePref, (int)iLoc.Language.Italian);
		// Upgrade progress is a round-trip start time, a comma and a number; a start of now leaves
		// an upgrade in progress.
		PlayerPrefs.SetString(PlayerPrefKeys.UpgradeProgress + "Upgrade03", DateTime.UtcNow.ToString("o") + ",30");
		PlayerPrefs.Save();
		Application.SetPersistentDataPath(DataPath);
		Boot();

		Assert.Equal("2019-03-01T10:00:00Z", Player.installDate);
		Assert.Equal(5000u, Player.cash);
		Assert.Equal(42, Player.premium);
		Assert.Equal(4, Player.ftuePhaseIndex);
		Assert.False(Regions.GetIsRegionLocked(2), "the previous tier's 11th major unlocks it");
		Assert.False(Regions.GetIsRegionLocked(3), "progress unlocks it");
		Assert.True(Regions.GetIsRegionLocked(4));
		Assert.Equal(3, Regions.GetMaxRegionUnlocked());
		Assert.True(Regions.IsRegionDefeated(1));
		Assert.Equal("Old Timer", UserHorseManager.GetActiveHorse().name);
		Assert.Equal(180f, UserHorseManager.GetActiveHorse().attr1);
		// Tier 2 is imported as adult. Tier 5 is unborn, and its minAttr2 ends at 500 rather than
		// the 200 stored. Tier 101 is NONE.
		Assert.Equal(Horse.LifeStage.ADULT, UserHorseManager.GetHorseByTier(2).lifeStage);
		Assert.Equal(Horse.LifeStage.UNBORN, UserHorseManager.GetHorseByTier(5).lifeStage);
		Assert.Equal(500f, UserHorseManager.GetHorseByTier(5).minAttr2);
		Assert.Equal(Horse.LifeStage.NONE, UserHorseManager.GetHorseByTier(101).lifeStage);
		Assert.Equal(iLoc.Language.Italian, iLoc.Instance.CurLanguage);
		Assert.True(TimedUpgradeManager.Instance.AreAnyUpgradesInProgress());
	}

	[Fact]
	public void ProgressSurvivesARestart()
	{
		Boot();
		Player.age = 33;
		Player.claimedLiveEventAwards.Add("5");
		UserHorseManager.GetActiveHorse().SetCurrentLevelIndexForUpgrade("2", 3);
		Regions.SetHasSeenRegionBreedingPopup(1);
		UserDataManager.Instance._activeMission = Regions.GetCurAmateurMission(1);
		UserDataManager.Instance.CompleteActiveMission();
		PersistentData.Save();

		Restart();
		Assert.Equal(33, Player.age);
		Assert.Contains("5", Player.claimedLiveEventAwards);
		Assert.Equal(3, UserHorseManager.GetActiveHorse().GetCurrentLevelIndexForUpgrade("2"));
		Assert.True(Regions.HasSeenBreedingPopupInRegion(1));
		// One amateur win moves region 1 to mission index 2, and this survives the restart.
		Assert.Equal(2, Regions.GetCurAmateurMission(1).idx);
		Assert.Equal(1, Player.totalMissions);
	}

	[Fact]
	public void WinningMissionsMovesThroughTheRegionAndUnlocksTheNext()
	{
		Boot();
		var data = UserDataManager.Instance;
		data._activeMission = Regions.GetCurAmateurMission(1);
		uint cashBefore = Player.cash;
		data.CompleteActiveMission();
		// The mission's reward is added to cash.
		Assert.Equal(cashBefore + (uint)data._activeMission.reward, Player.cash);
		// The progress string names the next race, so after one win it reads race 2 of 10.
		Assert.Equal("RACE 2 OF 10", Regions.GetFriendlyCountStringForMissionProgress("amateur", 1));
		Assert.Equal("R1L1", data.GetAnalyticsCodeForActiveMission());

		for (int i = 2; i <= 10; i++) { data._activeMission = Regions.GetCurAmateurMission(1); data.CompleteActiveMission(); }
		// After ten amateur wins, no amateur mission remains and the championship opens.
		Assert.Null(Regions.GetCurAmateurMission(1));
		Assert.True(Regions.IsChampionshipUnlockedInRegion(1));

		for (int i = 1; i <= 5; i++) { data._activeMission = Regions.GetCurTrainingMission(1); data.CompleteActiveMission(); }
		// Five training wins bring the training index back to 1.
		Assert.Equal(1, Regions.GetCurTrainingMission(1).idx);

		Assert.True(Regions.GetIsRegionLocked(2));
		// Ten major wins defeat region 1, unlock region 2 and make the tier 2 horse a baby, which
		// opens breeding.
		for (int i = 1; i <= 10; i++) { data._activeMission = Regions.GetCurMajorMission(1); data.CompleteActiveMission(); }
		Assert.True(Regions.IsRegionDefeated(1));
		Assert.False(Regions.GetIsRegionLocked(2));
		Assert.Equal(Horse.LifeStage.BABY, UserHorseManager.GetHorseByTier(2).lifeStage);
		Assert.True(UserHorseManager.IsBreedingAvailable());

		// 27 wins on a 25-race seasonal list: the index keeps counting to 28, while the string
		// shows race 3, since 28 - 25 = 3.
		for (int i = 1; i <= 27; i++) { data._activeMission = Regions.GetCurSeasonalMission(101); data.CompleteActiveMission(); }
		Assert.Equal("RACE 3 OF 25", Regions.GetFriendlyCountStringForMissionProgress("seasonal", 101));
		Assert.Equal(28, Regions.GetCurSeasonalMission(101).idx);
	}

	[Fact]
	public void EnergyStaysBetweenEmptyAndFull()
	{
		Boot();
		Player.energy = 3;
		// Deducting 5 from 3 stops at 0.
		ResourceManager.Instance.DeductEnergy(5);
		Assert.Equal(0, Player.energy);
		ResourceManager.Instance.RefillEnergy(ResourceManager.Category.IAP, "refill");
		Assert.Equal(ResourceManager.MAX_ENERGY, Player.energy);
		ResourceManager.Instance.AddPremium(2, ResourceManager.Category.ADS, "video");
		// The start of 10 premium plus 2 gives 12.
		Assert.Equal(12, Player.premium);
	}
}
