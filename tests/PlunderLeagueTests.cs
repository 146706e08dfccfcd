/*
 * Checks that boot reports a launch event and that ReportEngagement reports an engagement. The
 * events host is redirected to a LoopbackServer, and the recorded request paths and query strings
 * are compared.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class PlunderLeagueTests : EngineTest
{
	[Fact]
	public void LaunchAndEngagementAreReportedWithTheirQuery()
	{
		using (var server = new LoopbackServer())
		{
			server.Bodies["/api/event"] = "{}";
			StandInSettings.Section("web")["hosts"] = new JObject { ["e.meedmobile.com"] = server.Address };
			// The stored IP address is sent as ip_address in every query.
			PlayerPrefs.SetString("jalvenex.ipaddress", "10.0.0.7");
			Boot();
			Assert.True(EngineLoop.RunUntil(() => server.Requests.Count == 1));
			Assert.Equal("/api/event?type=launch&client_app=horseracing&ip_address=10.0.0.7", server.Requests.Single());

			// 1500 goes out as value01 under the name leaderboard_earnings.
			PlunderLeague.ReportEngagement(1500);
			Assert.True(EngineLoop.RunUntil(() => server.Requests.Count == 2));
			Assert.Equal("/api/event?type=engagement&client_app=horseracing&ip_address=10.0.0.7&name=leaderboard_earnings&value01=1500", server.Requests.Last());
		}
	}
}
