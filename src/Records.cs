/*
 * Holds the plain classes that Json.NET writes to and reads from the saved game. Nearly every
 * field is nullable or a reference, so a field absent from an older file reads as null. Each
 * reader then substitutes its default, as the Horse and RegionDataManager readers do with ??.
 */
using System.Collections.Generic;

/// <summary>
/// The whole saved game: one record per RecordWriter.
/// </summary>
public class MainRecord {
	public UserRecord user;
	public RegionDataManagerRecord regionDataManagerRecord;
	public UserHorseManagerRecord horseManagerRecord;
	public LocalizationRecord localization;
	public UpgradeManagerRecord upgradeManager;
}

public class LocalizationRecord {
	public string language;
}

public class UserHorseManagerRecord {
	public int? activeHorseTier;
	public Dictionary<int, HorseRecord> horses;
}

public class HorseRecord {
	public string name;
	public string jockeyname;
	public string jockeycolor;
	public string jockeyskin;
	public string horsecolor;
	public string hybridtexturetwo;
	/// <summary>
	/// The tint as eight hex digits, RRGGBBAA.
	/// </summary>
	public string hybridColorMod;
	public string mane;
	public string tail;
	public string breed;
	public int? number;
	public int? tier;
	public float? attr1;
	public float? attr2;
	public float? attr3;
	public float? attr4;
	public float? attr5;
	public float? minAttr1;
	public float? minAttr2;
	public float? minAttr3;
	public float? minAttr4;
	/// <summary>
	/// The LifeStage name, e.g. "FOAL".
	/// </summary>
	public string lifeStage;
	public string bornDate;
	public string adultDate;
	public Dictionary<string, int> upgradeLevels;
	public HorseStats stats;
}

public class RegionDataManagerRecord {
	public int? currentRegionIdx;
	public Dictionary<int, RegionRecord> regions;
}

public class RegionRecord {
	public int index;
	/// <summary>
	/// Null reads as unlocked. Regions created in play set this explicitly: locked above region 1
	/// unless special.
	/// </summary>
	public bool? isLocked;
	/// <summary>
	/// A null index means the first mission of that type.
	/// </summary>
	public int? curIdxFTUE;
	public int? curIdxAmateur;
	public int? curIdxMajor;
	public int? curIdxTraining;
	public int? curIdxSeasonal;
	public bool? sawDefeatedPopup;
	public bool? sawBreedingPopup;
	public bool? sawChampionshipPopup;
}

public class UpgradeManagerRecord {
	/// <summary>Timed upgrades still running, keyed by upgrade name.</summary>
	public Dictionary<string, UpgradeRecord> inProgressUpgrades;
}

public class UpgradeRecord {
	public string completionDate;
}
