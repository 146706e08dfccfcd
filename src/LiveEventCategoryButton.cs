using UnityEngine;

/// <summary>
/// One of the live event's three track buttons: locked, in progress (the active track) or complete,
/// with its progress text; in stage two it heads the track's event pane.
/// </summary>
public class LiveEventCategoryButton : MonoBehaviour {
	public UILabel ProgressLabel;
	public GameObject LockIcon;
	public GameObject CompleteIcon;
	public GameObject ActiveMarker;
	public GameObject StageTwoDetails;

	bool _isLocked;
	bool _isComplete;

	public void SetLocked(bool locked) {
		_isLocked = locked;
		LockIcon.SetActive(locked);
	}

	public bool GetIsLocked() {
		return _isLocked;
	}

	public void SetComplete(bool complete) {
		_isComplete = complete;
		CompleteIcon.SetActive(complete);
	}

	public bool GetIsComplete() {
		return _isComplete;
	}

	public void SetProgress(string progress) {
		ProgressLabel.text = progress;
	}

	public void SetActiveEvent() {
		ActiveMarker.SetActive(true);
	}

	/// <summary>Back among the three tracks.</summary>
	public void SetStageOneButton(bool instant) {
		StageTwoDetails.SetActive(false);
	}

	/// <summary>Heading its track's event pane.</summary>
	public void SetStageTwoButton(bool instant) {
		StageTwoDetails.SetActive(true);
	}
}
