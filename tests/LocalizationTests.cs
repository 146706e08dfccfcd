/*
 * Tests for the localization layer on the engine test base. The first boots with a French system
 * language, checks lookups and a live label, then switches to German and restarts to see the
 * choice persist. The second checks wildcard and parameter filling, fallback for unknown keys, and
 * Arabic shaping. The last round-trips null LocalizedString values through Newtonsoft JSON.
 */
using PhotoFinish.Storage;
using UnityEngine;
using Xunit;

public class LocalizationTests : EngineTest
{
	static iLocLabel Label(string key)
	{
		// The object is created inactive so the key and the subscription flag are in place before
		// the component becomes active on SetActive(true).
		var go = new GameObject(key);
		go.SetActive(false);
		var label = go.AddComponent<iLocLabel>();
		label.key = key;
		label.SUBSCRIBE_TO_CHANGES = true;
		go.SetActive(true);
		return label;
	}

	[Fact]
	public void StartsInTheSystemLanguageAndKeepsTheChosenOneAcrossRestarts()
	{
		Application.systemLanguage = SystemLanguage.French;
		Boot();
		Assert.Equal(iLoc.Language.French, iLoc.Instance.CurLanguage);
		var confirm = Label("CONFIRMATION").GetComponent<UILabel>();
		Assert.Equal("CONFIRMATION", confirm.text);
		Assert.Equal("OUI", (string)iLoc.T("YES"));
		// A key with no French entry comes back as the key in upper case, so "tutPhaseOneTitle"
		// reads "TUTPHASEONETITLE".
		Assert.Equal("TUTPHASEONETITLE", (string)iLoc.T("tutPhaseOneTitle"));

		iLoc.Language changed = iLoc.Language.French;
		// The handler records the language passed to it, so the assert below shows SetLanguage
		// raises the event with German, and the subscribed label updates at once.
		iLoc.OnLanguageChanged += l => changed = l;
		iLoc.Instance.SetLanguage(iLoc.Language.German);
		Assert.Equal(iLoc.Language.German, changed);
		Assert.Equal("BESTÄTIGUNG", confirm.text);
		// Saving before Restart is what lets the German choice outlive the restart.
		PersistentData.SaveIfDirty();

		Restart();
		Assert.Equal(iLoc.Language.German, iLoc.Instance.CurLanguage);
		// The lower-case key "yes" still resolves to "JA", so a key's case does not affect the
		// lookup.
		Assert.Equal("JA", (string)iLoc.T("yes"));
	}

	[Fact]
	public void TranslationsFillInWildcardsAndParametersAndShapeArabic()
	{
		Boot();
		Assert.Equal("Your picture could not be posted: ", (string)iLoc.T("lblImagePostFail"));
		Assert.Equal("Horse 1 is ready to race in the new tier!", (string)iLoc.T("lblHorseReadyNewTier", new iLocHash("horse", "Horse 1")));
		Assert.Equal("RACE 3 OF 25", (string)iLoc.T("missionProgressCount", new iLocHash("{current}", "3", "total", "25")));
		// An unknown key falls back to the key upper-cased.
		Assert.Equal("NO SUCH KEY", (string)iLoc.T("no such key"));

		UserHorseManager.GetActiveHorse().name = "Blaze";
		Assert.Equal("Welcome to the track! Let's run Blaze's first race.", (string)iLoc.T("tutPhaseOneBody"));
		Assert.Equal("A new version of the game is ready.\nUpdate now to keep racing!", (string)iLoc.T("newUpdateDetails"));

		iLoc.Instance.SetLanguage(iLoc.Language.Arabic);
		string yes = iLoc.T("yes");
		// The shaped result is compared code point by code point, so any change to shaping shows
		// up here.
		Assert.Equal("\uFEE2\uFECC\uFEE7", yes);
	}

	[Fact]
	public void NullLocalizedStringsReadBackAsNull()
	{
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { null, new LocalizedString("yes") });
		var read = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString[]>(json);
		Assert.Null(read[0]);
		Assert.Equal("yes", (string)read[1]);
	}
}
