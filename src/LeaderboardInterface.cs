/*
 * Fetches and posts leaderboard scores through the leaderboard web service and turns the raw
 * replies into Leaderboard objects, split into a current-week and a previous-week dictionary.
 * GetLeaderboards and ReportScore both pass the service reply through fromRawLeaderboards. Each
 * stores any non-empty result in the shared static _localCache and hands it to
 * callbackWithDictionaries, which calls the caller's callback. GetLeaderboards reuses that cache
 * for ten minutes unless forced, so a successful score post also refreshes what the next fetch
 * returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

public class LeaderboardInterface {
	
	/// <summary>
	/// Last non-empty parsed result from either a fetch or a score post, with the time it was
	/// stored; null until the first such reply.
	/// </summary>
	private static LeaderboardCached _localCache;
	/// <summary>
	/// Shard id sent with every request and score update; a "shard" leaderboard from any other
	/// shard is dropped while parsing.
	/// </summary>
	private static long _shard = 1L;
	public static void GetLeaderboards(Action<Dictionary<LeaderboardType, Leaderboard>, Dictionary<LeaderboardType, Leaderboard>> cb, bool force = false) {

		// The cache is used when the call is not forced and the cache is under ten minutes old,
		// e.g. one stored at 12:00 is reused until 12:10.
		if (!force && _localCache != null && _localCache.date.AddMinutes(10d) > TTDateTime.Now) {
			Logger.Info("Using local leaderboards", "orange");
			callbackWithDictionaries(_localCache.leaderboards, cb);
			return;
		}
		
		TTWebServices.Leaderboard.Service.GetLeaderboards(AWSManager.Instance.GetCognitoId(), _shard, TTNativeUtils.Instance.GetLocaleInfo().Region, 
			response => {
				
			List<Leaderboard> leaderboards = fromRawLeaderboards(response.leaderboards);
			
			Logger.Info("Using live leaderboards", "orange");
			// Cache the leaderboard
			if (leaderboards != null && leaderboards.Count > 0) {
				// An empty reply leaves the previous cache in place, but cb still receives the two
				// empty dictionaries.
				_localCache = new LeaderboardCached(TTDateTime.Now, leaderboards);
			}
			
			callbackWithDictionaries(leaderboards, cb);
			
			return;
			}, 
			null);
	}

	/// <summary>
	/// Builds one score update for the current user and active horse and posts it. On success the
	/// returned leaderboards refresh the cache and go to cb if one was given; on failure
	/// failCallback receives the score that was not posted.
	/// </summary>
	public static void ReportScore(long score, Action<Dictionary<LeaderboardType, Leaderboard>, Dictionary<LeaderboardType, Leaderboard>> cb = null, Action<long> failCallback = null) {
		int tier = RegionDataManager.Instance.GetMaxRegionUnlocked();
		Horse activeHorse = UserHorseManager.GetActiveHorse();
		Metadata metadata = new Metadata();
		metadata.nickName = UserDataManager.Instance.userData.nickName;
		metadata.horseColor = activeHorse.horsecolor;
		metadata.jockeyColor = activeHorse.jockeycolor;
		metadata.tier = tier;
		metadata.horseColorMod = string.Empty;
		// A horse with a second hybrid texture reports that texture as its colour, plus the colour
		// modifier as an RGBA string; otherwise horseColorMod stays empty.
		if (!string.IsNullOrEmpty(activeHorse.hybridtexturetwo)) {
			metadata.horseColor = activeHorse.hybridtexturetwo;
			metadata.horseColorMod = TTUtils.ColorToRGBAString(activeHorse.hybridColorMod);
		}

		metadata.profilePicUrl = UserDataManager.Instance.userData.profilePicUrl;
		List<TTWebServices.Leaderboard.ScoreUpdate> updates = new List<TTWebServices.Leaderboard.ScoreUpdate>();
		TTWebServices.Leaderboard.ScoreUpdate update = new TTWebServices.Leaderboard.ScoreUpdate();
		update.userId = AWSManager.Instance.GetCognitoId();
		update.shard = _shard;
		update.country = TTNativeUtils.Instance.GetLocaleInfo().Region;
		update.tier = tier;
		update.racesRun = activeHorse.stats.starts;
		update.epochTime = new TTDateTime(DateTime.UtcNow).UnixTime;
		update.score = score;
		// Metadata travels as a JSON string inside the update, and fromRawEntry reads it back for
		// each entry.
		update.metadata = JsonConvert.SerializeObject(metadata);
		updates.Add(update);

		TTWebServices.Leaderboard.Service.PostScores(updates, 
			response => {
				List<Leaderboard> leaderboards = fromRawLeaderboards(response.leaderboards);
				if (leaderboards != null && leaderboards.Count > 0) {
					_localCache = new LeaderboardCached(TTDateTime.Now, leaderboards);
				}
				
				if (cb != null) {
					callbackWithDictionaries(leaderboards, cb);
				}
				
				return;
			}, 
			() => {
				Logger.Error("Failure when attempting to post score!");
				if(failCallback != null) failCallback.Invoke(score);
				return;
			});
	}
	
	public class Metadata {
		public string nickName;
		public string horseColor;
		public string jockeyColor;
		public string horseColorMod;
		public int tier;
		public string profilePicUrl;
	}
	
	public class Prize {
		public long premium = 0;
		public long cash = 0;
	}
	
	public class Leaderboard {
		/// <summary>
		/// Holds the raw periodId, which fromRawLeaderboards also uses to tell current weeks from
		/// previous ones.
		/// </summary>
		public long season;
		public TTDateTime periodExpiration;
		public LeaderboardInterface.LeaderboardType type;
		public long ownScore;
		
		public bool isForCurrentWeek = false;
		public bool prizesAwarded;
		public string region;
		
		public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
		public Prize firstPrize = new  Prize();
		public Prize secondPrize = new  Prize();
		public Prize thirdPrize = new  Prize();
	}
	
	public class LeaderboardEntry {
		public int rank;
		public long score;
		public bool isOwnEntry;
		public string countryCode;
		public Metadata metadata;
	}
	
	public enum LeaderboardType {
		Global,
		Region,
		League
	}
	
	/// <summary>
	/// Pairs the parsed leaderboards with the time they were received, for the ten-minute check in
	/// GetLeaderboards.
	/// </summary>
	public class LeaderboardCached{
		public TTDateTime date;
		public List<Leaderboard> leaderboards;
		
		public LeaderboardCached(TTDateTime theDate, List<Leaderboard> theLeaderboards){
			this.date = theDate;
			this.leaderboards = theLeaderboards;
		}
	}
	
	// Private Functions
	private static void callbackWithDictionaries(List<Leaderboard> leaderboards, Action<Dictionary<LeaderboardType, Leaderboard>, Dictionary<LeaderboardType, Leaderboard>> cb) {
		var cur = new Dictionary<LeaderboardType, Leaderboard>();
		var prev = new Dictionary<LeaderboardType, Leaderboard>();
		// Each type is expected at most once per group, since Dictionary.Add throws on a repeated
		// key and that throw is outside the try below.
		foreach (var leaderboard in leaderboards) {
			if (leaderboard.isForCurrentWeek) {
				cur.Add(leaderboard.type, leaderboard);
			}
			else {
				prev.Add(leaderboard.type, leaderboard);
			}
		}

		// Exceptions from the caller's callback are logged and swallowed so they do not escape
		// into the service response handler.
		try {
			cb(cur, prev);
		}
		catch (Exception e) {
			Logger.Error("Exception thrown in callback function");
			Logger.Exception(e);
		}
		
		return;
	}

	private static List<Leaderboard> fromRawLeaderboards(List<TTWebServices.Leaderboard.Leaderboard> rawLeaderboards) {
		var leaderboards = new List<Leaderboard>();

		// Find the most recent period among the received leaderboards
		var maxPeriodId = 0L;
		// The highest periodId is taken over all raw leaderboards, including ones that are later
		// skipped for their type or shard.
		foreach (var rawLeaderboard in rawLeaderboards) {
			maxPeriodId = Math.Max(maxPeriodId, rawLeaderboard.periodId);
		}

		foreach (var rawLeaderboard in rawLeaderboards) {
			var leaderboard = new Leaderboard();

			var rank = 0;
			var curScore = Int64.MaxValue;
			foreach (var rawEntry in rawLeaderboard.entries) {
				try {
					// This leaderboard was in the middle of updating, so ranks may not be proper at parse time
					if (rawEntry.score < curScore) {
						// Ranks are dense: scores 500, 500, 400 give ranks 1, 1, 2, because rank
						// rises only when a score drops below the previous one. Rank and curScore
						// change before fromRawEntry runs, so an entry that fails to parse still
						// uses up its rank.
						rank += 1;
					}
					curScore = rawEntry.score;
					
					var entry = fromRawEntry(rawEntry, rank);
					
					leaderboard.entries.Add(entry);
				}
				catch (Exception e) {
					Logger.Exception(e);
				}
			}

			leaderboard.ownScore = rawLeaderboard.ownRecord == null ? 0 : rawLeaderboard.ownRecord.score;

			// Service type names map to enum values; an unknown type, or a shard leaderboard for
			// another shard, is skipped with continue and never added.
			switch (rawLeaderboard.leaderboardType) {
			case "shard":
				leaderboard.type = LeaderboardType.Global;
				if (rawLeaderboard.shard != _shard) {
					Logger.Error("Got an unexpected leaderboard shard: " + rawLeaderboard.shard );
					continue;
				}
				break;
			case "region":
				leaderboard.type = LeaderboardType.Region;
				leaderboard.region = rawLeaderboard.division;
				break;
			case "cohort":
				leaderboard.type = LeaderboardType.League;
				break;
			default:
				Logger.Error("Got an unexpected leaderboard type: " + rawLeaderboard.leaderboardType);
				continue;
			}

			// periodId increments during the middle of a week, so if that is the most recent periodId we've seen for
			// a leaderboard we can safely assume that this leaderboard is for the current week
			if (rawLeaderboard.periodId == maxPeriodId) {
				leaderboard.isForCurrentWeek = true;
			}
			else if (rawLeaderboard.periodId < (maxPeriodId - 1)) {
				Logger.Warning(String.Format("Received a leaderboard that was {0} periods old.  Ignoring.",
											maxPeriodId - rawLeaderboard.periodId));
				continue;
			}

			leaderboard.periodExpiration = TTDateTime.FromUnixTime(rawLeaderboard.expiration);
			leaderboard.season = rawLeaderboard.periodId;
			leaderboard.prizesAwarded = rawLeaderboard.prizesAwarded;
			leaderboard.firstPrize = fromRawPrizes(0, rawLeaderboard.prizes);
			leaderboard.secondPrize = fromRawPrizes(1, rawLeaderboard.prizes);
			leaderboard.thirdPrize = fromRawPrizes(2, rawLeaderboard.prizes);

			leaderboards.Add(leaderboard);
		}

		return leaderboards;
	}

	private static LeaderboardEntry fromRawEntry(TTWebServices.Leaderboard.LeaderboardEntry rawEntry, int rank) {
		var entry = new LeaderboardEntry {
			score = rawEntry.score,
			isOwnEntry = rawEntry.isOwnEntry,
			metadata = JsonConvert.DeserializeObject<Metadata>(rawEntry.metadata),
			rank = rank,
			countryCode = rawEntry.country
		};

		return entry;
	}
	
	/// <summary>
	/// Index 0, 1 or 2 picks the first, second or third prize; a missing index, or a missing cash
	/// or premium key, leaves that amount at zero.
	/// </summary>
	private static Prize fromRawPrizes(int index, List<Dictionary<string, long>> prizes) {
		var prize = new Prize();

		if (prizes.Count > index) {
			var rawPrize = prizes[index];
		
			if (rawPrize.ContainsKey("cash"))
				prize.cash = rawPrize["cash"];
			if (rawPrize.ContainsKey("premium"))
				prize.premium = rawPrize["premium"];
		}
		
		return prize;
	}
}
