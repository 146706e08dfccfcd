using System;
using UnityEngine;
using DG.Tweening;

public static class UIUtils {
	/// <summary>
	/// Grows the object by punch and back to its size over the duration, then calls onComplete.
	/// </summary>
	public static void PunchScale(GameObject obj, Vector3 punch, float duration, Action onComplete) {
		Transform t = obj.transform;
		Vector3 size = t.localScale;
		t.DOScale(size + punch, duration * 0.5f).OnComplete(() => {
			t.DOScale(size, duration * 0.5f).OnComplete(() => {
				if (onComplete != null) onComplete();
			});
		});
	}

	public static void PunchScale(GameObject obj, Vector3 punch, float duration = 0.3f) {
		PunchScale(obj, punch, duration, null);
	}

	public static void PunchScale(GameObject obj) {
		PunchScale(obj, new Vector3(0.1f, 0.1f, 0.1f));
	}

	/// <summary>Slides the object off the bottom of the screen, then calls onComplete.</summary>
	public static void SlideDown(GameObject obj, float duration, Action onComplete) {
		obj.transform.DOLocalMoveY(obj.transform.localPosition.y - 1000f, duration).OnComplete(() => {
			if (onComplete != null) onComplete();
		});
	}

	/// <summary>The two largest units, e.g. "2d 3h", "3h 15m" or "15m 9s".</summary>
	public static string GetLongerTimeStringFromSecs(int secs) {
		TimeSpan t = TimeSpan.FromSeconds(Math.Max(0, secs));
		if (t.Days > 0) return t.Days + "d " + t.Hours + "h";
		if (t.Hours > 0) return t.Hours + "h " + t.Minutes + "m";
		return t.Minutes + "m " + t.Seconds + "s";
	}
}
