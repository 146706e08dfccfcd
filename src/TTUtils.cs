using System;
using UnityEngine;

public static class TTUtils
{
	/// <summary>
	/// Maps value from [inMin, inMax] onto [outMin, outMax]; with clamp the result stays inside the
	/// output range, whichever way round it runs.
	/// </summary>
	public static float MapRange(float value, float inMin, float inMax, float outMin, float outMax, bool clamp = false)
	{
		float mapped = outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
		if (clamp) {
			mapped = Mathf.Clamp(mapped, Mathf.Min(outMin, outMax), Mathf.Max(outMin, outMax));
		}
		return mapped;
	}

	public static bool Contains<T>(T[] array, T value)
	{
		return array != null && Array.IndexOf(array, value) >= 0;
	}

	/// <summary>Puts the transform at its parent's origin, unrotated and at unit scale.</summary>
	public static void ResetToZero(Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static void ChangeLayerOnGameObjectAndChildren(GameObject go, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) {
			t.gameObject.layer = layer;
		}
	}

	/// <summary>Eight hex digits, red to alpha, e.g. opaque red is "FF0000FF".</summary>
	public static string ColorToRGBAString(Color c)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
	}

	static int ToByte(float f)
	{
		return Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255);
	}

	public static void SetTimeScale(float scale)
	{
		Time.timeScale = scale;
	}
}
