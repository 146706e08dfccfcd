using UnityEngine;

/// <summary>
/// Data shipped with the game.
/// </summary>
public static class GameData {
	/// <summary>The default remote data, used until a download replaces it.</summary>
	public static string GetBaseDynamicData() {
		TextAsset asset = Resources.Load<TextAsset>("Data/DynamicData");
		return asset == null ? null : asset.text;
	}
}
