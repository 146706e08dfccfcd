/*
 * Dresses and shows the winner's circle scene. It spawns the horse prefab textured for the user's
 * horse at a locator and points the video boards at the game render texture. It then swaps
 * flowers, blanket, confetti colour and trophy according to the active mission's type. The scene
 * stays hidden from Awake until PutUserHorseInWinnersCircle finishes, and OnDestroy stops the
 * crowd sound, restarts background music and shows the engine texture again.
 */
using UnityEngine;
using System;

// Places the user's horse in the winner's circle after the user's race
public class WinnersCircleHelper : MonoBehaviour {
	
	
	public GameObject Container;
	public Transform UserHorseLocator;
	public AudioSource WinnerCrowdSound;
	public Renderer[] VideoBoards;
	[Header("Swap parts for specific race types")]
	public Renderer FlowerTopLayer;
	public Renderer FlowerBottomLayer;
	public Renderer ArchwayText;
	public Transform TrophyParent;
	
	[Header("Confetti Colors")]
	public ParticleSystem Confetti;
	public Color DefaultColor;
	public Color RedColor;
	public Color YellowColor;
	public Color WhiteColor;
	
	
	public void Awake() {
		Container.SetActive(false);
	}
	
	// Setting up race specific bits is kind of important, I want to differentiate between major
	// and a regular race, and we might one off some other bits of our winner's circle
	public void PutUserHorseInWinnersCircle(Horse userHorse) {
		
		// Background music is swapped for the crowd sound only when the music setting is on; the
		// setting counts as 1 when it was never saved.
		if (PlayerPrefs.GetInt(PlayerPrefKeys.SettingMusic, 1) == 1) {
			AudioManager.instance.StopBackgroundMusic();
			WinnerCrowdSound.Play();
		}
		
		GameObject horseObj = GameObject.Instantiate(RenmeTec.AssetLoader.Load<GameObject>("Prefabs/HorseWithBlanket"));
		if (horseObj != null) {
			
			HorseTextureHelper texHelper = horseObj.GetComponent<HorseTextureHelper>();
			if (texHelper != null) {
				texHelper.SetUserHorseTextures(userHorse, false);
			}
			
			Transform horseTrans = horseObj.transform;
			// The horse is parented to the locator and then snapped to the locator's position and
			// rotation.
			horseTrans.SetParent(UserHorseLocator, true);
			horseTrans.position = UserHorseLocator.position;
			horseTrans.rotation = UserHorseLocator.rotation;
			
			// Every transform in the horse, including the root, moves to the WinnersCircle layer,
			// and children whose names contain HorseParticles are switched off.
			Transform[] trans = horseObj.GetComponentsInChildren<Transform>();
			foreach (Transform t in trans) {
				t.gameObject.layer = LayerMask.NameToLayer("WinnersCircle");
				if (t.name.Contains("HorseParticles")) {
					t.gameObject.SetActive(false);
				}
			}
		}else {
			Logger.Error("Couldn't load a horsewithblanket");
		}
		
		foreach (Renderer r in VideoBoards) {
			r.material.mainTexture = ScreenManager.Instance.GameRenderTexture.mainTexture;
		}
		
		
		UpdateRaceSpecificItems();
		
		Container.SetActive(true);
	}
	
	private void UpdateRaceSpecificItems() {
		
		Mission m = UserDataManager.Instance._activeMission;
		
		// Seasonal missions take flowers, blanket, confetti and trophy from the season graphic;
		// major missions get white confetti and the major trophy; other mission types change
		// nothing.
		if (m.type == "seasonal") {
			
			SpecialEventGraphic.EVENT_GRAPHIC seasonEnum = TimedSeasonManager.GetEventEnumForSeason(-1);
			SetFlowerTexturesFromGraphic(seasonEnum);
			SetBlanketTextureFromGraphic(seasonEnum);
			
			// Graphics other than the three listed still get the flower and blanket swaps, but no
			// trophy, and they keep whatever confetti colour is already set.
			switch (seasonEnum) {
				case SpecialEventGraphic.EVENT_GRAPHIC.ROSES:
					LoadTrophyFromPath("Trophy_Whip_Prefab");
					Confetti.startColor = RedColor;
					break;
				case SpecialEventGraphic.EVENT_GRAPHIC.BLACK_EYED_SUSANS:
					Confetti.startColor = YellowColor;
					LoadTrophyFromPath("Trophy_Saddle_Prefab");
					break;
				case SpecialEventGraphic.EVENT_GRAPHIC.CARNATIONS:
					Confetti.startColor = WhiteColor;
					LoadTrophyFromPath("Trophy_Horse_Prefab");
					break;
			}
			
		}else if (m.type == "major") {
			
			Confetti.startColor = WhiteColor;
			LoadTrophyFromPath("Trophy_Major_Prefab");
			
		}
	}
	
	private void LoadTrophyFromPath(string path) {
		GameObject trophy = GameObject.Instantiate(RenmeTec.AssetLoader.Load<GameObject>("Prefabs/Trophies/" + path));
		trophy.transform.SetParent(TrophyParent);
		TTUtils.ResetToZero(trophy.transform);
		TTUtils.ChangeLayerOnGameObjectAndChildren(trophy, "WinnersCircle");
		
	}
	
	private void SetFlowerTexturesFromGraphic(SpecialEventGraphic.EVENT_GRAPHIC graphic) {
		// Keys are the lowercased enum name plus a suffix, e.g. ROSES gives rosesbase and rosestop
		// under Environment/Flowers.
		string baseTextureKey = graphic.ToString().ToLower() + "base";
		string topTextureKey = graphic.ToString().ToLower() + "top";
		
		Texture2D baseTexture = RenmeTec.AssetLoader.Load<Texture2D>("Environment/Flowers/" + baseTextureKey);
		Texture2D topTexture = RenmeTec.AssetLoader.Load<Texture2D>("Environment/Flowers/" + topTextureKey);
		
		if (baseTexture != null) {
			FlowerBottomLayer.material.mainTexture = baseTexture;
		}else {
			Logger.Error("Failed to find flower texture at " + baseTextureKey);
		}
		
		if (topTexture != null) {
			FlowerTopLayer.material.mainTexture = topTexture;
		}else {
			Logger.Error("Failed to find flower texture at " + topTextureKey);
		}
		
	}
	
	private void SetBlanketTextureFromGraphic(SpecialEventGraphic.EVENT_GRAPHIC graphic) {
		// Does nothing when the scene has no blanket helper; otherwise shows the texture named by
		// the lowercased graphic, loaded from Environment/Blankets.
		HorseBlanketAnimHelper blanketAnimHelper = FindObjectOfType<HorseBlanketAnimHelper>();
		if (blanketAnimHelper != null) {
			string blanketTextureKey = graphic.ToString().ToLower();
			Texture2D blanketTexture = RenmeTec.AssetLoader.Load<Texture2D>("Environment/Blankets/" + blanketTextureKey);
			blanketAnimHelper.Show(blanketTexture);
		}
	}
	
	private void OnDestroy() {
		WinnerCrowdSound.Stop();
		if (AudioManager.instance != null) {
			AudioManager.instance.PlayBackgroundMusic();
		}
		ScreenManager.Instance.ShowEngineTexture();
	}
}
