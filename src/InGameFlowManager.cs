using System.Collections;
using UnityEngine;

/// <summary>
/// The stages of a race once its scene is loaded: the intro of a major race, the countdown, the race.
/// </summary>
public class InGameFlowManager : MonoBehaviour {
	public enum FlowState {
		None,
		Intro,
		Countdown,
		Racing
	}

	public const float COUNTDOWN_SECONDS = 3f;

	public static InGameFlowManager Instance;

	public FlowState State { get; private set; }

	void Awake() {
		Instance = this;
	}

	/// <summary>Major races, the season's among them, open with their intro; the others go to the countdown.</summary>
	public void Initialize() {
		Mission m = UserDataManager.Instance._activeMission;
		if (m != null && (m.type == "major" || (m.type == "seasonal" && TimedSeasonManager.IsRaceAMajor(m)))) {
			SetState(FlowState.Intro);
			ScreenManager.Instance.InitializeNewScreen(Screens.SCREEN_MAJORRACEINTRO);
		} else {
			SetState(FlowState.Countdown);
		}
	}

	public void SetState(FlowState state) {
		State = state;
		if (state == FlowState.Countdown) {
			StartCoroutine(Countdown());
		}
	}

	IEnumerator Countdown() {
		yield return new WaitForSeconds(COUNTDOWN_SECONDS);
		if (State == FlowState.Countdown) {
			State = FlowState.Racing;
		}
	}
}
