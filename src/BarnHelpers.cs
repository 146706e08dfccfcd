using UnityEngine;

/// <summary>
/// The barn's 3D cameras behind the menus.
/// </summary>
public class BarnHelpers : MonoBehaviour {
	public static BarnHelpers Instance;

	public GameObject MainCamera;

	GameObject _lastCamera;

	void Awake() {
		Instance = this;
		_lastCamera = MainCamera;
	}

	public void EnableMainCamera() {
		Enable(MainCamera);
	}

	/// <summary>Turns back on the camera that was on before the cameras were turned off.</summary>
	public void EnableLastCamera() {
		Enable(_lastCamera);
	}

	public void Disable3dCameras() {
		MainCamera.SetActive(false);
	}

	void Enable(GameObject camera) {
		Disable3dCameras();
		camera.SetActive(true);
		_lastCamera = camera;
	}
}
