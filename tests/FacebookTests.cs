using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class FacebookTests : EngineTest
{
	static FacebookManager Facebook { get { return FacebookManager.Instance; } }
	/// <summary>
	/// Formats a startup event so that a null id or token shows as none.
	/// </summary>
	static string Startup(string id, string token) { return "startup " + (id ?? "none") + " " + (token ?? "none"); }
	/// <summary>
	/// Reads the body label of the open MiniPopup.
	/// </summary>
	static string Body() { return GameObject.Find("MiniPopup").transform.Find("Body").GetComponent<UILabel>().text; }

	public FacebookTests()
	{
		// Adds a facebook section to the empty root from the base constructor; tests edit its
		// fields before Boot.
		StandInSettings.Root["facebook"] = JObject.Parse(@"{""user"": {""id"": ""1001"", ""first_name"": ""Ann"", ""last_name"": ""Lee"",
			""age_range"": {""min"": 21}, ""picture"": {""data"": {""url"": ""http://pictures/ann""}}}, ""friends"": [{""id"": ""1002"", ""name"": ""Bob Hill""}]}");
	}

	[Fact]
	public void LoginCachesTheProfileAndTheNextStartHandsItsTokenToAWS()
	{
		var events = new List<string>();
		// Startup fires before login, with no id or token on a first run.
		FacebookManager.OnFacebookStartup += (id, token) => events.Add(Startup(id, token));
		FacebookManager.OnFacebookLogin += (id, token) => events.Add("login " + id);
		Boot();
		Assert.True(Facebook.IsInitialized);
		Assert.Equal("fb_mobile_activate_app", FB.LoggedEvents.Single().name);
		Facebook.AttemptLogin();
		EngineLoop.Step();
		// The downloading message is still on the label while input is already released.
		Assert.Equal("DOWNLOADING PLAYER DATA...", InputThief.Instance.MessageLabel.text);
		Assert.False(InputThief.Instance.IsActive);
		Assert.Equal(new[] { "startup none none", "login 1001" }, events);
		Assert.Equal("Ann", Facebook.graphData.firstName);
		Assert.Equal(21, Facebook.graphData.minAge);
		Assert.Equal("http://pictures/ann", Facebook.graphData.picture);
		Assert.Equal("1001", FacebookManager.CachedFacebookId);
		// Captures the Cognito id after login, for comparison after the restart.
		EngineLoop.RunUntil(() => AWSManager.Instance.GetCognitoId() != null, 2f);
		string unauthenticated = AWSManager.Instance.GetCognitoId();

		Restart();
		Assert.Equal("Ann", Facebook.graphData.firstName);
		// After the restart, the cached profile is back, and the Cognito id moves away from the
		// value captured above.
		Assert.True(EngineLoop.RunUntil(() => AWSManager.Instance.GetCognitoId() != unauthenticated, 2f));
	}

	[Fact]
	public void ACancelledLoginStillStartsUpWithTheCachedIdBeforeTheFailure()
	{
		// With login set to cancel, startup still reports the id already in PlayerPrefs, and then
		// the failure.
		StandInSettings.Root["facebook"]["login"] = "cancel";
		PlayerPrefs.SetString(PlayerPrefKeys.FacebookId, "1001");
		var events = new List<string>();
		FacebookManager.OnFacebookStartup += (id, token) => events.Add(Startup(id, token));
		FacebookManager.OnFacebookFailedLogin += () => events.Add("failed");
		Boot();
		Assert.Equal(new[] { "startup 1001 none", "failed" }, events);
		Assert.False(Facebook.IsUserConnected);
	}

	[Fact]
	public void AnAgeRangeWithoutAMinimumStillLogsInAndALogoutStaysOutAfterARestart()
	{
		// An age range with only a max leaves minAge null without blocking login.
		StandInSettings.Root["facebook"]["user"]["age_range"] = new JObject { ["max"] = 17 };
		var events = new List<string>();
		FacebookManager.OnFacebookLogin += (id, token) => events.Add("login " + id);
		Boot();
		Facebook.AttemptLogin();
		EngineLoop.Step();
		Assert.Equal(new[] { "login 1001" }, events);
		Assert.Null(Facebook.graphData.minAge);
		Assert.Equal("1001", FacebookManager.CachedFacebookId);

		Facebook.Logout();
		Restart();
		// After logout and restart, no automatic login happens, and the cached id reads as an
		// empty string, not null.
		EngineLoop.Run(0.2f);
		Assert.False(FB.IsLoggedIn);
		Assert.Equal("", FacebookManager.CachedFacebookId);
	}

	[Fact]
	public void InviteAndShareHoldInputUntilFacebookAnswersAndLogoutSaysSo()
	{
		Boot();
		Facebook.AttemptLogin();
		EngineLoop.Run(0.2f);
		// Input is taken at once and given back on the next frame, when the request answers.
		Facebook.SendInviteAppRequest();
		Assert.Equal("CONNECTING TO FACEBOOK...", InputThief.Instance.MessageLabel.text);
		Assert.True(InputThief.Instance.IsActive);
		EngineLoop.Step();
		Assert.False(InputThief.Instance.IsActive);
		var request = FB.SentRequests.Single();
		Assert.Equal(("Come race horses with me!", "Invite friends"), (request.message, request.title));
		// The invite goes to the one friend in the settings.
		Assert.Equal(new[] { "1002" }, request.to);

		Facebook.Share("My champion", new Texture2D(4, 4));
		Assert.True(InputThief.Instance.IsActive);
		EngineLoop.Step();
		Assert.False(InputThief.Instance.IsActive);
		Assert.Equal("My champion", FB.PostedPhotos.Single().message);
		Assert.Equal("Your picture was posted!", Body());
		// The share popup is dismissed before logout opens its own message.
		GameObject.Find("OKAY").SendMessage("OnClick");
		EngineLoop.Step();

		Facebook.Logout();
		Assert.False(FB.IsLoggedIn);
		Assert.Equal("You are logged out of Facebook.", Body());
		// Sharing while logged out logs in again, but no second photo is posted within 0.2
		// seconds.
		Facebook.Share("Again", new Texture2D(4, 4));
		EngineLoop.Run(0.2f);
		Assert.True(FB.IsLoggedIn);
		Assert.Single(FB.PostedPhotos);
	}

	[Fact]
	public void FriendsReachTheCallerAndPurchasesAreLoggedInCurrencyUnits()
	{
		Boot();
		Facebook.AttemptLogin();
		EngineLoop.Run(0.2f);
		IResult friends = null;
		Facebook.GetAppFriends(result => friends = result);
		EngineLoop.Step();
		var friend = (Dictionary<string, object>)((List<object>)friends.ResultDictionary["data"]).Single();
		Assert.Equal("Bob Hill", friend["name"]);

		// Clears the activate event logged at start, so the indexes below begin at the purchases.
		FB.LoggedEvents.Clear();
		Facebook.LogInAppPurchase(499, "USD", "cash_a");
		Facebook.LogSoftPurchase(2500, "cash", "upgrade", "Upgrade03");
		Facebook.LogLowPremiumBalance(3);
		Facebook.LogExternalReferral("http://link", "store");
		Facebook.LogAdCompleted();
		Assert.Equal(new[] { "fb_mobile_purchase", "fb_mobile_purchase", "low_premium_balance", "external_referral", "fb_mobile_content_view" },
			FB.LoggedEvents.Select(e => e.name));
		// 499 is divided by 100 to 4.99. A soft purchase logs 2500 as is, the low balance logs 3,
		// the referral logs 0 and the ad completion logs no value.
		Assert.Equal(new float?[] { 4.99f, 2500f, 3f, 0f, null }, FB.LoggedEvents.Select(e => e.valueToSum));
		Assert.Equal("cash_a", FB.LoggedEvents[0].parameters["product_id"]);
		Assert.Equal("upgrade", FB.LoggedEvents[1].parameters["category"]);
		Assert.Equal("store", FB.LoggedEvents[3].parameters["destination"]);
	}
}
