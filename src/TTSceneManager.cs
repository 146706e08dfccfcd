/*
 * Logs the scene name and load mode, then starts Unity's asynchronous scene load and returns its
 * operation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TTSceneManager {
	public static readonly TTSceneManager instance = new TTSceneManager();

	public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
		Logger.Debug("Loading scene " + sceneName + " (" + mode + ")");
		return SceneManager.LoadSceneAsync(sceneName, mode);
	}
}
