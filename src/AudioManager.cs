/*
 * Plays the background music, but only when the saved music setting allows it, and plays named
 * sound effects through one shared effects source, remembering the last effect's name.
 */
using UnityEngine;

/// <summary>
/// Music (when the music setting is on) and the sound effects.
/// </summary>
public class AudioManager : MonoBehaviour {
	public static AudioManager instance;

	public AudioSource Music;
	public AudioSource Effects;

	public string LastEffect { get; private set; }

	void Awake() {
		instance = this;
	}

	public void PlayBackgroundMusic() {
		// The setting defaults to 1, so music plays when nothing was ever saved; any other stored
		// value keeps it silent.
		if (PlayerPrefs.GetInt(PlayerPrefKeys.SettingMusic, 1) == 1) {
			Music.Play();
		}
	}

	public void StopBackgroundMusic() {
		Music.Stop();
	}

	void PlayEffect(string effect) {
		LastEffect = effect;
		Effects.Play();
	}

	public void PlayButtonSound() { PlayEffect("button"); }
	public void PlayBugleSound() { PlayEffect("bugle"); }
	public void PlayNeighSnort() { PlayEffect("neigh"); }
	public void PlayPopupOpen() { PlayEffect("popup"); }
	public void PlayTickSound() { PlayEffect("tick"); }
	public void PlayWhooshSound() { PlayEffect("whoosh"); }
}
