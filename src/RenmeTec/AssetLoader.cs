namespace RenmeTec {
	/// <summary>
	/// Loads the game's assets (views, textures, data) by path.
	/// </summary>
	public static class AssetLoader {
		public static T Load<T>(string path) where T : UnityEngine.Object {
			return UnityEngine.Resources.Load<T>(path);
		}
	}
}
