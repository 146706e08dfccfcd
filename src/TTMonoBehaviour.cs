using UnityEngine;

/// <summary>
/// Base behaviour whose Awake and Start hand on to TTAwake and TTStart for subclasses to override.
/// </summary>
public class TTMonoBehaviour : MonoBehaviour
{
	void Awake() { TTAwake(); }
	void Start() { TTStart(); }

	protected virtual void TTAwake() { }
	protected virtual void TTStart() { }
}
