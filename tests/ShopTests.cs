/*
 * Drives the store, pricing and ad flows through a booted game and checks what the player sees and
 * owns. Each test sets settings sections before booting, so the boot reads them, and then advances
 * the engine loop by steps or seconds for callbacks, popups and ads to finish. The helpers read
 * the current user, look up store items by id and read label text from scene objects by path.
 */
using System;
using System.Globalization;
using com.adjust.sdk;
using com.adjust.sdk.purchase;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : EngineTest
{
	static User Player { get { return UserDataManager.Instance.userData; } }
	static StoreItem Item(string id) { return StoreItemManager.Instance.GetStoreItemById(id); }
	static string Text(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

	/// <summary>Starts the game with ads to show, and lets the SDK, the store, the device and the ads come up.</summary>
	static void StartWithAds()
	{
		// Video and interstitial ads are switched on before Boot.
		StandInSettings.Section("supersonic")["video"] = true;
		StandInSettings.Section("supersonic")["interstitial"] = true;
		Boot();
		// Waits for the SDK to report it is initialized, then gives the other services one more
		// second.
		Assert.True(EngineLoop.RunUntil(() => DravaRio.DravaRioSDK.Initialized));
		EngineLoop.Run(1f);
	}

	/// <summary>
	/// Each attempt below adds one condition, and the expected failure changes with it: no
	/// connection, no payment, no verification. Only when all pass is the item handed back.
	/// </summary>
	[Fact]
	public void PurchasesFailUntilPaidAndVerifiedThenUnlockTheItemOnce()
	{
		Boot();
		string failure = null; StoreItem bought = null;
		// The connection error is asserted right after the call, so this first attempt fails
		// before any engine step.
		TTIAPManager.Instance.AttemptPurchase(Item("CASH_A"), i => bought = i, r => failure = r);
		Assert.Equal("Error connecting to server... Please try again...", failure);
		EngineLoop.Run(0.5f);

		TTIAPManager.Instance.AttemptPurchase(Item("CASH_A"), i => bought = i, r => failure = r);
		// Input stays blocked while the attempt is pending and is released once it is declined on
		// the next step.
		Assert.True(InputThief.Instance.IsActive);
		EngineLoop.Step();
		Assert.Equal("Payment method declined.", failure);
		Assert.False(InputThief.Instance.IsActive);

		// A payment is queued but verification is not, so the item must still be withheld.
		UnityPurchasing.PayNextPurchase();
		TTIAPManager.Instance.AttemptPurchase(Item("CASH_A"), i => bought = i, r => failure = r);
		EngineLoop.Run(0.2f);
		Assert.Equal("Purchase could not be verified.", failure);
		Assert.Null(bought);

		UnityPurchasing.PayNextPurchase();
		AdjustPurchase.PassNextVerification();
		TTIAPManager.Instance.AttemptPurchase(Item("CASH_A"), i => bought = i, r => failure = r);
		EngineLoop.Run(0.2f);
		Assert.Same(Item("CASH_A"), bought);
		// Both the total spend and the single tracked "purchase" event count the one purchase that
		// passed.
		Assert.Equal(499, Player.totalIAPSpend);
		Assert.Single(Adjust.Tracked, e => e.eventToken == "purchase");

		// This purchase starts in the SDK without going through AttemptPurchase, and is expected
		// to report that the store item is out of sync for CASH_B.
		UnityPurchasing.PayNextPurchase();
		AdjustPurchase.PassNextVerification();
		DravaRio.DravaRioSDK.Instance.PurchaseProduct(Item("CASH_B").productId);
		EngineLoop.Run(0.2f);
		Assert.StartsWith("Store item is out of sync for " + Item("CASH_B").productId, failure);
	}

	[Fact]
	public void PricesFallBackToTheCatalogueAndTimeSpansCostHorseshoes()
	{
		// The culture is fixed so that the catalogue price formats as "$9.99".
		CultureInfo.CurrentCulture = new CultureInfo("en-US");
		StandInSettings.Section("purchasing")["prices"] = new JObject { [Item_ProductId("PREMIUM_A")] = 0.99m };
		Boot();
		EngineLoop.Run(0.2f);
		// PREMIUM_A has a price in the purchasing section and comes back as "USD 0.99"; PREMIUM_B
		// has none there and falls back to the catalogue.
		Assert.Equal("USD 0.99", TTIAPManager.Instance.GetLocalizedPriceString(Item("PREMIUM_A").productId));
		Assert.Equal("$9.99", TTIAPManager.Instance.GetLocalizedPriceString(Item("PREMIUM_B").productId));
		// Expected horseshoe costs are 25 for 30 minutes, 57 for 375 minutes and 90 for 30 hours;
		// a zero span still costs 1.
		Assert.Equal(25, TTIAPManager.GetPremiumCostFromTimeSpan(TimeSpan.FromMinutes(30)));
		Assert.Equal(57, TTIAPManager.GetPremiumCostFromTimeSpan(TimeSpan.FromMinutes(375)));
		Assert.Equal(90, TTIAPManager.GetPremiumCostFromTimeSpan(TimeSpan.FromHours(30)));
		Assert.Equal(1, TTIAPManager.GetPremiumCostFromTimeSpan(TimeSpan.Zero));
	}

	/// <summary>
	/// Builds the key used in the prices section by lowercasing the item id and adding a fixed
	/// prefix.
	/// </summary>
	static string Item_ProductId(string id) { return "com.jalvenex.derbyking." + id.ToLower(); }

	[Fact]
	public void RewardedVideosAskForStorageKeepToTheDailyLimitAndPay()
	{
		StartWithAds();
		var results = new System.Collections.Generic.List<bool>();
		// No storage permission is set here, so the video call raises a prompt, and tapping TRY
		// AGAIN leaves the callback uncalled.
		AdManager.Instance.ShowVideoAd(ok => results.Add(ok));
		GameObject.Find("TRY AGAIN").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.Empty(results);

		// At 19 videos watched one more is allowed, and it reaches 20, the count at which the next
		// request is refused with a popup.
		Player.adsWatchedToday = 19;
		AdManager.Instance.ShowVideoAd(ok => results.Add(ok));
		EngineLoop.Run(1f);
		// Time is frozen while the video plays and restored once it pays out.
		Assert.Equal(0f, Time.timeScale);
		EngineLoop.Run(4f);
		Assert.Equal(new[] { true }, results);
		Assert.Equal(20, Player.adsWatchedToday);
		Assert.Equal(1f, Time.timeScale);

		AdManager.Instance.ShowVideoAd(ok => results.Add(ok));
		Assert.Equal("No more videos right now. Come back later!", GameObject.Find("MiniPopup/Body").GetComponent<UILabel>().text);

		bool shown = false;
		Player.adsWatchedToday = 0;
		// The first interstitial request reports false because it only asks for an ad to load; a
		// second later, the same request shows one.
		AdManager.Instance.ShowInterstitialAd(ok => shown = ok, "menu");
		Assert.False(shown, "the first asks for one to load");
		EngineLoop.Run(1f);
		AdManager.Instance.ShowInterstitialAd(ok => shown = ok, "menu");
		Assert.True(shown);
	}

	[Fact]
	public void ShopsOfferTheirItemsEarnByVideoSwitchAndClose()
	{
		// Granting storage permission lets BtnEarn play its video without a prompt.
		StandInSettings.Section("android")["permissions"] = new JObject { ["android.permission.WRITE_EXTERNAL_STORAGE"] = "granted" };
		StartWithAds();
		GameObject.Find("AddButton").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.Equal("POCKET CHANGE BUCKS PACK", Text("ShopItemButton01/TitleLabel"));
		Assert.Equal("9,000,000", Text("ShopItemButton06/CostLabel"));
		// The HUD add button is hidden while the shop is open.
		Assert.False(HUDScript.Instance.AddButton.activeSelf);

		GameObject.Find("ShopItemButton01").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.Equal("The purchase did not go through: Payment method declined.", Text("MiniPopup/Body"));
		GameObject.Find("OKAY").SendMessage("OnClick");

		int premium = Player.premium;
		GameObject.Find("BtnEarn").SendMessage("OnClick");
		EngineLoop.Run(4f);
		Assert.Equal(premium + 1, Player.premium);
		Assert.Equal("You earned a horseshoe!", Text("MiniPopup/Body"));
		GameObject.Find("OKAY").SendMessage("OnClick");

		// Switching replaces the cash screen with the premium screen; the premium items fail the
		// same way when no payment is queued.
		GameObject.Find("BtnSwitch").SendMessage("OnClick");
		EngineLoop.Run(0.3f);
		Assert.Null(GameObject.Find("BuyCashScreen"));
		Assert.NotNull(GameObject.Find("BuyPremiumScreen"));
		GameObject.Find("ShopItemButton03").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.Equal("The purchase did not go through: Payment method declined.", Text("MiniPopup/Body"));
		GameObject.Find("OKAY").SendMessage("OnClick");
		GameObject.Find("BtnExit").SendMessage("OnClick");
		EngineLoop.Run(0.3f);
		Assert.False(ScreenManager.Instance.IsPopupActive);
	}
}
