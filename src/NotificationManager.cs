using System;
using UnityEngine;

/// <summary>
/// The game's local notifications, scheduled on the device.
/// </summary>
public class NotificationManager : MonoBehaviour {
	public enum NotifType {
		ENERGY_RECHARGE
	}

	public class Notification {
		public int id;
		public NotifType type;
		public string message;
		public DateTime scheduleTime;
	}

	public static NotificationManager Instance;

	void Awake() {
		Instance = this;
	}

	/// <summary>Shows the message that many seconds from now, under the game's name when withTitle.</summary>
	public Notification ScheduleLocalNotif(int seconds, string message, NotifType type, bool withTitle) {
		string title = withTitle ? (string)iLoc.T("notifTitle") : string.Empty;
		int id = TTNativeUtils.Instance.ScheduleLocalNotification(title, message, seconds);
		return new Notification { id = id, type = type, message = message, scheduleTime = DateTime.Now.AddSeconds(seconds) };
	}

	public void KillNotificationById(int id) {
		TTNativeUtils.Instance.KillNotificationById(id);
	}
}
