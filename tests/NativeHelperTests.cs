using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Android;
using UnityEngine;
using Xunit;

public class NativeHelperTests : EngineTest
{
	const string Storage = "android.permission.WRITE_EXTERNAL_STORAGE";

	[Fact]
	public void NativeUtilsAskPermissionsKeepIdsAndReachTheDevice()
	{
		StandInSettings.Section("android")["permissions"] = new JObject { [Storage] = "never" };
		StandInSettings.Section("android")["locale"] = "fr-FR";
		Boot();
		var native = TTNativeUtils.Instance;
		Assert.False(native.HasAndroidPermissions(new[] { Storage }));
		// An empty permission list counts as granted.
		Assert.True(native.HasAndroidPermissions(new string[0]));
		native.RequestPermissions(new[] { Storage });
		EngineLoop.Step();
		// The first denied request records the denial in user data. The second request then opens
		// the app settings instead.
		Assert.True(UserDataManager.Instance.userData.hasDeniedAndroidPermissions);
		native.RequestPermissions(new[] { Storage });
		Assert.Equal("App settings opened", AndroidDevice.Told.Last());

		// The Android id is the same across calls and is kept in PlayerPrefs.
		Assert.Equal(native.GetAndroidId(), native.GetAndroidId());
		Assert.True(PlayerPrefs.HasKey("jalvenex.androidId"));
		// IsFirstLaunch is true on its first call only.
		Assert.True(native.IsFirstLaunch());
		Assert.False(native.IsFirstLaunch());
		PlayerPrefs.SetString("jalvenex.ipaddress", "10.1.2.3");
		Assert.Equal("10.1.2.3", native.GetIpAddress());
		Assert.Equal("FR", native.GetLocaleInfo().Region);
		Assert.Equal("EUR", native.GetLocaleInfo().CurrencyCode);
		// A country-code override in PlayerPrefs takes precedence over the device region.
		PlayerPrefs.SetString(PlayerPrefKeys.CountryCodeOverride, "JP");
		Assert.Equal("JP", native.GetLocaleInfo().Region);

		int first = native.ScheduleLocalNotification("Rested", "Race now", 600);
		int second = native.ScheduleLocalNotification("Rested", "Race again", 60);
		// Notification ids are consecutive. Killing the first leaves only the second scheduled.
		Assert.Equal(first + 1, second);
		native.KillNotificationById(first);
		Assert.Equal(new[] { second }, AndroidDevice.Notifications.Keys);

		native.ShareMedia("Look!", new Texture2D(4, 4));
		Assert.StartsWith("Share: android.intent.action.SEND image/png", AndroidDevice.Told.Last());
		Assert.Contains("TEXT=Look!", AndroidDevice.Told.Last());
		native.Email("Help me", "It broke");
		// Subject and body are percent-encoded, with spaces as %20.
		Assert.Equal("mailto:support@game.example?subject=Help%20me&body=It%20broke", Application.OpenedUrls.Last());
	}

	[Fact]
	public void SocialSharesAndTheDebugMailReachTheDevice()
	{
		Boot();
		SocialInterface.Instance.DoBestTweet("Won!");
		Assert.Equal("Twitter share: Won!", AndroidDevice.Told.Last());
		SocialInterface.Instance.DoBestFacebook("Won!", new Texture2D(2, 3));
		Assert.Equal("Facebook share: Won! [image 2x3]", AndroidDevice.Told.Last());
		SocialInterface.Instance.DebugTweetRGB24();
		EngineLoop.Run(0.1f);
		// The debug tweet carries a 1280x720 image and is recorded only after the loop has run.
		Assert.Equal("Twitter share: Debug tweet!  [image 1280x720]", AndroidDevice.Told.Last());

		new GameObject("Debug").AddComponent<DebugEmail>().OnEmailClick();
		EngineLoop.Step();
		string mail = AndroidDevice.Told.Last();
		// The debug mail body is HTML and ends with a 1280x720 image.
		Assert.StartsWith("Mail to feedback@game-support.example: Feedback: <strong>Let us know", mail);
		Assert.EndsWith("[image 1280x720]", mail);
	}
}
