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
/// The game's analytics events.
/// </summary>
public class TTAnalyticsManager {
	public static readonly TTAnalyticsManager Instance = new TTAnalyticsManager();

	/// <summary>An event named after its type and action, e.g. "iap.begin", with its label.</summary>
	public void TrackCustomEvent(TTAMEventType type, string action, string label) {
		Track(type.ToString().ToLower() + "." + action, label);
	}

	public void TrackFTUEStep(int phase, float secondsSinceLastStep, float totalSeconds) {
		Track("ftue.phase" + phase, secondsSinceLastStep.ToString("F1") + "/" + totalSeconds.ToString("F1"));
	}

	public void TrackRaceEvent(TTEventNames.RaceAction action) {
		Track("race." + action.ToString().ToLower(), string.Empty);
	}

	void Track(string eventName, string label) {
		Logger.Info("Analytics " + eventName + " " + label);
	}
}
