using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Boards = System.Collections.Generic.Dictionary<LeaderboardInterface.LeaderboardType, LeaderboardInterface.Leaderboard>;

public class LeaderboardTests : EngineTest
{
	static JObject Score(string user, long score, long secondsAgo = 0)
	{
		return new JObject { ["userId"] = user, ["shard"] = 1, ["country"] = "US", ["tier"] = 1, ["score"] = score, ["metadata"] = new JObject { ["nickName"] = user }, ["epochTime"] = -secondsAgo };
	}

	[Fact]
	public void ScoresAreReportedRankedWithTiesAndCachedForTenMinutes()
	{
		StandInSettings.Section("android")["locale"] = "en-US";
		// Prizes are given for first and second place only, so third reads 0 cash.
		StandInSettings.Section("leaderboards")["prizes"] = JObject.Parse("{\"shard\": [{\"cash\": 5000, \"premium\": 50}, {\"cash\": 2500}]}");
		StandInSettings.Section("leaderboards")["scores"] = new JArray(Score("p2", 900), Score("p3", 900), Score("p4", 800), Score("p5", 700, 7 * 24 * 3600));
		Boot();
		Assert.True(EngineLoop.RunUntil(() => AWSManager.Instance.GetCognitoId() != null));
		UserDataManager.Instance.userData.nickName = "Me";
		Boards cur = null, prev = null;
		LeaderboardInterface.ReportScore(850, (c, p) => { cur = c; prev = p; });
		Assert.True(EngineLoop.RunUntil(() => cur != null));

		var global = cur[LeaderboardInterface.LeaderboardType.Global];
		// p2 and p3 tie at 900 on rank 1, own 850 is 2 and p4 at 800 is 3; week-old p5 appears
		// only on the previous board.
		Assert.Equal(new[] { 1, 1, 2, 3 }, global.entries.Select(e => e.rank));
		var own = global.entries.Single(e => e.isOwnEntry);
		Assert.Equal(850, own.score);
		Assert.Equal("Me", own.metadata.nickName);
		Assert.Equal(1, own.metadata.tier);
		Assert.Equal(5000, global.firstPrize.cash);
		Assert.Equal(2500, global.secondPrize.cash);
		Assert.Equal(0, global.thirdPrize.cash);
		Assert.Equal("US", cur[LeaderboardInterface.LeaderboardType.Region].region);
		Assert.Contains(LeaderboardInterface.LeaderboardType.League, cur.Keys);
		Assert.Equal(700, prev[LeaderboardInterface.LeaderboardType.Global].entries.Single().score);

		// A newer score of 1000 is posted straight to the service.
		TTWebServices.Leaderboard.Service.PostScores(new List<TTWebServices.Leaderboard.ScoreUpdate> {
			new TTWebServices.Leaderboard.ScoreUpdate { userId = "p6", shard = 1, country = "US", tier = 1, score = 1000, metadata = "{}", epochTime = TTDateTime.Now.UnixTime } }, null, null);
		EngineLoop.Step();
		cur = null;
		LeaderboardInterface.GetLeaderboards((c, p) => cur = c);
		// The callback runs without a loop step and lacks the new score, so the boards came from
		// the cache.
		Assert.Equal(900, cur[LeaderboardInterface.LeaderboardType.Global].entries[0].score);
		cur = null;
		// Passing true bypasses the cache and fetches through the loop.
		LeaderboardInterface.GetLeaderboards((c, p) => cur = c, true);
		Assert.True(EngineLoop.RunUntil(() => cur != null));
		Assert.Equal(1000, cur[LeaderboardInterface.LeaderboardType.Global].entries[0].score);
	}
}
