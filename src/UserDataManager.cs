using UnityEngine;
using PhotoFinish.Storage;

/// <summary>
/// Holds the player's data and the mission being played, and saves what changed.
/// </summary>
public class UserDataManager : MonoBehaviour, RecordWriter {
	public static UserDataManager Instance;

	public User userData = new User();
	public Mission _activeMission;

	void Awake() {
		Instance = this;
	}

	void Update() {
		PersistentData.SaveIfDirty();
	}

	void OnApplicationPause(bool paused) {
		if (paused) {
			PersistentData.Save();
		}
	}

	void OnApplicationQuit() {
		PersistentData.Save();
	}

	/// <summary>
	/// Counts the active mission as won: its region moves on to the next mission and its reward is paid.
	/// </summary>
	public void CompleteActiveMission() {
		Mission m = _activeMission;
		if (m == null) {
			return;
		}
		RegionDataManager.Instance.CompleteMission(m);
		userData.totalMissions++;
		if (m.reward > 0) {
			if (m.currency == CollectibleClass.Premium) {
				ResourceManager.Instance.AddPremium(m.reward, ResourceManager.Category.Reward, GetAnalyticsCodeForActiveMission());
			} else {
				ResourceManager.Instance.AddCash(m.reward, ResourceManager.Category.Reward, GetAnalyticsCodeForActiveMission());
			}
		}
		PersistentData.SetDirty(false);
	}

	/// <summary>Region and index of the active mission, e.g. "R101L7".</summary>
	public string GetAnalyticsCodeForActiveMission() {
		if (_activeMission == null) {
			return string.Empty;
		}
		return "R" + _activeMission.region + "L" + _activeMission.idx;
	}

	public void WriteRecord(MainRecord mainRecord) {
		mainRecord.user = userData.GenerateRecord();
	}

	public void ReadRecord(MainRecord mainRecord) {
		userData.ReadRecord(mainRecord.user);
	}
}
