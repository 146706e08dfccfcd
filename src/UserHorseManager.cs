using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player's horses, one per tier, and which of them is active.
/// </summary>
public class UserHorseManager : RecordWriter {
	public static readonly UserHorseManager Instance = new UserHorseManager();

	readonly Dictionary<int, Horse> _horses = new Dictionary<int, Horse>();
	int _activeTier = 1;

	public static Horse GetActiveHorse() {
		return GetHorseByTier(Instance._activeTier);
	}

	/// <summary>Null when the player has no horse of that tier.</summary>
	public static Horse GetHorseByTier(int tier) {
		Horse horse;
		return Instance._horses.TryGetValue(tier, out horse) ? horse : null;
	}

	/// <summary>The first horse still in foal training, or null.</summary>
	public static Horse GetFoalIfExists() {
		return Instance._horses.Values.FirstOrDefault(h => h.lifeStage == Horse.LifeStage.FOAL);
	}

	/// <summary>
	/// Breeding is open when the next tier's horse is still a baby and the active horse is an adult.
	/// </summary>
	public static bool IsBreedingAvailable() {
		Horse next = GetHorseByTier(RegionDataManager.Instance.CUR_REGION + 1);
		Horse active = GetActiveHorse();
		return next != null && next.lifeStage == Horse.LifeStage.BABY && active != null && active.lifeStage == Horse.LifeStage.ADULT;
	}

	public static void SetActiveTier(int tier) {
		Instance._activeTier = tier;
		PhotoFinish.Storage.PersistentData.SetDirty(false);
	}

	/// <summary>The tier's horse can now be bred.</summary>
	public static void MakeHorseAvailable(int tier) {
		Horse horse = GetHorseByTier(tier);
		if (horse != null && horse.lifeStage == Horse.LifeStage.UNBORN) {
			horse.lifeStage = Horse.LifeStage.BABY;
		}
	}

	public void WriteRecord(MainRecord mainRecord) {
		mainRecord.horseManagerRecord = new UserHorseManagerRecord {
			activeHorseTier = _activeTier,
			horses = _horses.ToDictionary(kv => kv.Key, kv => kv.Value.GenerateRecord())
		};
	}

	/// <summary>
	/// A tier without a horse gets a new one: grown in an open tier, unborn in a locked one. Special-event
	/// tiers get an empty place (NONE) until one is created. Needs the regions read first.
	/// </summary>
	public void ReadRecord(MainRecord mainRecord) {
		UserHorseManagerRecord r = mainRecord.horseManagerRecord ?? new UserHorseManagerRecord();
		_horses.Clear();
		foreach (var kv in r.horses ?? new Dictionary<int, HorseRecord>()) {
			_horses[kv.Key] = new Horse(kv.Value);
		}
		for (int tier = 1; tier <= RegionDataManager.Instance.MAX_REGIONS; tier++) {
			if (!_horses.ContainsKey(tier)) {
				_horses[tier] = new Horse(tier) { lifeStage = RegionDataManager.Instance.GetIsRegionLocked(tier) ? Horse.LifeStage.UNBORN : Horse.LifeStage.ADULT };
			}
		}
		foreach (int tier in RegionDataManager.Instance.SPECIAL_REGIONS) {
			if (!_horses.ContainsKey(tier)) {
				_horses[tier] = new Horse(tier) { lifeStage = Horse.LifeStage.NONE };
			}
		}
		_activeTier = RecordUtils.GetValueOrDefault(r.activeHorseTier, 1);
	}
}
