using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh player: no objects, the game's statics as a new process has them,
/// empty stand-in settings and its own save folder.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	static List<(FieldInfo field, object value)> _statics;

	protected EngineTest()
	{
		Debug.Quiet = true;
		EngineLoop.Reset();
		RestoreStatics();
		StandInSettings.Root = new JObject();
		Application.SetPersistentDataPath(DataPath);
		Application.QuitRequested = false;
		Application.OpenedUrls.Clear();
		Application.systemLanguage = SystemLanguage.English;
		Time.timeScale = 1f;
	}

	/// <summary>Puts every writable static of the game back to its value at start-up.</summary>
	static void RestoreStatics()
	{
		if (_statics == null)
		{
			var types = typeof(GameStart).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition).ToList();
			foreach (var t in types) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			_statics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
		}
		foreach (var (field, value) in _statics) field.SetValue(null, value);
	}

	/// <summary>Starts the game as the host does, for a player past the tutorial unless told otherwise.</summary>
	protected static void Boot(bool tutorialDone = true)
	{
		new GameObject("GameStart").AddComponent<GameStart>();
		if (tutorialDone) UserDataManager.Instance.userData.ftuePhaseIndex = 4;
		EngineLoop.Step();
	}

	/// <summary>Quits and starts the game again on the same save.</summary>
	protected void Restart()
	{
		EngineLoop.Reset();
		RestoreStatics();
		Application.SetPersistentDataPath(DataPath);
		Boot();
	}

	/// <summary>Instantiates a view shipped with the tests.</summary>
	protected static GameObject OpenTestView(string name)
	{
		var view = (GameObject)Resources.LoadFile(Path.Combine(AppContext.BaseDirectory, "Views", name + ".prefab"));
		return (GameObject)UnityEngine.Object.Instantiate(view);
	}

	public virtual void Dispose()
	{
		var errors = EngineLoop.Errors.ToList();
		EngineLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
		Assert.Empty(errors);
	}
}
