/*
 * Shows the player's foal in 3D on a magazine cover screen, with controls to share a screenshot of
 * it or to leave. Start hides the HUD and the exit button, builds the foal, then slides the exit
 * button up from the bottom over 2 seconds. Sharing hides both buttons while the screenshot is
 * taken, and OnShareReady brings them back once the share call has returned. Continuing clears the
 * foal-training screen from history, goes back, restores the HUD and destroys the foal.
 */
using UnityEngine;

public class MagazineCoverScreenScript : MonoBehaviour  {

    [Header("Objects")]
    public GameObject ExitButton;
    public GameObject ShareButton;

    GameObject _Foal3D;

    void Start() {
        HUDScript.Instance.HideHUD();
        ExitButton.SetActive(false);
        LoadIn3DFoal();
        StartCoroutine(ScreenManager.Instance.CustomTransitionUpFromBottom(ExitButton, 2.0f));
    }

    public void OnContinueClicked() {
        ScreenManager.Instance.ResetLastScreen(Screens.SCREEN_FOALTRAINING);
        ScreenManager.Instance.GoBack();
        HUDScript.Instance.ShowHUD();
        // The foal instance was parented to this screen, so it is destroyed here explicitly.
        Destroy(_Foal3D);
    }

    void LoadIn3DFoal() {
        _Foal3D = Object.Instantiate(RenmeTec.AssetLoader.Load<GameObject>("Prefabs/Foal3DUI"));
        _Foal3D.transform.SetParent(this.transform);
        _Foal3D.transform.localScale = new Vector3(355f, 355f, 355f);

        GameObject _HorseObj = _Foal3D.transform.FindChild("AlmostGrownUpFoal").gameObject;
        HorseAnimationHelper _AnimationHelper = _HorseObj.GetComponent<HorseAnimationHelper>();
        // The horse is held in a frozen idle pose for the cover shot.
        _AnimationHelper.GoToFrozenIdle();

        Transform _CameraTransform = _Foal3D.transform.FindChild("3DCAMERA");
        // The camera is moved relative to the foal root, and its world rotation is reset to
        // identity.
        _CameraTransform.transform.localPosition = new Vector3(0.25f, 0.98f, -12.78f);
        _CameraTransform.transform.rotation = Quaternion.identity;

        HorseTextureHelper _TextureHelper = _Foal3D.GetComponentInChildren<HorseTextureHelper>();
        // Both the helper and an existing user foal are needed; otherwise the prefab keeps its
        // default textures.
        if (_TextureHelper != null)
        {
            Horse _UserFoal = UserHorseManager.GetFoalIfExists();
            if (_UserFoal != null)
                _TextureHelper.SetUserHorseTextures(_UserFoal);
        }
    }

    public void OnShareButtonPressed() {
        // Hidden first so neither button shows in the captured image.
        ExitButton.SetActive(false);
        ShareButton.SetActive(false);

        TTScreenshotMaker.Instance.GetScreenshot(OnShareReady);

        if (AudioManager.instance != null) {
            AudioManager.instance.PlayButtonSound();
        }
    }

    private void OnShareReady(Texture2D screenGrab) {
        string shareMessage = "I'm on the cover of Photo Finish Weekly! http://racing-game.example/share";
        TTNativeUtils.Instance.ShareMedia(shareMessage, screenGrab);
 
        // The screenshot texture is released once ShareMedia has returned.
        Object.Destroy(screenGrab);
        ReEnableControls();
    }

    void ReEnableControls() {
        ExitButton.SetActive(true);
        ShareButton.SetActive(true);
    }
}
