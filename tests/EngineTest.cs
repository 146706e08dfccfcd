using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh player with its own save folder.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Debug.Quiet = true;
		EngineLoop.Reset();
		Application.SetPersistentDataPath(DataPath);
		Application.QuitRequested = false;
		Application.OpenedUrls.Clear();
	}

	/// <summary>Instantiates a view shipped with the tests.</summary>
	protected static GameObject OpenTestView(string name)
	{
		var view = (GameObject)Resources.LoadFile(Path.Combine(AppContext.BaseDirectory, "Views", name + ".prefab"));
		return (GameObject)UnityEngine.Object.Instantiate(view);
	}

	public virtual void Dispose()
	{
		Assert.Empty(EngineLoop.Errors);
		EngineLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
