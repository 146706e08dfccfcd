/*
 * Holds a user's stored profile and progress as plain public fields with no behaviour. Because
 * most numbers and flags are nullable, a field can be null (not set) instead of defaulting to zero
 * or false. Strings and lists are likewise null until assigned.
 */
using System.Collections.Generic;

/// <summary>
///  The user record
/// </summary>
public class UserRecord {
	public string deviceId;
	public string facebookId;
	public int? age;
	public string firstName;
	public string lastName;
	public string nickName;
	public string email;
	public string gender;
	public string profilePicUrl;
	/// <summary>
	/// Unsigned, so cash cannot hold a negative value.
	/// </summary>
	public uint? cash;
	public int? premium;
	public int? energy;
	public int? xp;
	public int? seasonal;
	public int? totalCashPurchased;
	public int? totalPremiumPurchased;
	public int? highestIAPSpend;
	public int? totalIAPSpend;
	/// <summary>
	/// Dates are kept as strings; parsing them is left to whoever reads them.
	/// </summary>
	public string installDate;
	public string lastBonusDate;
	public int? totalMissions;
	public string parseObjectId;
	public string ownedJockeyParts;
	public string equippedJockeyParts;
	public int? ftuePhaseIndex;
	public bool? gotFreeFacebookStuff;
	public bool? learnedStartMechanic;
	public bool? learnedWhipMechanic;
	public string rateVersion;
	public string lastEnergyFill;
	public float? elapsedGameTime;
	public bool? firstTimeEnergyGrant;
	public bool? isFirstTimeOfferAvailable;
	public bool? isFirstTimeEnergyBundleAvailable;
	public bool? isNewUser;
	public bool? hasDeniedAndroidPermissions;
	public int? latestTargetedOfferTier;
	public float? dynamicDifficultyFudge;
	public int? dailyBonusNotifIndex;
	public int? raceCrowns;
	public string lastCrownBoxClaimDate;
	/// <summary>
	/// The lists start as null, not empty, so readers must check before iterating.
	/// </summary>
	public List<string> purchasedHorseTextures;
	public List<string> unlockedHorseTextures;
	public bool? hasSeenChampionshipModeBootPopup;
	public int? consecutiveDaysPlayed;
	public int? adsWatchedToday;
	public int? wagerAttempts;
	public int? winStreak;
	public int? prenatal;
	public uint? cascading;
	public List<string> usedCodes;
	public int? freeSpins;
	public List<string> unlockedAwardItems;
	public List<string> equippedAwardItems;
	public List<string> claimedLiveEventAwards;
	public List<string> awardItemUseCounts;
	public string timedSeasonOneFinishDate;
	public bool? hasSeenRaceSeasonCompletePopup;

	public UserRecord() {
	}
}
