using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

public class SpecialEventGraphic {
	public enum EVENT_GRAPHIC {
		ROSES,
		BLACK_EYED_SUSANS,
		CARNATIONS
	}
}

/// <summary>
/// The live event (race season): three tracks of 25 races in region 101, set by the remote data's
/// "timed_season" entry (name, start, end, graphic, flower sprite, races with mystery boxes, major
/// races with their badge sprites, and an optional special-race window). Season index arguments are
/// kept for the callers; there is one season at a time.
/// </summary>
public static class TimedSeasonManager {
	public const int RACES_PER_TRACK = 25;

	public enum Status {
		ACTIVE,
		COMPLETED,
		EXPIRED
	}

	/// <summary>True while the live-event screen shows a track's races rather than the track choice.</summary>
	public static bool InLiveSeasonScreenPhaseTwo;

	static JObject Season {
		get {
			JObject season;
			TTDynamicData.GetDynamicData().TryGetValue("timed_season", out season);
			return season ?? new JObject();
		}
	}

	static DateTime Date(string key) {
		return DateTime.Parse((string)Season[key], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
	}

	public static LocalizedString GetSeasonName(int seasonIndex = 0) {
		return iLoc.T((string)Season["name"] ?? "seasonName");
	}

	public static string GetCurrentSpriteNameForSeason(int seasonIndex = 0) {
		return (string)Season["sprite"] ?? string.Empty;
	}

	public static SpecialEventGraphic.EVENT_GRAPHIC GetEventEnumForSeason(int seasonIndex = -1) {
		return (SpecialEventGraphic.EVENT_GRAPHIC)Enum.Parse(typeof(SpecialEventGraphic.EVENT_GRAPHIC), (string)Season["graphic"] ?? "ROSES");
	}

	public static List<int> GetRaceIndexesWithMysteryBoxes() {
		JArray races = Season["mystery_box_races"] as JArray;
		return races == null ? new List<int>() : races.Select(r => (int)r).ToList();
	}

	/// <summary>The badge shown for a major race of the season; empty for other races.</summary>
	public static string GetSpriteNameFromRaceIndex(int raceIndex) {
		return (string)Season["majors"]?[raceIndex.ToString()] ?? string.Empty;
	}

	public static bool IsRaceAMajor(Mission mission) {
		return mission != null && Season["majors"]?[mission.idx.ToString()] != null;
	}

	public static TimeSpan TimeRemainingUntilEventExpiration() {
		TimeSpan left = Date("end") - DateTime.UtcNow;
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}

	/// <summary>Time left in the season's special-race window; zero when there is none or it is not open.</summary>
	public static TimeSpan TimeRemainingInSpecialRaceWindow() {
		if (Season["special_race_start"] == null || Season["special_race_end"] == null || !IsSeasonActive()) {
			return TimeSpan.Zero;
		}
		DateTime now = DateTime.UtcNow;
		return now < Date("special_race_start") ? TimeSpan.Zero : Date("special_race_end") - now;
	}

	/// <summary>Completed once every race of the three tracks is won; expired once the end date passes.</summary>
	public static Status GetSeasonStatus() {
		Mission next = RegionDataManager.Instance.GetCurSeasonalMission(RegionDataManager.LIVE_EVENT_REGION);
		if (next == null) {
			return Status.COMPLETED;
		}
		return DateTime.UtcNow >= Date("end") ? Status.EXPIRED : Status.ACTIVE;
	}

	public static bool IsSeasonActive() {
		return Season["start"] != null && DateTime.UtcNow >= Date("start") && GetSeasonStatus() == Status.ACTIVE;
	}
}
