using System.Linq;
using Parse;
using PhotoFinish.Storage;
using UnityEngine;
using Xunit;

public class CloudSaveTests : EngineTest
{
	static User Player { get { return UserDataManager.Instance.userData; } }
	/// <summary>
	/// Lists the object id of every row stored under the class name UserDataManager, blocking on
	/// Result, so equality with a one-element array proves exactly one row exists.
	/// </summary>
	static string[] SavedIds() { return ParseObject.GetQuery("UserDataManager").FindAsync().Result.Select(o => o.ObjectId).ToArray(); }

	[Fact]
	public void AQueuedSaveWaitsForTheThirtySecondCheck()
	{
		Boot();
		CloudSaveManager.Instance.DoCloudSave();
		// After 29 seconds nothing is written, and the 2-second window that follows brackets the
		// check.
		EngineLoop.Run(29f);
		Assert.Null(Player.parseObjectId);
		Assert.True(EngineLoop.RunUntil(() => Player.parseObjectId != null, 2f));
		Assert.Equal(new[] { Player.parseObjectId }, SavedIds());
	}

	[Fact]
	public void AForcedSaveStoresTheObjectIdThatLaterSavesReuseAfterARestart()
	{
		Boot();
		CloudSaveManager.Instance.DoCloudSave(true);
		Assert.True(EngineLoop.RunUntil(() => Player.parseObjectId != null, 1f));
		string id = Player.parseObjectId;
		// Writes local data to DataPath, which Restart keeps, so the stored object id is loaded
		// again.
		PersistentData.Save();

		Restart();
		Assert.Equal(id, Player.parseObjectId);
		Player.cash = 1234;
		CloudSaveManager.Instance.DoCloudSave(true);
		// 31 seconds also lets the queued check run, and a single id afterwards shows the second
		// save updated the first row rather than adding one.
		EngineLoop.Run(31f);
		Assert.Equal(new[] { id }, SavedIds());
		Assert.Contains("\"cash\":1234", ParseObject.GetQuery("UserDataManager").GetAsync(id).Result.Get<string>("userData"));
	}

	[Fact]
	public void ASuspendedCheckerSavesNothingUntilResumed()
	{
		Boot();
		CloudSaveManager.Instance.DoCloudSave();
		CloudSaveManager.Instance.Suspend();
		// 40 seconds passes the thirty-second mark, so any write here would come from a suspended
		// checker.
		EngineLoop.Run(40f);
		Assert.Null(Player.parseObjectId);
		CloudSaveManager.Instance.Resume();
		Assert.True(EngineLoop.RunUntil(() => Player.parseObjectId != null, 31f));
	}
}
