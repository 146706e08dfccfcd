/// <summary>
/// Names of the values the game keeps in PlayerPrefs, the older version's save among them.
/// </summary>
public static class PlayerPrefKeys {
	/// <summary>
	/// Each constant is the name a value is stored under in PlayerPrefs. Changing a name means
	/// values already stored under the old name are no longer read.
	/// </summary>
	public const string DeviceId = "device_id";
	public const string FacebookId = "facebook_id";
	public const string TotalCashPurchased = "user.total_cash_purchased";
	public const string LearnedStartMechanic = "learned_start_mechanic";
	public const string LearnedWhipMechanic = "learned_whip_mechanic";
	public const string RateVersion = "rate_version";
	public const string LastEnergyFill = "last_energy_fill";
	public const string FirstTimeEnergyGrant = "first_time_energy_grant";
	public const string IsFirstTimeOfferAvailable = "is_first_time_offer_available";
	public const string DynamicDifficultyFudge = "dynamic_difficulty_fudge";
	public const string DailyBonusNotifIndex = "daily_bonus_notif_index";
	public const string LanguagePref = "language_pref";
	public const string UpgradeProgress = "upgrade_progress.";
	public const string CountryCodeOverride = "country_code_override";
	public const string CurLocalEnergyNotifIndex = "cur_local_energy_notif_index";
	public const string UniqueLocalNotifId = "unique_local_notif_id";
	public const string LoadingTipIndex = "loading_tip_index";
	/// <summary>
	/// The two "debug." keys are told apart from the player's settings only by that prefix, which
	/// is part of the stored name.
	/// </summary>
	public const string SetHorseToMission = "debug.set_horse_to_mission";
	public const string SkipGameplay = "debug.skip_gameplay";
	public const string SettingMusic = "setting_music";
	public const string SnsSubscriptionInfo = "sns_subscription_info";
	public const string WipeData = "wipe_data";
}
