using System.Linq;
using PhotoFinish.Storage;
using UnityEngine;
using Xunit;

public class AWSTests : EngineTest
{
	/// <summary>
	/// Topic identifiers that the recorded subscriptions are compared against; the language chosen
	/// decides which one a device ends up on.
	/// </summary>
	const string English = "YOUR_SNS_TOPIC_ARN_ENGLISH", French = "YOUR_SNS_TOPIC_ARN_FRENCH";
	static AWSManager AWS { get { return AWSManager.Instance; } }
	/// <summary>
	/// Reads the topic of every recorded subscription, so Topics().Length is the number of live
	/// subscriptions.
	/// </summary>
	static string[] Topics() { return SubscriptionRecords.Get().Select(r => r.topicArn).ToArray(); }

	[Fact]
	public void StartRegistersTheDeviceAndSubscribesItsLanguageTopic()
	{
		Application.systemLanguage = SystemLanguage.French;
		int registered = 0;
		AWSManager.OnDeviceRegistered += () => registered++;
		Boot();
		// RunUntil reports whether the condition held within the 2-second limit, so a subscription
		// that never arrives fails here instead of hanging.
		Assert.True(EngineLoop.RunUntil(() => Topics().Length == 1, 2f));
		Assert.Equal(1, registered);
		Assert.NotNull(AWS.GetGcmToken());
		var record = SubscriptionRecords.Get()[0];
		Assert.Equal(French, record.topicArn);
		Assert.StartsWith("YOUR_SNS_PLATFORM_APPLICATION_ARN/", record.endpointArn);
	}

	[Fact]
	public void SubscribingKeepsTheMatchingSubscriptionDropsTheRestAndFallsBackToEnglish()
	{
		Boot();
		Assert.True(EngineLoop.RunUntil(() => Topics().Length == 1, 2f));
		var kept = SubscriptionRecords.Get()[0];
		// Adds a stale English subscription for another endpoint; subscribing to English must then
		// leave only the original record, with its subscription id unchanged.
		SubscriptionRecords.Add("YOUR_SNS_PLATFORM_APPLICATION_ARN/old-device", English, "old-subscription");
		AWS.SubscribeToTopics(iLoc.Language.English);
		Assert.True(EngineLoop.RunUntil(() => Topics().Length == 1, 2f));
		Assert.Equal(kept.subscriptionArn, SubscriptionRecords.Get()[0].subscriptionArn);

		AWS.SubscribeToTopics(iLoc.Language.French);
		Assert.True(EngineLoop.RunUntil(() => Topics().SequenceEqual(new[] { French }), 2f));
		// Russian has no topic of its own, so it falls back to English; the subscription is new
		// but the endpoint is reused.
		AWS.SubscribeToTopics(iLoc.Language.Russian);
		Assert.True(EngineLoop.RunUntil(() => Topics().SequenceEqual(new[] { English }), 2f));
		Assert.NotEqual(kept.subscriptionArn, SubscriptionRecords.Get()[0].subscriptionArn);
		Assert.Equal(kept.endpointArn, SubscriptionRecords.Get()[0].endpointArn);
	}

	[Fact]
	public void IdentityIsCachedAndOnlyASwitchIsAnnounced()
	{
		int changes = 0;
		AWSManager.OnIdentityChange += () => changes++;
		Boot();
		Assert.True(EngineLoop.RunUntil(() => AWS.GetCognitoId() != null, 2f));
		string first = AWS.GetCognitoId();
		Assert.StartsWith("us-east-1:", first);

		Restart();
		// The count must still be 1 at the end: the cached id after restart and a repeated
		// identical token announce nothing, only the first switch does.
		AWSManager.OnIdentityChange += () => changes++;
		Assert.Equal(first, AWS.GetCognitoId());
		AWS.SetFacebookCredentials("facebook-token");
		Assert.True(EngineLoop.RunUntil(() => AWS.GetCognitoId() != first, 2f));
		AWS.SetFacebookCredentials("facebook-token");
		EngineLoop.Run(0.5f);
		Assert.Equal(1, changes);
	}

	[Fact]
	public void TheWipeFlagGivesANewIdentityOnce()
	{
		Boot();
		Assert.True(EngineLoop.RunUntil(() => AWS.GetCognitoId() != null, 2f));
		string first = AWS.GetCognitoId();
		// The flag is saved so that the next start sees it; that start gives a new identity and
		// removes the flag, and a further restart keeps the second id.
		PlayerPrefs.SetInt(PlayerPrefKeys.WipeData, 1);
		PlayerPrefs.Save();

		Restart();
		Assert.True(EngineLoop.RunUntil(() => AWS.GetCognitoId() != first, 2f));
		Assert.False(PlayerPrefs.HasKey(PlayerPrefKeys.WipeData));
		string second = AWS.GetCognitoId();
		Restart();
		EngineLoop.Run(0.5f);
		Assert.Equal(second, AWS.GetCognitoId());
	}
}
