/*
 * Adapts the Swrve listener callbacks to actions the game supplies. A message showing or closing
 * becomes a pause or resume with the in-app-message reason. A button's custom action is split into
 * a name and decoded parameters. Push notifications are passed on only when a handler is set.
 */
using System;
using System.Collections.Generic;

namespace DravaRio {
	/// <summary>
	/// Pauses the game while a CRM in-app message shows and resumes it when the message closes.
	/// </summary>
	public class CRMMessageListener : ISwrveMessageListener {
		readonly Action<DravaRioSDK.StateChangeActions, DravaRioSDK.StateChangeReasons> _onStateChange;

		public CRMMessageListener(Action<DravaRioSDK.StateChangeActions, DravaRioSDK.StateChangeReasons> onStateChange) {
			_onStateChange = onStateChange;
		}

		public void OnShow() {
			_onStateChange(DravaRioSDK.StateChangeActions.Pause, DravaRioSDK.StateChangeReasons.InAppMessage);
		}

		public void OnClose() {
			_onStateChange(DravaRioSDK.StateChangeActions.Resume, DravaRioSDK.StateChangeReasons.InAppMessage);
		}
	}

	/// <summary>
	/// Hands a message button's custom action, "name?key=value&amp;key=value", to the game as its
	/// parameters and name.
	/// </summary>
	public class CRMButtonListener : ISwrveCustomButtonListener {
		readonly Action<Dictionary<string, string>, string> _onAction;

		public CRMButtonListener(Action<Dictionary<string, string>, string> onAction) {
			_onAction = onAction;
		}

		public void OnAction(string customAction) {
			// Splitting at the first '?' only keeps any later '?' inside the query; with no '?'
			// the whole string is the name and the parameters stay empty.
			string[] parts = customAction.Split(new[] { '?' }, 2);
			var parameters = new Dictionary<string, string>();
			if (parts.Length > 1) {
				foreach (string pair in parts[1].Split('&')) {
					string[] kv = pair.Split(new[] { '=' }, 2);
					// Keys and values are percent-decoded, a pair with no '=' gets an empty value,
					// and a repeated key keeps its last value: "race?id=7&x" gives name "race"
					// with id=7 and x empty.
					parameters[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
				}
			}
			_onAction(parameters, parts[0]);
		}
	}

	public class PushNotificationListener : ISwrvePushNotificationListener {
		public Action<Dictionary<string, object>> pushReceivedListener;
		public Action<Dictionary<string, object>> pushOpenedListener;

		public void OnNotificationReceived(Dictionary<string, object> notification) {
			// Either handler may be left null, and then the notification is dropped.
			if (pushReceivedListener != null) {
				pushReceivedListener(notification);
			}
		}

		public void OnOpenedFromPushNotification(Dictionary<string, object> notification) {
			if (pushOpenedListener != null) {
				pushOpenedListener(notification);
			}
		}
	}
}
