using System;
using UnityEngine;
using DG.Tweening;

/// <summary>The icon of what a reward is paid in.</summary>
public class CurrencyIcon : MonoBehaviour {
	public void SetIconFromCollectibleType(CollectibleClass currency) {
		GetComponent<UISprite>().spriteName = "icon" + currency;
	}
}

/// <summary>A horse's portrait, or the locked silhouette.</summary>
public class HorseAppearanceIcon : MonoBehaviour {
	public void SetHorseIcon(Horse horse) {
		GetComponent<UISprite>().spriteName = "horse_" + horse.horsecolor;
	}

	public void SetLockedHorse() {
		GetComponent<UISprite>().spriteName = "horseLocked";
	}
}

/// <summary>
/// A race requirement: the horse's value against the required one, marked normal, recommended (an
/// upgrade would help) or required (an upgrade is needed).
/// </summary>
public class ReqIconScript : MonoBehaviour {
	public UILabel UserValueLabel;
	public UILabel RequiredValueLabel;
	public UISprite StatusSprite;

	public void SetData(string userValue, string attributeName, string requiredValue) {
		UserValueLabel.text = userValue;
		RequiredValueLabel.text = requiredValue;
	}

	public void SetNormal() { StatusSprite.spriteName = "reqNormal"; }
	public void SetRecommended() { StatusSprite.spriteName = "reqRecommended"; }
	public void SetRequired() { StatusSprite.spriteName = "reqRequired"; }
}

/// <summary>
/// A mystery box on the live event's meter: it pulses while its prize waits to be claimed, shows when
/// it was collected, and a tap hands its race index to the screen.
/// </summary>
public class MysteryBoxPrizeMarkerComponent : MonoBehaviour {
	public GameObject Pulse;
	public GameObject Collected;
	public UILabel RaceLabel;

	string _id;
	Action<string> _onTapped;

	public void SetData(int raceIndex, bool showPulsate, Action<string> onTapped, bool collected, int raceInTrack) {
		_id = raceIndex.ToString();
		_onTapped = onTapped;
		Pulse.SetActive(showPulsate);
		Collected.SetActive(collected);
		RaceLabel.text = raceInTrack.ToString();
	}

	void OnClick() {
		if (_onTapped != null) _onTapped(_id);
	}
}

/// <summary>The main menu's race-season competition button: it bounces, then goes on.</summary>
public class SeasonCompetitionButton : MonoBehaviour {
	public void OnButtonPressed(Action onComplete) {
		UIUtils.PunchScale(gameObject, new Vector3(0.15f, 0.15f, 0.15f), 0.3f, onComplete);
	}
}
