using System.Collections.Generic;
using DravaRio;

public enum TTAMEventType {
	Info,
	IAP,
	Race
}

public static class TTEventNames {
	public enum RaceAction {
		Start
	}
}

/// <summary>
/// The game's analytics events, handed to the SDK's tracking calls.
/// </summary>
public class TTAnalyticsManager {
	public static readonly TTAnalyticsManager Instance = new TTAnalyticsManager();

	/// <summary>An event named after its type and action, e.g. "iap.begin", with its label.</summary>
	public void TrackCustomEvent(TTAMEventType type, string action, string label) {
		Track(type.ToString().ToLower() + "." + action, label);
	}

	public void TrackFTUEStep(int phase, float secondsSinceLastStep, float totalSeconds) {
		DravaRioSDK.Instance.TrackFtueStep("phase" + phase, phase, 1, new Dictionary<string, string> {
			{ "seconds_since_last_step", secondsSinceLastStep.ToString("F1") },
			{ "total_seconds", totalSeconds.ToString("F1") }
		});
	}

	public void TrackRaceEvent(TTEventNames.RaceAction action) {
		Track("race." + action.ToString().ToLower(), string.Empty);
	}

	void Track(string eventName, string label) {
		DravaRioSDK.Instance.TrackCustomEvent(eventName, new Dictionary<string, string> { { "label", label ?? string.Empty } });
	}
}
