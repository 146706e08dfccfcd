/*
 * Keeps the player's live values as plain fields and moves them to and from a UserRecord.
 * ReadRecord keeps the record it is given, or a new empty one for null, and fills each field from
 * it, falling back to a start value for a new player, such as NEW_PLAYER_PREMIUM horseshoes or
 * full energy. GenerateRecord begins from a JSON copy of that kept record and writes every field
 * back over it. Between the two, the award list and the special-race countdown change through
 * their own methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

/// <summary>
/// The live player data. It is read from and written to a UserRecord; values the record holds that
/// the game does not use are carried over unchanged.
/// </summary>
public class User {
	public string deviceId;
	public string facebookId;
	public int age;
	public string nickName;
	public string email;
	public string gender;
	public string profilePicUrl;
	public uint cash;
	public int premium;
	public int energy;
	public int highestIAPSpend;
	public int totalIAPSpend;
	public string installDate;
	public int totalMissions;
	public string parseObjectId;
	public int ftuePhaseIndex;
	public bool learnedStartMechanic;
	public bool learnedWhipMechanic;
	public string rateVersion;
	public bool firstTimeEnergyGrant;
	public bool isFirstTimeEnergyBundleAvailable;
	public bool hasDeniedAndroidPermissions;
	public float dynamicDifficultyFudge;
	public int adsWatchedToday;
	public int winStreak;
	public List<string> unlockedAwardItems = new List<string>();
	public List<string> claimedLiveEventAwards = new List<string>();
	public bool hasSeenRaceSeasonCompletePopup;

	/// <summary>Seconds left on the timed special-race offer; set by RefreshSpecialRaceTime.</summary>
	public int specialRaceOfferSecondsRemaining;

	/// <summary>Horseshoes a new player starts with.</summary>
	const int NEW_PLAYER_PREMIUM = 10;

	/// <summary>
	/// Starts as an empty record, so GenerateRecord works even before any ReadRecord.
	/// </summary>
	UserRecord _record = new UserRecord();

	public void ClaimLiveEventAward(string awardId) {
		// Checking first keeps each award id in the list at most once, so claiming the same award
		// twice changes nothing.
		if (!claimedLiveEventAwards.Contains(awardId)) {
			claimedLiveEventAwards.Add(awardId);
		}
	}

	/// <summary>
	/// The special race is offered while the season's special-race window is open.
	/// </summary>
	public void RefreshSpecialRaceTime() {
		TimeSpan left = TimedSeasonManager.TimeRemainingInSpecialRaceWindow();
		// The window gives a negative span once its end has passed, and that becomes 0; a positive
		// span is cut to whole seconds, e.g. 90.7 s gives 90.
		specialRaceOfferSecondsRemaining = left > TimeSpan.Zero ? (int)left.TotalSeconds : 0;
	}

	public void ReadRecord(UserRecord r) {
		// A null record becomes a new one, and r is then pointed at the kept record, so the reads
		// below and a later GenerateRecord use the same object.
		_record = r ?? new UserRecord();
		r = _record;
		deviceId = r.deviceId;
		facebookId = r.facebookId;
		age = RecordUtils.GetValueOrDefault(r.age, 0);
		nickName = r.nickName;
		email = r.email;
		gender = r.gender;
		profilePicUrl = r.profilePicUrl;
		cash = RecordUtils.GetValueOrDefault(r.cash, 0u);
		premium = RecordUtils.GetValueOrDefault(r.premium, NEW_PLAYER_PREMIUM);
		energy = RecordUtils.GetValueOrDefault(r.energy, ResourceManager.MAX_ENERGY);
		highestIAPSpend = RecordUtils.GetValueOrDefault(r.highestIAPSpend, 0);
		totalIAPSpend = RecordUtils.GetValueOrDefault(r.totalIAPSpend, 0);
		// A missing install date is taken as now, written with the invariant culture so the text
		// does not depend on the device's locale.
		installDate = RecordUtils.GetValueOrDefault(r.installDate, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
		totalMissions = RecordUtils.GetValueOrDefault(r.totalMissions, 0);
		// An empty id is kept as null, so GenerateRecord writes null rather than an empty string.
		parseObjectId = string.IsNullOrEmpty(r.parseObjectId) ? null : r.parseObjectId;
		ftuePhaseIndex = RecordUtils.GetValueOrDefault(r.ftuePhaseIndex, 0);
		learnedStartMechanic = RecordUtils.GetValueOrDefault(r.learnedStartMechanic, false);
		learnedWhipMechanic = RecordUtils.GetValueOrDefault(r.learnedWhipMechanic, false);
		rateVersion = r.rateVersion;
		firstTimeEnergyGrant = RecordUtils.GetValueOrDefault(r.firstTimeEnergyGrant, false);
		// Unlike the other flags this defaults to true, so a record without it offers the
		// first-time energy bundle.
		isFirstTimeEnergyBundleAvailable = RecordUtils.GetValueOrDefault(r.isFirstTimeEnergyBundleAvailable, true);
		hasDeniedAndroidPermissions = RecordUtils.GetValueOrDefault(r.hasDeniedAndroidPermissions, false);
		dynamicDifficultyFudge = RecordUtils.GetValueOrDefault(r.dynamicDifficultyFudge, 0f);
		adsWatchedToday = RecordUtils.GetValueOrDefault(r.adsWatchedToday, 0);
		winStreak = RecordUtils.GetValueOrDefault(r.winStreak, 0);
		// These are copies, so later changes to the lists reach the record only through
		// GenerateRecord.
		unlockedAwardItems = new List<string>(r.unlockedAwardItems ?? new List<string>());
		claimedLiveEventAwards = new List<string>(r.claimedLiveEventAwards ?? new List<string>());
		hasSeenRaceSeasonCompletePopup = RecordUtils.GetValueOrDefault(r.hasSeenRaceSeasonCompletePopup, false);
	}

	public UserRecord GenerateRecord() {
		// The JSON round trip gives a separate copy, so filling it in below leaves _record
		// unchanged.
		UserRecord r = JsonConvert.DeserializeObject<UserRecord>(JsonConvert.SerializeObject(_record));
		r.deviceId = deviceId;
		r.facebookId = facebookId;
		r.age = age;
		r.nickName = nickName;
		r.email = email;
		r.gender = gender;
		r.profilePicUrl = profilePicUrl;
		r.cash = cash;
		r.premium = premium;
		r.energy = energy;
		r.highestIAPSpend = highestIAPSpend;
		r.totalIAPSpend = totalIAPSpend;
		r.installDate = installDate;
		r.totalMissions = totalMissions;
		r.parseObjectId = parseObjectId;
		r.ftuePhaseIndex = ftuePhaseIndex;
		r.learnedStartMechanic = learnedStartMechanic;
		r.learnedWhipMechanic = learnedWhipMechanic;
		r.rateVersion = rateVersion;
		r.firstTimeEnergyGrant = firstTimeEnergyGrant;
		r.isFirstTimeEnergyBundleAvailable = isFirstTimeEnergyBundleAvailable;
		r.hasDeniedAndroidPermissions = hasDeniedAndroidPermissions;
		r.dynamicDifficultyFudge = dynamicDifficultyFudge;
		r.adsWatchedToday = adsWatchedToday;
		r.winStreak = winStreak;
		// New lists again, so the returned record and this object never share a list.
		r.unlockedAwardItems = new List<string>(unlockedAwardItems);
		r.claimedLiveEventAwards = new List<string>(claimedLiveEventAwards);
		r.hasSeenRaceSeasonCompletePopup = hasSeenRaceSeasonCompletePopup;
		return r;
	}
}
