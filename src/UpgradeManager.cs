using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// One level of an upgrade: what it raises, by how much, and what it costs.
/// </summary>
public class Upgrade {
	public string id;
	public string name;
	/// <summary>"Speed", "Acceleration", "Stamina" or "Finish".</summary>
	public string attribute;
	public int level;
	public int cost_cash;
	public float boost;
	public int minutes;
}

/// <summary>
/// The horse upgrades, read from the upgrade data (id,name,attribute,level,cost_cash,boost,minutes; costs
/// are for tier 1 and grow with the tier), and the timed upgrades still running.
/// </summary>
public class UpgradeManager : MonoBehaviour, RecordWriter {
	public static UpgradeManager Instance;

	List<Upgrade> _upgrades;
	Dictionary<string, UpgradeRecord> _inProgress = new Dictionary<string, UpgradeRecord>();

	void Awake() {
		Instance = this;
	}

	List<Upgrade> Upgrades {
		get {
			if (_upgrades == null) {
				_upgrades = new List<Upgrade>();
				foreach (string[] c in DataRows.Read(TextAssetManager.Instance.UPGRADE_DATA.text, 7)) {
					_upgrades.Add(new Upgrade { id = c[0], name = c[1], attribute = c[2], level = int.Parse(c[3]), cost_cash = int.Parse(c[4]),
						boost = float.Parse(c[5], CultureInfo.InvariantCulture), minutes = int.Parse(c[6]) });
				}
			}
			return _upgrades;
		}
	}

	/// <summary>The ids of the upgrades a horse of the tier can have.</summary>
	public List<string> GetUpgradesList(int tier) {
		return Upgrades.Select(u => u.id).Distinct().ToList();
	}

	/// <summary>The next level of each of the active horse's upgrades for the attribute, at its tier's cost.</summary>
	IEnumerable<Upgrade> NextLevels(string attribute) {
		Horse horse = UserHorseManager.GetActiveHorse();
		if (horse == null) yield break;
		int tier = Math.Min(horse.tier, RegionDataManager.REGION_COUNT);
		foreach (Upgrade u in Upgrades) {
			if (u.attribute == attribute && u.level == horse.GetCurrentLevelIndexForUpgrade(u.id)) {
				yield return new Upgrade { id = u.id, name = u.name, attribute = u.attribute, level = u.level, cost_cash = u.cost_cash * tier, boost = u.boost, minutes = u.minutes };
			}
		}
	}

	/// <summary>The cheapest next level for the attribute, or null when every upgrade for it is done.</summary>
	public Upgrade GetAnyAvailableUpgradeForAttribute(string attribute) {
		return NextLevels(attribute).OrderBy(u => u.cost_cash).FirstOrDefault();
	}

	/// <summary>The strongest next level for the attribute the player has the cash for, or null.</summary>
	public Upgrade GetBestAffordableUpgradeForAttribute(string attribute) {
		uint cash = UserDataManager.Instance.userData.cash;
		return NextLevels(attribute).Where(u => u.cost_cash <= cash).OrderByDescending(u => u.boost).FirstOrDefault();
	}

	public bool AreAnyUpgradesInProgress() {
		TTDateTime now = TTDateTime.Now;
		return _inProgress.Values.Any(r => { TTDateTime done = RecordUtils.DeserializeDateTime(r.completionDate); return done != null && done > now; });
	}

	public void WriteRecord(MainRecord mainRecord) {
		mainRecord.upgradeManager = new UpgradeManagerRecord { inProgressUpgrades = new Dictionary<string, UpgradeRecord>(_inProgress) };
	}

	public void ReadRecord(MainRecord mainRecord) {
		UpgradeManagerRecord r = mainRecord.upgradeManager;
		_inProgress = new Dictionary<string, UpgradeRecord>(r != null && r.inProgressUpgrades != null ? r.inProgressUpgrades : new Dictionary<string, UpgradeRecord>());
	}
}

/// <summary>
/// The upgrades that take time to finish.
/// </summary>
public class TimedUpgradeManager {
	public static readonly TimedUpgradeManager Instance = new TimedUpgradeManager();

	public bool AreAnyUpgradesInProgress() {
		return UpgradeManager.Instance.AreAnyUpgradesInProgress();
	}
}
