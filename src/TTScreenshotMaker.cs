using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Grabs the screen once the frame is drawn and hands it to the caller.
/// </summary>
public class TTScreenshotMaker : MonoBehaviour {
	public static TTScreenshotMaker Instance;

	void Awake() {
		Instance = this;
	}

	public void GetScreenshot(Action<Texture2D> onReady) {
		StartCoroutine(Grab(onReady));
	}

	IEnumerator Grab(Action<Texture2D> onReady) {
		yield return new WaitForEndOfFrame();
		Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		onReady(tex);
	}
}
