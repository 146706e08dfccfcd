// Stand-in for the game's leaderboard server and its client (TTWebServices.Leaderboard). No network:
// the server is played here and keeps the scores posted to it in memory, with more seeded from the
// "leaderboards" settings (an epochTime of 0 or less is that many seconds before now):
//   {"size": 100, "prizes": {"shard": [{"cash": 5000, "premium": 50}, ...], "region": [...], "cohort": [...]},
//    "scores": [{"userId": "p2", "shard": 1, "country": "US", "tier": 2, "score": 900, "metadata": {"nickName": "Bo"}, "epochTime": -604800}]}
// Periods are weeks from Monday 00:00 UTC. For the current week and the one before it answers a
// board of the shard, one of the player's region and one of the players on the player's tier
// (cohort): each player's best score once, highest first, the player's own marked. Answers come on
// a later frame; without a network, or for an update without a player, the failure callback runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace TTWebServices.Leaderboard
{
    public class ScoreUpdate
    {
        public string userId;
        public long shard;
        public string country;
        public int tier;
        public int racesRun;
        public long epochTime;
        public long score;
        public string metadata;
    }

    public class LeaderboardEntry
    {
        public string userId;
        public long score;
        public bool isOwnEntry;
        public string metadata;
        public string country;
    }

    public class Leaderboard
    {
        public long periodId;
        public long shard;
        public string leaderboardType;
        public string division;
        public long expiration;
        public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        public LeaderboardEntry ownRecord;
        public List<Dictionary<string, long>> prizes = new List<Dictionary<string, long>>();
        public bool prizesAwarded;
    }

    public class Response
    {
        public List<Leaderboard> leaderboards = new List<Leaderboard>();
    }

    public static class Service
    {
        const long Week = 7 * 24 * 3600;
        const long FirstMonday = 4 * 24 * 3600;
        static List<ScoreUpdate> _scores;

        static Service()
        {
            EngineLoop.Resetting += () => _scores = null;
        }

        static JObject Settings { get { return StandInSettings.Section("leaderboards"); } }

        public static void GetLeaderboards(string userId, long shard, string region, Action<Response> onSuccess, Action onFailure)
        {
            Answer(() => Boards(userId, shard, region), onSuccess, onFailure);
        }

        /// <summary>Keeps the scores and answers the boards of the first update's player; an update without a player fails.</summary>
        public static void PostScores(List<ScoreUpdate> updates, Action<Response> onSuccess, Action onFailure)
        {
            Answer(() =>
            {
                if (updates.Count == 0) return new Response();
                if (updates.Any(u => string.IsNullOrEmpty(u.userId))) return null;
                Scores.AddRange(updates);
                return Boards(updates[0].userId, updates[0].shard, updates[0].country);
            }, onSuccess, onFailure);
        }

        static void Answer(Func<Response> work, Action<Response> onSuccess, Action onFailure)
        {
            EngineLoop.RunOnMainThread(() =>
            {
                var response = Application.internetReachability == NetworkReachability.NotReachable ? null : work();
                if (response != null) onSuccess?.Invoke(response);
                else onFailure?.Invoke();
            });
        }

        static List<ScoreUpdate> Scores
        {
            get
            {
                if (_scores != null) return _scores;
                _scores = new List<ScoreUpdate>();
                foreach (var seeded in (Settings["scores"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var fields = (JObject)seeded.DeepClone();
                    if (fields["metadata"] is JObject meta) fields["metadata"] = meta.ToString(Newtonsoft.Json.Formatting.None);
                    var update = fields.ToObject<ScoreUpdate>();
                    update.metadata = update.metadata ?? "{}";
                    if (update.epochTime <= 0) update.epochTime += DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    _scores.Add(update);
                }
                return _scores;
            }
        }

        static long Period(long unixTime) { return (unixTime - FirstMonday) / Week; }

        static Response Boards(string userId, long shard, string region)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var response = new Response();
            foreach (var period in new[] { Period(now) - 1, Period(now) })
            {
                var best = Scores.Where(u => u.shard == shard && Period(u.epochTime) == period)
                    .GroupBy(u => u.userId).Select(g => g.OrderByDescending(u => u.score).First()).ToList();
                var own = best.FirstOrDefault(u => u.userId == userId);
                response.leaderboards.Add(Board("shard", null, best, period, shard, userId, now));
                response.leaderboards.Add(Board("region", region, best.Where(u => u.country == region), period, shard, userId, now));
                response.leaderboards.Add(Board("cohort", own == null ? null : "tier" + own.tier, best.Where(u => own != null && u.tier == own.tier), period, shard, userId, now));
            }
            return response;
        }

        static Leaderboard Board(string type, string division, IEnumerable<ScoreUpdate> scores, long period, long shard, string userId, long now)
        {
            var entries = scores.OrderByDescending(u => u.score)
                .Select(u => new LeaderboardEntry { userId = u.userId, score = u.score, isOwnEntry = u.userId == userId, metadata = u.metadata, country = u.country }).ToList();
            long expiration = FirstMonday + (period + 1) * Week;
            return new Leaderboard
            {
                periodId = period,
                shard = shard,
                leaderboardType = type,
                division = division,
                expiration = expiration,
                entries = entries.Take((int?)Settings["size"] ?? 100).ToList(),
                ownRecord = entries.FirstOrDefault(e => e.isOwnEntry),
                prizes = Settings["prizes"]?[type]?.ToObject<List<Dictionary<string, long>>>() ?? new List<Dictionary<string, long>>(),
                prizesAwarded = expiration <= now
            };
        }
    }
}
