using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades the picture to black.
/// </summary>
public class TTCameraFade : MonoBehaviour {
	static TTCameraFade _instance;

	public UISprite Overlay;

	void Awake() {
		_instance = this;
	}

	/// <summary>Fades to black over the duration, calls onComplete, then lifts the black again.</summary>
	public static void DoFadeOut(float duration, Action onComplete) {
		UISprite overlay = _instance.Overlay;
		overlay.alpha = 0f;
		overlay.gameObject.SetActive(true);
		DOTween.To(() => overlay.alpha, a => overlay.alpha = a, 1f, duration).OnComplete(() => {
			if (onComplete != null) onComplete();
			overlay.gameObject.SetActive(false);
		});
	}
}
