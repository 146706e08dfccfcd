/*
 * Read-only StorageStrategy that rebuilds a MainRecord from PlayerPrefs keys. For cash, premium,
 * energy, horse attr4 and the first upgrade level, a CryptoPlayerPrefs value is used instead when
 * its key exists. LoadData fills the user, region, horse, localization and upgrade records in that
 * order, and the horse step depends on the first two having run. SaveData only logs an error,
 * SynchronizeData reports success straight away, and DeleteData wipes PlayerPrefs. Absent keys
 * fall back to the default given in each read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PhotoFinish.Storage
{
  public class PlayerPrefsStorageStrategy : StorageStrategy
  {
    /// <summary>
    /// The callback is stored at construction and is invoked only by SynchronizeData.
    /// </summary>
    Action<bool> _onSyncCb;

    public PlayerPrefsStorageStrategy(Action<bool> callback)
    {
      _onSyncCb = callback;
    }

    public void SaveData(MainRecord record)
    {
      // Nothing is written; the call only logs an error.
      Logger.Error("Should not be calling Save on PlayerPrefsStorageStrategy!");
    }

    public void SynchronizeData()
    {
      // Success is reported at once, because nothing here is pending.
      _onSyncCb(true);
    }

    public MainRecord LoadData()
    {
      MainRecord mainRecord = new MainRecord();

      LoadUserRecord(mainRecord);
      LoadRegionDataManagerRecord(mainRecord);
      // LoadHorseManagerRecord indexes record.regionDataManagerRecord.regions and reads
      // record.user.installDate, so moving it above either earlier call would leave those null
      // when it runs.
      LoadHorseManagerRecord(mainRecord);
      LoadLocalizationRecord(mainRecord);
      LoadUpgradeManagerRecord(mainRecord);

      return mainRecord;
    }

    private void LoadUserRecord(MainRecord record)
    {
      record.user = new UserRecord();

      record.user.deviceId = PlayerPrefs.GetString(PlayerPrefKeys.DeviceId, "legacyUnused");
      record.user.xp = PlayerPrefs.GetInt("xp");
      record.user.totalCashPurchased = PlayerPrefs.GetInt(PlayerPrefKeys.TotalCashPurchased);
      record.user.totalPremiumPurchased = PlayerPrefs.GetInt("user.total_premium_purchased");
      // On a first install with no saved key, installDate, lastBonusDate and lastEnergyFill all
      // default to the current UnbiasedTime as a string.
      record.user.installDate = PlayerPrefs.GetString("install_date", UnbiasedTime.Instance.Now().ToString());
      record.user.totalMissions = PlayerPrefs.GetInt("total_missions");
      record.user.lastBonusDate = PlayerPrefs.GetString("last_bonus_date", UnbiasedTime.Instance.Now().ToString());
      record.user.parseObjectId = PlayerPrefs.GetString("parse_object_id");
      record.user.ownedJockeyParts = PlayerPrefs.GetString("owned_jockey_parts");
      record.user.equippedJockeyParts = PlayerPrefs.GetString("equipped_jockey_parts");
      record.user.facebookId = PlayerPrefs.GetString("facebook_id");
      record.user.age = PlayerPrefs.GetInt("age");

      // When the key exists in CryptoPlayerPrefs, that value wins; otherwise the plain value is
      // read, defaulting to 0. The uint cast makes a negative stored int wrap around, so -1
      // becomes 4294967295.
      if (!CryptoPlayerPrefs.HasKey("cash"))
      {
        record.user.cash = (uint)PlayerPrefs.GetInt("cash");  
      }
      else
      {
        record.user.cash = (uint)CryptoPlayerPrefs.GetInt("cash");
      }
      
      //Check for the key in the encrypted system, and otherwise fall back to the old system with its default value
      if (!CryptoPlayerPrefs.HasKey("premium"))
      {
        // The default of 10 applies only when neither store holds the key.
        record.user.premium = PlayerPrefs.GetInt("premium", 10);     //assign value from old system
      }
      else
      {
        record.user.premium = CryptoPlayerPrefs.GetInt("premium");     //assign value from new system
      }

      //Check for the key in the encrypted system, and otherwise fall back to the old system with its default value
      if (!CryptoPlayerPrefs.HasKey("energy"))
      {
        // A user with no saved energy starts at ResourceManager.MAX_ENERGY.
        record.user.energy = PlayerPrefs.GetInt("energy", ResourceManager.MAX_ENERGY); //assign from old system
      }
      else
      {
        record.user.energy = CryptoPlayerPrefs.GetInt("energy"); //assign from the encrypted system
      }

      // These integer flags map 0 or a missing key to false and any other value to true.
      record.user.gotFreeFacebookStuff = 0 == PlayerPrefs.GetInt("gotFreeFacebookStuff", 0) ? false : true;
      record.user.ftuePhaseIndex = PlayerPrefs.GetInt("ftuePhaseIndex", 0);
      record.user.learnedStartMechanic = 0 == PlayerPrefs.GetInt(PlayerPrefKeys.LearnedStartMechanic, 0) ? false : true;
      record.user.learnedWhipMechanic = 0 == PlayerPrefs.GetInt(PlayerPrefKeys.LearnedWhipMechanic, 0) ? false : true;

      record.user.rateVersion = PlayerPrefs.GetString(PlayerPrefKeys.RateVersion);
      record.user.lastEnergyFill = PlayerPrefs.GetString(PlayerPrefKeys.LastEnergyFill, UnbiasedTime.Instance.Now().ToString());
      record.user.firstTimeEnergyGrant = 0 == PlayerPrefs.GetInt(PlayerPrefKeys.FirstTimeEnergyGrant, 0) ? false : true;
      record.user.isFirstTimeOfferAvailable = 0 == PlayerPrefs.GetInt(PlayerPrefKeys.IsFirstTimeOfferAvailable, 0) ? false : true;
      record.user.dynamicDifficultyFudge = PlayerPrefs.GetFloat(PlayerPrefKeys.DynamicDifficultyFudge, 0f);
      record.user.dailyBonusNotifIndex = PlayerPrefs.GetInt(PlayerPrefKeys.DailyBonusNotifIndex, 0);
    }

    private void LoadHorseManagerRecord(MainRecord record)
    {
      //populate horses.
      record.horseManagerRecord = new UserHorseManagerRecord();
      // Tiers and regions are numbered from 1, so the default active tier is 1.
      record.horseManagerRecord.activeHorseTier = PlayerPrefs.GetInt("activeHorseTier", 1);

      record.horseManagerRecord.horses = new Dictionary<int, HorseRecord>();
      // The loop covers 1 to MAX_REGIONS inclusive, the same range LoadRegionDataManagerRecord
      // fills, so regions[i] exists for each i.
      for (int i = 1; i <= RegionDataManager.Instance.MAX_REGIONS; i++)
      {
        record.horseManagerRecord.horses[i] = LoadHorseData(i).GenerateRecord();
        
        if (record.regionDataManagerRecord.regions[i].isLocked == true)
        {
          // Horses of locked regions are not born yet
          record.horseManagerRecord.horses[i].lifeStage = Horse.LifeStage.UNBORN.ToString();
          record.horseManagerRecord.horses[i].bornDate = null;
          record.horseManagerRecord.horses[i].adultDate = null;
        }
        else if (record.horseManagerRecord.horses[i].lifeStage == Horse.LifeStage.ADULT.ToString())
        {
          // Adult horses without dates get the install date
          if (record.horseManagerRecord.horses[i].bornDate == null)
          {
            // Each date is filled on its own, so an adult with only a null bornDate gets
            // installDate there and keeps its adultDate.
            record.horseManagerRecord.horses[i].bornDate = record.user.installDate;
          }
          if (record.horseManagerRecord.horses[i].adultDate == null)
          {
            record.horseManagerRecord.horses[i].adultDate = record.user.installDate;
          }
        }
      } // for each of the regions
    }

    private void LoadRegionDataManagerRecord(MainRecord mainRecord)
    {
      RegionDataManagerRecord regionDataManagerRecord = new RegionDataManagerRecord();
      regionDataManagerRecord.currentRegionIdx = PlayerPrefs.GetInt("region.curRegion", 1);

      regionDataManagerRecord.regions = new Dictionary<int, RegionRecord>();

      for (int i=1; i<=RegionDataManager.Instance.MAX_REGIONS; i++)
      {
        RegionRecord region = new RegionRecord();
        region.index = i;
        
        bool shouldBeLocked = false;
        // Region 1 is never locked by this check. Any other region starts locked when its stored
        // value is 1 or missing, and unlocked when the stored value is 0.
        int preLockValue = PlayerPrefs.GetInt("region."+i+".isLocked", 1);
        if (preLockValue == 1 && i > 1)
        {
          shouldBeLocked = true;
        }
        region.isLocked = shouldBeLocked;

        region.curIdxFTUE = PlayerPrefs.GetInt("region."+i+".curIdxFTUE", 1);
        region.curIdxAmateur = PlayerPrefs.GetInt("region."+i+".curIdxAmateur", 1);
        region.curIdxMajor = PlayerPrefs.GetInt("region."+i+".curIdxMajor", 1);
        int curTrainingMissionIndex = PlayerPrefs.GetInt("region."+i+".curIdxTraining", 1);
        // A stored 0 is raised to 1. Other values, including negative ones, pass through
        // unchanged.
        if (curTrainingMissionIndex == 0)
        {
          curTrainingMissionIndex = 1; //just in case this value is wonky.
        }
        region.curIdxTraining = curTrainingMissionIndex;

        // These reads have no default, so a missing key gives 0 here rather than 1 and does not
        // count as progress. For a region with no keys, all three are 0 and the lock state from
        // above stands.
        int curMajor = PlayerPrefs.GetInt("region."+i+".curIdxMajor");
        int curAm    = PlayerPrefs.GetInt("region."+i+".curIdxAmateur");
        int curTra   = PlayerPrefs.GetInt("region."+i+".curIdxTraining");

        bool shouldUnlock = false;

        // Region i unlocks when region i-1's major index is exactly 11; for example, region 2
        // unlocks if region.1.curIdxMajor is 11, but not if it is 10 or 12.
        if (i>1 && PlayerPrefs.GetInt("region."+(i-1)+".curIdxMajor") == 11)
        {
          shouldUnlock = true;
        }

        // Any index past 1 in this region, or the previous region's condition, clears the lock.
        // Nothing in this method locks a region again after that.
        if (curMajor>1 || curAm>1 || curTra>1 || shouldUnlock)
        {
          region.isLocked = false;
        }

        // These two keys have no dot after the region number, for example
        // "region2.sawDefeatedPopup", unlike the other region keys.
        region.sawDefeatedPopup = 0 == PlayerPrefs.GetInt("region"+i+".sawDefeatedPopup", 0) ? false : true;
        region.sawBreedingPopup = 0 == PlayerPrefs.GetInt("region"+i+".sawBreedingPopup", 0) ? false : true;

        regionDataManagerRecord.regions[i] = region;
      }

      mainRecord.regionDataManagerRecord = regionDataManagerRecord;
    }
    /// <summary>
    /// Loads the localization record.
    /// </summary>
    /// <param name="mainRecord">The record to fill in.</param>
    private void LoadLocalizationRecord(MainRecord mainRecord)
    {
      LocalizationRecord localizationRecord = new LocalizationRecord();
      // The stored int is cast to iLoc.Language and kept as the enum name. The default 0 gives the
      // name of member 0, and an int with no matching member gives its digits.
      localizationRecord.language = ((iLoc.Language)PlayerPrefs.GetInt(PlayerPrefKeys.LanguagePref, 0)).ToString();

      mainRecord.localization = localizationRecord;
    }

    private void LoadUpgradeManagerRecord(MainRecord mainRecord)
    {
      UpgradeManagerRecord upgradeManagerRecord = new UpgradeManagerRecord();
      upgradeManagerRecord.inProgressUpgrades = new Dictionary<string, UpgradeRecord>();

      // Seven fixed upgrade ids are tried, and only those with saved progress get an entry.
      LoadUpgradeRecord("Upgrade01", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade02", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade03", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade04", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade05", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade06", upgradeManagerRecord.inProgressUpgrades);
      LoadUpgradeRecord("Upgrade07", upgradeManagerRecord.inProgressUpgrades);

      mainRecord.upgradeManager = upgradeManagerRecord;
    }

    void LoadUpgradeRecord(string upgradeId, Dictionary<string, UpgradeRecord> inProgressRecords)
    { 
      // Both helpers read the same "date,minutes" value stored under
      // PlayerPrefKeys.UpgradeProgress plus the id.
      string dateString = GetDateStringFromUpgrade(upgradeId);
      double importedTime = GetImportTimeFromUpgrade(upgradeId);

      // With no comma in the value, dateString is the whole value and importedTime is -1, so a
      // parsable date ends up one minute earlier.
      if (dateString != string.Empty)
      {
        UpgradeRecord record = new UpgradeRecord();
        // DateTime.Parse uses the current culture and throws FormatException on text it cannot
        // read, which stops the rest of LoadData.
        DateTime parsedTime = DateTime.Parse(dateString);
        // A saved value "T,90" gives a completion time of T plus 90 minutes.
        DateTime calculatedTime = parsedTime.AddMinutes(importedTime);
        // SpecifyKind relabels the value as UTC without shifting its clock time.
        DateTime completionTimeUtc = DateTime.SpecifyKind(calculatedTime, DateTimeKind.Utc);
      
        record.completionDate = RecordUtils.Serialize(new TTDateTime(completionTimeUtc));
        // Dictionary.Add throws on a duplicate key; the seven ids are distinct, so each is added
        // at most once.
        inProgressRecords.Add(upgradeId,record);
      }
    }

    string GetDateStringFromUpgrade(string upgradeId) 
    {
      string dateString = string.Empty;
      dateString = PlayerPrefs.GetString(PlayerPrefKeys.UpgradeProgress + upgradeId);
      if (dateString != string.Empty) 
      {
        string[] parsedTimeString = dateString.Split(',');
        if (parsedTimeString.Length>1)
        {
          // Only the part before the first comma is returned, and any further parts are ignored.
          dateString = parsedTimeString[0];
        }
        else
        {
          Logger.Error("NO COMMA IN THE SAVE FILE BROSKI");
        }
      } 
      return dateString;
    }

    double GetImportTimeFromUpgrade(string upgradeId)
    {
      string dateString = string.Empty;
      dateString = PlayerPrefs.GetString(PlayerPrefKeys.UpgradeProgress + upgradeId);
      // -1 is returned when the key is empty or the value has no comma.
      double importTime = -1;
      if (dateString != string.Empty) 
      {
        string[] parsedTimeString = dateString.Split(',');
        if (parsedTimeString.Length>1)
        {
          // double.Parse is culture-dependent and throws on text that is not a number.
          importTime = double.Parse(parsedTimeString[1]);
        }
        else
        {
          Logger.Error("NO COMMA IN THE SAVE FILE BROSKI");
        }
      } 
      return importTime;
    }

    private Horse LoadHorseData(int tier)
    {
      string attr1Key = "horse" + tier + ".attr1";
      // A saved horse is detected by its attr1 key alone, and any other keys that are missing take
      // defaults.
      if (PlayerPrefs.HasKey(attr1Key))
      {
        return GetHorseWithAttribs(tier.ToString());
      }
      else
      {
        Logger.Debug("<color=green>Getting Default Horse for tier " + tier + "</color>");
        return new Horse(tier);
      }

    }
    private Horse GetHorseWithAttribs(string tier)
    {
      // Every missing key for this tier keeps the default from Horse(1), including tier itself,
      // which falls back to 1.
      Horse priorHorse = new Horse(1);
      priorHorse.attr1 = PlayerPrefs.GetFloat("horse" + tier + ".attr1", priorHorse.attr1);
      priorHorse.attr2 = PlayerPrefs.GetFloat("horse" + tier + ".attr2", priorHorse.attr2);
      priorHorse.attr3 = PlayerPrefs.GetFloat("horse" + tier + ".attr3", priorHorse.attr3);
      
      // For attr4 and curIdxUpgrade1, the encrypted store is checked first, the same pattern used
      // for cash.
      if (CryptoPlayerPrefs.HasKey("horse" + tier + ".attr4"))
      {
        priorHorse.attr4 = CryptoPlayerPrefs.GetFloat("horse" + tier + ".attr4");
      }
      else
      {
        priorHorse.attr4 = PlayerPrefs.GetFloat("horse" + tier + ".attr4", priorHorse.attr4);
      }
      
      priorHorse.minAttr1 = PlayerPrefs.GetFloat("horse" + tier + ".minAttr1", priorHorse.minAttr1);
      priorHorse.minAttr2 = PlayerPrefs.GetFloat("horse" + tier + ".minAttr2", priorHorse.minAttr2);
      priorHorse.minAttr3 = PlayerPrefs.GetFloat("horse" + tier + ".minAttr3", priorHorse.minAttr3);
      priorHorse.minAttr4 = PlayerPrefs.GetFloat("horse" + tier + ".minAttr4", priorHorse.minAttr4);
      priorHorse.breed = PlayerPrefs.GetString("horse" + tier + ".breed", priorHorse.breed);
      priorHorse.number = PlayerPrefs.GetInt("horse" + tier + ".number", priorHorse.number);
      priorHorse.name = PlayerPrefs.GetString("horse" + tier + ".name", priorHorse.name);
      priorHorse.jockeyname = PlayerPrefs.GetString("horse" + tier + ".jockeyname", priorHorse.jockeyname);
      priorHorse.jockeycolor = PlayerPrefs.GetString("horse" + tier + ".jockeycolor", priorHorse.jockeycolor);
      priorHorse.horsecolor = PlayerPrefs.GetString("horse" + tier + ".horsecolor", priorHorse.horsecolor);
      priorHorse.jockeyskin = PlayerPrefs.GetString("horse" + tier + ".jockeyskin", priorHorse.jockeyskin);
      priorHorse.mane = PlayerPrefs.GetString("horse" + tier + ".mane", priorHorse.mane);
      priorHorse.tail = PlayerPrefs.GetString("horse" + tier + ".tail", priorHorse.tail);
      priorHorse.tier = PlayerPrefs.GetInt("horse" + tier + ".tier", priorHorse.tier);

      //Check for the key in the encrypted system, and otherwise fall back to the old system
      if (!CryptoPlayerPrefs.HasKey("horse" + tier + ".curIdxUpgrade1"))
      {
        // Upgrade level indexes default to 1 when no key is saved.
        priorHorse.SetCurrentLevelIndexForUpgrade("1", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade1", 1)); //assign from old system
      }
      else
      {
        priorHorse.SetCurrentLevelIndexForUpgrade("1", CryptoPlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade1")); //assign from encrypted system
      }
      
      priorHorse.SetCurrentLevelIndexForUpgrade("2", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade2", 1));
      priorHorse.SetCurrentLevelIndexForUpgrade("3", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade3", 1));
      priorHorse.SetCurrentLevelIndexForUpgrade("4", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade4", 1));
      priorHorse.SetCurrentLevelIndexForUpgrade("5", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade5", 1));
      priorHorse.SetCurrentLevelIndexForUpgrade("6", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade6", 1));
      priorHorse.SetCurrentLevelIndexForUpgrade("7", PlayerPrefs.GetInt("horse" + tier + ".curIdxUpgrade7", 1));


      priorHorse.stats.starts = PlayerPrefs.GetInt("horse" + tier + ".statStarts", 0);
      priorHorse.stats.firsts = PlayerPrefs.GetInt("horse" + tier + ".statFirsts", 0);
      priorHorse.stats.seconds = PlayerPrefs.GetInt("horse" + tier + ".statSeconds", 0);
      priorHorse.stats.thirds = PlayerPrefs.GetInt("horse" + tier + ".statThirds", 0);
      // The fastest times default to 999 when no race time has been stored.
      priorHorse.stats.fastestFull = PlayerPrefs.GetFloat("horse" + tier + ".statFastestFull", 999F);
      priorHorse.stats.fastestSprint = PlayerPrefs.GetFloat("horse" + tier + ".statFastestSprint", 999F);
      priorHorse.stats.totalEarnings = PlayerPrefs.GetInt("horse" + tier + ".statTotalEarnings", 0);

      // The correction runs before ComputeMaxAttributeValues, so that call sees the adjusted
      // minimums.
      priorHorse = CheckAndFixIncorrectTierFiveHorse(priorHorse);
      priorHorse.ComputeMaxAttributeValues();
      return priorHorse;
    }
    
    private Horse CheckAndFixIncorrectTierFiveHorse(Horse horse)
    {
      // The test uses exact float equality: only a tier 5 horse with minAttr2 of exactly 200 has
      // all four minimums raised to 500. A value of 200.5 is left alone.
      if(horse.tier == 5 && horse.minAttr2 == 200.0f)
      {
        horse.minAttr1 = 500.0f;
        horse.minAttr2 = 500.0f;
        horse.minAttr3 = 500.0f;
        horse.minAttr4 = 500.0f;
      }
      return horse;
    }

    public void DeleteData()
    {
      // DeleteAll clears every PlayerPrefs key for the application, not only the keys this class
      // reads.
      PlayerPrefs.DeleteAll(); 
    }
  }
}
