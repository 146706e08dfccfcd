using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio {
	/// <summary>
	/// The SDK's log. Lines carry the SDK's tag unless the caller asks for the bare message.
	/// </summary>
	public static class TPLogger {
		const string Tag = "[DravaRio] ";

		public static void Log(string message, bool tagged = true) { Debug.Log(tagged ? Tag + message : message); }
		public static void LogWarning(string message, bool tagged = true) { Debug.LogWarning(tagged ? Tag + message : message); }
		public static void LogError(string message, bool tagged = true) { Debug.LogError(tagged ? Tag + message : message); }
	}

	/// <summary>
	/// What the SDK keeps on the device between launches, in PlayerPrefs.
	/// </summary>
	public static class TPLocalData {
		const string LaunchedKey = "dravario.sdk.game_previously_lanched";
		const string TpdidKey = "dravario.sdk.tpdid";
		const string LevelKey = "dravario.sdk.current_level";
		const string TestDeviceKey = "dravario.sdk.test_device";

		/// <summary>True until an initialization has completed on this device.</summary>
		public static bool IsFirstLaunch {
			get { return PlayerPrefs.GetInt(LaunchedKey, 0) == 0; }
		}

		public static string Tpdid {
			get { return PlayerPrefs.GetString(TpdidKey, string.Empty); }
			set { PlayerPrefs.SetString(TpdidKey, value); }
		}

		public static string CurrentLevel {
			get { return PlayerPrefs.GetString(LevelKey, string.Empty); }
			set { PlayerPrefs.SetString(LevelKey, value); }
		}

		public static bool HasPersistedTestDeviceFlag {
			get { return PlayerPrefs.GetInt(TestDeviceKey, 0) == 1; }
			set { PlayerPrefs.SetInt(TestDeviceKey, value ? 1 : 0); }
		}
	}

	/// <summary>
	/// The device's names and ids, read once by SetDeviceInfo. The install key is made on the first
	/// launch and kept.
	/// </summary>
	public static class TPDeviceInfo {
		const string InstallKeyPref = "dravario.sdk.install_key";

		public class NativeInfo {
			public string deviceFamily;
		}

		public static string DeviceName { get; private set; }
		public static string DeviceModel { get; private set; }
		public static string Gaid { get; private set; }
		public static string AndroidId { get; private set; }
		public static string InstallKey { get; private set; }
		public static NativeInfo AndroidNativeInfo { get; private set; } = new NativeInfo();

		public static void SetDeviceInfo() {
			DeviceName = SystemInfo.deviceName;
			DeviceModel = SystemInfo.deviceModel;
			Gaid = NativeUtils.GetGoogleAdvertisingIdSynchronous();
			AndroidId = NativeUtils.GetAndroidID();
			AndroidNativeInfo = new NativeInfo { deviceFamily = SystemInfo.operatingSystem.Split(' ')[0] };
			if (!PlayerPrefs.HasKey(InstallKeyPref)) {
				PlayerPrefs.SetString(InstallKeyPref, Guid.NewGuid().ToString());
			}
			InstallKey = PlayerPrefs.GetString(InstallKeyPref);
		}
	}

	public static class TPUtils {
		/// <summary>Whole seconds since 1970-01-01 UTC.</summary>
		public static long GetCurrentEpocTime() {
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}

	/// <summary>
	/// Runs work handed over from other threads on the frame loop: queued actions at the next Update,
	/// queued routines as coroutines.
	/// </summary>
	public class TPMainThreadDispatcher : MonoBehaviour {
		static TPMainThreadDispatcher _instance;
		readonly Queue<Action> _queue = new Queue<Action>();

		public static TPMainThreadDispatcher Instance {
			get {
				if (_instance == null) {
					_instance = new GameObject("TPMainThreadDispatcher").AddComponent<TPMainThreadDispatcher>();
					DontDestroyOnLoad(_instance.gameObject);
				}
				return _instance;
			}
		}

		public void Enqueue(Action action) {
			lock (_queue) {
				_queue.Enqueue(action);
			}
		}

		public void Enqueue(IEnumerator routine) {
			Enqueue(() => StartCoroutine(routine));
		}

		void Update() {
			Action[] due;
			lock (_queue) {
				due = _queue.ToArray();
				_queue.Clear();
			}
			foreach (Action action in due) {
				action();
			}
		}
	}

	/// <summary>
	/// The SDK's worker: hands results back to the frame loop.
	/// </summary>
	public class TPBackgroundWorker : MonoBehaviour {
		public void ExecuteInMainThread(Action action) {
			TPMainThreadDispatcher.Instance.Enqueue(action);
		}
	}
}
