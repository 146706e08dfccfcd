/*
 * Holds one horse's looks, attributes, upgrade levels and race stats, and converts it to and from
 * the HorseRecord kept in the saved game. The tier constructor sets defaults. The record
 * constructor starts from the defaults of the saved tier and replaces each field the record holds,
 * so a record missing fields still loads. GenerateRecord writes every field back. The colour tint
 * is stored as an eight-digit hex string and read back by ColorFromRGBAString. Maximum attributes
 * are never saved: they are recomputed from the minimums.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One of the player's horses, one per tier: its looks, attributes, upgrade levels and race stats.
/// </summary>
public class Horse {
	/// <summary>
	/// Saved by name and read back with Enum.TryParse; a missing or unknown name leaves the default
	/// ADULT.
	/// </summary>
	public enum LifeStage {
		NONE,
		UNBORN,
		BABY,
		FOAL,
		ADULT
	}

	/// <summary>A horse's attributes can be upgraded up to this many times its minimums.</summary>
	const float MAX_ATTRIBUTE_FACTOR = 2.0f;

	public string name;
	public string jockeyname;
	public string jockeycolor;
	public string jockeyskin;
	public string horsecolor;
	public string hybridtexturetwo;
	/// <summary>
	/// White leaves a coat untinted; HorseTextureHelper applies this tint only when it uses the
	/// hybrid coat.
	/// </summary>
	public Color hybridColorMod = Color.white;
	public string mane;
	public string tail;
	public string breed;
	public int number;
	public int tier;
	public float attr1;
	public float attr2;
	public float attr3;
	public float attr4;
	public float attr5;
	public float minAttr1;
	public float minAttr2;
	public float minAttr3;
	public float minAttr4;
	public float maxAttr1;
	public float maxAttr2;
	public float maxAttr3;
	public float maxAttr4;
	public LifeStage lifeStage = LifeStage.ADULT;
	public string bornDate;
	public string adultDate;
	public HorseStats stats = new HorseStats();

	/// <summary>
	/// Keyed by upgrade id; an id with no entry reads as level 1.
	/// </summary>
	Dictionary<string, int> _upgradeLevels = new Dictionary<string, int>();

	/// <summary>
	/// A new horse of the tier: attributes and their minimums at 100 per tier (special-event horses
	/// start at the first tier's strength).
	/// </summary>
	public Horse(int tier) {
		this.tier = tier;
		// Tier 3 gives 300. Any tier above REGION_COUNT (10), such as the live-event tier 101,
		// gives 100, the first tier's strength.
		float strength = 100f * (tier > RegionDataManager.REGION_COUNT ? 1 : tier);
		attr1 = attr2 = attr3 = attr4 = strength;
		minAttr1 = minAttr2 = minAttr3 = minAttr4 = strength;
		attr5 = 0f;
		name = "Horse " + tier;
		jockeyname = "Jockey " + tier;
		jockeycolor = "red";
		jockeyskin = "light";
		horsecolor = "bay";
		mane = "short";
		tail = "long";
		breed = "Thoroughbred";
		number = tier;
		// Must follow the minimums being set, e.g. a minimum of 300 gives a maximum of 600.
		ComputeMaxAttributeValues();
	}

	/// <summary>
	/// A record with no tier builds on tier 1's defaults; each ?? below keeps the default when the
	/// saved field is null.
	/// </summary>
	public Horse(HorseRecord r) : this(r.tier ?? 1) {
		name = r.name ?? name;
		jockeyname = r.jockeyname ?? jockeyname;
		jockeycolor = r.jockeycolor ?? jockeycolor;
		jockeyskin = r.jockeyskin ?? jockeyskin;
		horsecolor = r.horsecolor ?? horsecolor;
		// Taken as stored, null included; null or empty means no hybrid coat.
		hybridtexturetwo = r.hybridtexturetwo;
		Color mod;
		// A missing or malformed string keeps the white default.
		if (ColorFromRGBAString(r.hybridColorMod, out mod)) hybridColorMod = mod;
		mane = r.mane ?? mane;
		tail = r.tail ?? tail;
		breed = r.breed ?? breed;
		number = r.number ?? number;
		attr1 = r.attr1 ?? attr1;
		attr2 = r.attr2 ?? attr2;
		attr3 = r.attr3 ?? attr3;
		attr4 = r.attr4 ?? attr4;
		attr5 = r.attr5 ?? attr5;
		minAttr1 = r.minAttr1 ?? minAttr1;
		minAttr2 = r.minAttr2 ?? minAttr2;
		minAttr3 = r.minAttr3 ?? minAttr3;
		minAttr4 = r.minAttr4 ?? minAttr4;
		LifeStage stage;
		if (Enum.TryParse(r.lifeStage, out stage)) lifeStage = stage;
		bornDate = r.bornDate;
		adultDate = r.adultDate;
		stats = r.stats ?? stats;
		// Copies the saved levels, so later upgrades change only this horse's dictionary; no saved
		// levels gives an empty one.
		_upgradeLevels = new Dictionary<string, int>(r.upgradeLevels ?? new Dictionary<string, int>());
		// Minimums may have come from the record, so the maximums are derived again here.
		ComputeMaxAttributeValues();
	}

	public HorseRecord GenerateRecord() {
		return new HorseRecord {
			name = name, jockeyname = jockeyname, jockeycolor = jockeycolor, jockeyskin = jockeyskin,
			horsecolor = horsecolor, hybridtexturetwo = hybridtexturetwo, hybridColorMod = TTUtils.ColorToRGBAString(hybridColorMod),
			mane = mane, tail = tail, breed = breed, number = number, tier = tier,
			attr1 = attr1, attr2 = attr2, attr3 = attr3, attr4 = attr4, attr5 = attr5,
			minAttr1 = minAttr1, minAttr2 = minAttr2, minAttr3 = minAttr3, minAttr4 = minAttr4,
			lifeStage = lifeStage.ToString(), bornDate = bornDate, adultDate = adultDate,
			upgradeLevels = new Dictionary<string, int>(_upgradeLevels), stats = stats
		};
	}

	/// <summary>The level of the upgrade to buy next; 1 when none was bought.</summary>
	public int GetCurrentLevelIndexForUpgrade(string upgradeId) {
		int level;
		// Returns 1 for an upgrade never set.
		return _upgradeLevels.TryGetValue(upgradeId, out level) ? level : 1;
	}

	public void SetCurrentLevelIndexForUpgrade(string upgradeId, int levelIndex) {
		_upgradeLevels[upgradeId] = levelIndex;
	}

	public void ComputeMaxAttributeValues() {
		maxAttr1 = minAttr1 * MAX_ATTRIBUTE_FACTOR;
		maxAttr2 = minAttr2 * MAX_ATTRIBUTE_FACTOR;
		maxAttr3 = minAttr3 * MAX_ATTRIBUTE_FACTOR;
		maxAttr4 = minAttr4 * MAX_ATTRIBUTE_FACTOR;
	}

	static bool ColorFromRGBAString(string hex, out Color color) {
		color = Color.white;
		uint v;
		// Accepts exactly eight hex digits in RRGGBBAA order; anything else returns false with
		// white.
		if (string.IsNullOrEmpty(hex) || hex.Length != 8 || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out v)) return false;
		// "FF800080" gives red 1, green 128/255 ≈ 0.50, blue 0 and alpha ≈ 0.50.
		color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
		return true;
	}
}

/// <summary>
/// A horse's race record: starts, placings, best times and total earnings.
/// </summary>
public class HorseStats {
	public int starts;
	public int firsts;
	public int seconds;
	public int thirds;
	/// <summary>999 stands for no time recorded.</summary>
	public float fastestFull = 999f;
	public float fastestSprint = 999f;
	public int totalEarnings;
}
