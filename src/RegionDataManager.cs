using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhotoFinish.Storage;

/// <summary>
/// The regions (tiers 1 to 10 and the special live-event region 101), each player's progress through
/// their missions, which are locked, and which popups were seen.
/// </summary>
public class RegionDataManager : MonoBehaviour, RecordWriter {
	public const int REGION_COUNT = 10;
	public const int LIVE_EVENT_REGION = 101;

	public static RegionDataManager Instance;

	public readonly int MAX_REGIONS = REGION_COUNT;
	public readonly int[] SPECIAL_REGIONS = { LIVE_EVENT_REGION };

	public int CUR_REGION = 1;
	public int CUR_VIEWING_REGION = 1;

	List<Mission> _missions;
	Dictionary<int, RegionRecord> _regions = new Dictionary<int, RegionRecord>();

	void Awake() {
		Instance = this;
	}

	List<Mission> Missions {
		get {
			if (_missions == null) {
				_missions = Mission.Parse(TextAssetManager.Instance.MISSION_DATA.text);
			}
			return _missions;
		}
	}

	RegionRecord Region(int region) {
		if (region < 0) region = CUR_REGION;
		RegionRecord r;
		if (!_regions.TryGetValue(region, out r)) {
			r = new RegionRecord { index = region, isLocked = region > 1 && !SPECIAL_REGIONS.Contains(region) };
			_regions[region] = r;
		}
		return r;
	}

	static int CurrentIndex(RegionRecord r, string type) {
		switch (type) {
			case "ftue": return r.curIdxFTUE ?? 1;
			case "amateur": return r.curIdxAmateur ?? 1;
			case "major": return r.curIdxMajor ?? 1;
			case "training": return r.curIdxTraining ?? 1;
			default: return r.curIdxSeasonal ?? 1;
		}
	}

	static void SetIndex(RegionRecord r, string type, int idx) {
		switch (type) {
			case "ftue": r.curIdxFTUE = idx; break;
			case "amateur": r.curIdxAmateur = idx; break;
			case "major": r.curIdxMajor = idx; break;
			case "training": r.curIdxTraining = idx; break;
			default: r.curIdxSeasonal = idx; break;
		}
	}

	int Count(int region, string type) {
		return Missions.Count(m => m.region == region && m.type == type);
	}

	/// <summary>The region's current mission of that type; null once all of them are done.</summary>
	Mission Current(int region, string type) {
		if (region < 0) region = CUR_REGION;
		int idx = CurrentIndex(Region(region), type);
		return Missions.FirstOrDefault(m => m.region == region && m.type == type && m.idx == idx);
	}

	public Mission GetCurFTUEMission(int region = -1) { return Current(region, "ftue"); }
	public Mission GetCurAmateurMission(int region = -1) { return Current(region, "amateur"); }
	public Mission GetCurMajorMission(int region = -1) { return Current(region, "major"); }
	public Mission GetCurTrainingMission(int region = -1) { return Current(region, "training"); }
	public Mission GetCurSeasonalMission(int region = -1) { return Current(region, "seasonal"); }
	/// <summary>The live event's repeatable training races (the grind).</summary>
	public Mission GetCurSeasonalTrainingMission(int region = -1) { return Current(region, "training"); }

	public int GetCurrentMajorMissionIndex(int region = -1) {
		return CurrentIndex(Region(region), "major");
	}

	/// <summary>
	/// Moves the mission's region on to its next mission of that type. Training races repeat once
	/// the last is done. Winning a region's last major race unlocks the next region and its horse.
	/// </summary>
	public void CompleteMission(Mission m) {
		RegionRecord r = Region(m.region);
		int next = m.idx + 1;
		if (m.type == "training" && next > Count(m.region, "training")) {
			next = 1;
		}
		SetIndex(r, m.type, next);
		if (m.type == "major" && IsRegionDefeated(m.region) && m.region < MAX_REGIONS && GetIsRegionLocked(m.region + 1)) {
			Region(m.region + 1).isLocked = false;
			UserHorseManager.MakeHorseAvailable(m.region + 1);
		}
		PersistentData.SetDirty(false);
	}

	public void ChangeCurRegion(int region) {
		CUR_REGION = region;
	}

	public void ChangeCurViewingRegion(int region) {
		CUR_VIEWING_REGION = region;
	}

	public bool GetIsRegionLocked(int region) {
		return Region(region).isLocked ?? false;
	}

	public int GetMaxRegionUnlocked() {
		int max = 1;
		for (int i = 1; i <= MAX_REGIONS; i++) {
			if (!GetIsRegionLocked(i)) max = i;
		}
		return max;
	}

	/// <summary>A region is defeated once all its major races are won.</summary>
	public bool IsRegionDefeated(int region) {
		int majors = Count(region, "major");
		return majors > 0 && GetCurrentMajorMissionIndex(region) > majors;
	}

	/// <summary>The championship (the major races) opens once all amateur races are won.</summary>
	public bool IsChampionshipUnlockedInRegion(int region) {
		int amateurs = Count(region, "amateur");
		return amateurs > 0 && CurrentIndex(Region(region), "amateur") > amateurs;
	}

	public bool HasSeenRegionDefeatedPopup(int region) { return Region(region).sawDefeatedPopup ?? false; }
	public bool HasSeenBreedingPopupInRegion(int region) { return Region(region).sawBreedingPopup ?? false; }
	public bool HasSeenChampionshipUnlockedPopup(int region) { return Region(region).sawChampionshipPopup ?? false; }
	public void SetHasSeenRegionDefeatedPopup(int region) { Region(region).sawDefeatedPopup = true; PersistentData.SetDirty(false); }
	public void SetHasSeenRegionBreedingPopup(int region) { Region(region).sawBreedingPopup = true; PersistentData.SetDirty(false); }
	public void SetHasSeenChampionshipUnlockedPopup(int region) { Region(region).sawChampionshipPopup = true; PersistentData.SetDirty(false); }

	/// <summary>
	/// Where the player is among the missions of that type, e.g. "RACE 7 OF 25"; the live event counts
	/// within each of its tracks of 25 races.
	/// </summary>
	public string GetFriendlyCountStringForMissionProgress(string type, int region) {
		int idx = CurrentIndex(Region(region), type);
		int total = Count(region, type);
		if (type == "seasonal") {
			total = TimedSeasonManager.RACES_PER_TRACK;
			idx = (idx - 1) % total + 1;
		}
		return iLoc.T("missionProgressCount", new iLocHash("current", idx.ToString(), "total", total.ToString()));
	}

	public void WriteRecord(MainRecord mainRecord) {
		mainRecord.regionDataManagerRecord = new RegionDataManagerRecord {
			currentRegionIdx = CUR_REGION,
			regions = new Dictionary<int, RegionRecord>(_regions)
		};
	}

	public void ReadRecord(MainRecord mainRecord) {
		RegionDataManagerRecord r = mainRecord.regionDataManagerRecord ?? new RegionDataManagerRecord();
		_regions = new Dictionary<int, RegionRecord>(r.regions ?? new Dictionary<int, RegionRecord>());
		CUR_REGION = RecordUtils.GetValueOrDefault(r.currentRegionIdx, 1);
		CUR_VIEWING_REGION = CUR_REGION;
	}
}
