/// <summary>
/// Award items the player can win; the three golden ones are the game's goals.
/// </summary>
public static class AwardItem {
	public const string GOLDEN_WHIP = "golden_whip";
	public const string GOLDEN_SADDLE = "golden_saddle";
	public const string GOLDEN_REINS = "golden_reins";
}

public static class AwardItemManager {
	public static bool IsAwardItemUnlocked(string awardItemId) {
		return UserDataManager.Instance.userData.unlockedAwardItems.Contains(awardItemId);
	}
}
