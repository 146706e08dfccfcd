using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class RemoteDataTests : EngineTest
{
	[Fact]
	public void ResourcesPointAtConfigsThatAreDownloadedCombinedAndCached()
	{
		using (var server = new LoopbackServer())
		{
			server.Bodies["/a.json"] = "{\"variables\": {\"dynamicDifficultyBump\": 5, \"maxWatchToEarnPerSession\": 3}, \"timed_season\": {\"name\": \"seasonName1\"}, \"shared\": {}}";
			server.Bodies["/b.json"] = "{\"purchase_behaviour\": {\"show_free_horseshoes_button\": true}, \"shared\": {}}";
			StandInSettings.Section("web")["hosts"] = new JObject { ["config.test"] = server.Address };
			// Two entries share a URL, one points at a path the server answers with 404, and one
			// is not remote_data. By the time the download is reported, the server has seen two
			// requests.
			StandInSettings.Section("swrve")["resources"] = JObject.Parse(@"{
				""a"": {""item_class"": ""remote_data"", ""url"": ""http://config.test/a.json""},
				""a_again"": {""item_class"": ""remote_data"", ""url"": ""http://config.test/a.json""},
				""b"": {""item_class"": ""remote_data"", ""url"": ""http://config.test/b.json""},
				""off"": {""item_class"": ""remote_data"", ""url"": ""http://config.test/empty.json""},
				""other"": {""item_class"": ""offer""}}");
			Dictionary<string, JObject> downloaded = null;
			TTDynamicData.OnDataDownloaded += d => downloaded = d;
			Boot();
			// Until the download lands, the shipped value of 2 is in effect.
			Assert.Equal(2f, TTRuntime.Instance.Variables.dynamicDifficultyBump);
			Assert.True(EngineLoop.RunUntil(() => downloaded != null));

			Assert.Equal(2, server.Requests.Count);
			// "shared" appears in both a.json and b.json, so it is left out of the merged result.
			Assert.False(downloaded.ContainsKey("shared"), "a key two configs send is dropped");
			Assert.Equal(5f, TTRuntime.Instance.Variables.dynamicDifficultyBump);
			Assert.True(TTRuntime.Instance.PurchaseBehaviour.show_free_horseshoes_button);
			Assert.NotNull(TextAssetCache.Read("trashstash"));

			// After the restart, maxWatchToEarnPerSession is 3, read from the cache the download
			// wrote.
			Restart();
			Assert.Equal(3, TTRuntime.Instance.Variables.maxWatchToEarnPerSession);
		}
	}

	[Fact]
	public void InvalidDataIsNeitherUsedNorCached()
	{
		// The cache starts with a config holding only variables.
		TextAssetCache.Write("{\"variables\": {\"maxWatchToEarnPerSession\": 1}}", "trashstash");
		using (var server = new LoopbackServer())
		{
			server.Bodies["/partial.json"] = "{\"variables\": {\"maxWatchToEarnPerSession\": 7}}";
			StandInSettings.Section("web")["hosts"] = new JObject { ["config.test"] = server.Address };
			StandInSettings.Section("swrve")["resources"] = JObject.Parse(@"{""p"": {""item_class"": ""remote_data"", ""url"": ""http://config.test/partial.json""}}");
			bool downloaded = false;
			TTDynamicData.OnDataDownloaded += d => downloaded = true;
			Boot();
			// At boot that partial cache is not used: the shipped 20 applies and the cache is
			// cleared.
			Assert.Equal(20, TTRuntime.Instance.Variables.maxWatchToEarnPerSession);
			Assert.Null(TextAssetCache.Read("trashstash"));
			Assert.True(EngineLoop.RunUntil(() => server.Requests.Count == 1));
			// The download serves the same kind of partial config. Half a second later it still
			// has neither raised OnDataDownloaded nor been cached.
			EngineLoop.Run(0.5f);
			Assert.False(downloaded);
			Assert.Null(TextAssetCache.Read("trashstash"));
		}
	}
}
