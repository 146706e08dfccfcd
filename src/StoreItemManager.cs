/*
 * Builds the store catalogue in Awake as a hashtable from key strings to StoreItem records and
 * answers lookups on it by key, by platform product id, by tag and by the player's spending. Each
 * factory helper fixes the item's category and zeroes the amounts it does not grant; once all
 * entries are added, each key is copied into its item's storeItemId and tags are attached. The
 * table enumerates in hashtable order, not insertion order, so scans that stop at the first match
 * depend on that order.
 */
using System.Collections;
using UnityEngine;

public class StoreItemManager : MonoBehaviour 
{
	public static StoreItemManager Instance;

	// IAP Key
	[HideInInspector]
	public string PREMIUM_A = "PREMIUM_A";
	/// <summary>
	/// These keys, like PREMIUM_A above, default to their own field names; each is the hashtable
	/// key for one item and is copied into that item's storeItemId.
	/// </summary>
	[HideInInspector]
	public string PREMIUM_B = "PREMIUM_B";
	[HideInInspector]
	public string PREMIUM_C = "PREMIUM_C";
	[HideInInspector]
	public string PREMIUM_D = "PREMIUM_D";
	[HideInInspector]
	public string PREMIUM_E = "PREMIUM_E";
	[HideInInspector]
	public string PREMIUM_F = "PREMIUM_F";
	
	[HideInInspector]
	public string CASH_A = "CASH_A";
	[HideInInspector]
	public string CASH_B = "CASH_B";
	[HideInInspector]
	public string CASH_C = "CASH_C";
	[HideInInspector]
	public string CASH_D = "CASH_D";
	[HideInInspector]
	public string CASH_E = "CASH_E";
	[HideInInspector]
	public string CASH_F = "CASH_F";
	
	[HideInInspector]
	public string ENERGY_A = "ENERGY_A";
	
	[HideInInspector]
	public string STARTER_A = "STARTER_A";
	[HideInInspector]
	public string STARTER_B = "STARTER_B";
	[HideInInspector]
	public string STARTER_C = "STARTER_C";
	
	[HideInInspector]
	public string SPECIAL_A = "SPECIAL_A";
	[HideInInspector]
	public string SPECIAL_B = "SPECIAL_B";
	[HideInInspector]
	public string SPECIAL_C = "SPECIAL_C";

	[HideInInspector]
	public string ENERGY_BUNDLE_A = "ENERGY_BUNDLE_A";
	[HideInInspector]
	public string TARGETED_BUNDLE_A = "TARGETED_BUNDLE_A";
	[HideInInspector]
	public string TARGETED_BUNDLE_B = "TARGETED_BUNDLE_B";
	[HideInInspector]
	public string TARGETED_BUNDLE_C = "TARGETED_BUNDLE_C";
	[HideInInspector]
	public string TARGETED_BUNDLE_D = "TARGETED_BUNDLE_D";
	[HideInInspector]
	public string TARGETED_BUNDLE_E = "TARGETED_BUNDLE_E";
	[HideInInspector]
	public string TARGETED_BUNDLE_F = "TARGETED_BUNDLE_F";

	[HideInInspector]
	public string PREMIUM_COLOR_A = "PREMIUM_COLOR_A";
	[HideInInspector]
	public string PREMIUM_COLOR_B = "PREMIUM_COLOR_B";
	[HideInInspector]
	public string PREMIUM_COLOR_C = "PREMIUM_COLOR_C";
	[HideInInspector]
	public string PREMIUM_COLOR_D = "PREMIUM_COLOR_D";
	
	/// <summary>
	/// Maps each key string to its StoreItem; being a non-generic Hashtable, values are cast back
	/// to StoreItem and a missing key reads as null instead of throwing.
	/// </summary>
	Hashtable _storeItems;
	
	// Category constant
	private static readonly string CATEGORY_PREMIUM = "Premium";
	private static readonly string CATEGORY_CASH = "Cash";
	private static readonly string CATEGORY_ENERGY = "Energy";
	private static readonly string CATEGORY_STARTER = "Starter";
	private static readonly string CATEGORY_SPECIAL = "Special";
	private static readonly string CATEGORY_TARGETED = "Targeted";
	public static readonly string CATEGORY_HORSETEXTURE = "HorseTexture";
	
	void Awake()
	{
		Instance = this;
		// Building the catalogue in Awake means other components find it filled in their Start
		// calls, since Awake runs before any Start.
		InitializeStore();
	}
	void Update()
	{
	}
	
	void InitializeStore()
	{
		_storeItems = new Hashtable();
		
		// Each call passes the platform product id, the premium amount granted and the costUsd
		// value; the helper builds the title itself.
		_storeItems[PREMIUM_A] = PremiumStoreItem("com.jalvenex.derbyking.premium_a", 100, 499);
		_storeItems[PREMIUM_B] = PremiumStoreItem("com.jalvenex.derbyking.premium_b", 200, 999);
		_storeItems[PREMIUM_C] = PremiumStoreItem("com.jalvenex.derbyking.premium_c", 480, 1999);
		_storeItems[PREMIUM_D] = PremiumStoreItem("com.jalvenex.derbyking.premium_d", 750, 2999);
		_storeItems[PREMIUM_E] = PremiumStoreItem("com.jalvenex.derbyking.premium_e", 1325, 4999);
		_storeItems[PREMIUM_F] = PremiumStoreItem("com.jalvenex.derbyking.premium_f", 3200, 9999);
		
		_storeItems[CASH_A] = CashStoreItem("com.jalvenex.derbyking.cash_a", 280000, 499, "POCKET CHANGE BUCKS PACK");
		_storeItems[CASH_B] = CashStoreItem("com.jalvenex.derbyking.cash_b", 560000, 999, "SPENDING MONEY BUCKS PACK");
		_storeItems[CASH_C] = CashStoreItem("com.jalvenex.derbyking.cash_c", 1340000, 1999, "PAY DAY BUCKS PACK");
		_storeItems[CASH_D] = CashStoreItem("com.jalvenex.derbyking.cash_d", 2100000, 2999, "FULL SAFE BUCKS PACK");
		_storeItems[CASH_E] = CashStoreItem("com.jalvenex.derbyking.cash_e", 3750000, 4999, "TRUCKLOAD BUCKS PACK");
		_storeItems[CASH_F] = CashStoreItem("com.jalvenex.derbyking.cash_f", 9000000, 9999, "BANK VAULT BUCKS PACK");

		_storeItems[ENERGY_A] = EnergyStoreItem("com.jalvenex.derbyking.energy_a", 10, 99, "Energy Refill");

		// The starter, special and targeted helpers take premium, cash and energy in that order,
		// then costUsd and title; the starter packs grant cash only.
		_storeItems[STARTER_A] = StarterStoreItem("com.jalvenex.derbyking.starter_a", 0, 280000, 0, 499, "Basic Starter Pack");
		_storeItems[STARTER_B] = StarterStoreItem("com.jalvenex.derbyking.starter_b", 0, 370000, 0, 599, "Pro Starter Pack");
		_storeItems[STARTER_C] = StarterStoreItem("com.jalvenex.derbyking.starter_c", 0, 900000, 0, 799, "The King Starter Pack");
		
		_storeItems[SPECIAL_A] = SpecialStoreItem("com.jalvenex.derbyking.special_a", 50, 200000, 0, 399, "Limited Time Special 25%");
		_storeItems[SPECIAL_B] = SpecialStoreItem("com.jalvenex.derbyking.special_b", 135, 400000, 0, 699, "Limited Time Special 50%");
		_storeItems[SPECIAL_C] = SpecialStoreItem("com.jalvenex.derbyking.special_c", 200, 1500000, 0, 1199, "Limited Time Special 67%");

		// Built with the special helper, so its category is Special and GetTargetedStoreItem never
		// considers it; it grants 10 premium and 10 energy.
		_storeItems[ENERGY_BUNDLE_A] = SpecialStoreItem("com.jalvenex.derbyking.energy_bundle_a", 10, 0, 10, 99, "Energy Bundle");
		// These six are the only Targeted-category entries, so they are the only candidates
		// GetTargetedStoreItem can pick over its PREMIUM_A fallback.
		_storeItems[TARGETED_BUNDLE_A] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_a", 5, 140000, 0, 499, "POCKET CHANGE BUNDLE");
		_storeItems[TARGETED_BUNDLE_B] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_b", 10, 280000, 0, 999, "SPENDING MONEY BUNDLE");
		_storeItems[TARGETED_BUNDLE_C] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_c", 20, 670000, 0, 1999, "PAY DAY BUNDLE");
		_storeItems[TARGETED_BUNDLE_D] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_d", 30, 1050000, 0, 2999, "FULL SAFE BUNDLE");
		_storeItems[TARGETED_BUNDLE_E] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_e", 50, 1875000, 0, 4999, "TRUCKLOAD BUNDLE");
		_storeItems[TARGETED_BUNDLE_F] = TargetedStoreItem("com.jalvenex.derbyking.targeted_bundle_f", 100, 4500000, 0, 9999, "BANK VAULT BUNDLE");

		// Horse colours grant no currency; the helper gives each the HorseTexture category and a
		// costUsd of 99.
		_storeItems[PREMIUM_COLOR_A] = PremiumHorseColorItem("com.jalvenex.derbyking.premium_color_a", "ZEBRA STRIPES");
		_storeItems[PREMIUM_COLOR_B] = PremiumHorseColorItem("com.jalvenex.derbyking.premium_color_b", "BROWN PATCHES");
		_storeItems[PREMIUM_COLOR_C] = PremiumHorseColorItem("com.jalvenex.derbyking.premium_color_c", "SPOTTED");
		_storeItems[PREMIUM_COLOR_D] = PremiumHorseColorItem("com.jalvenex.derbyking.premium_color_d", "TIGER STRIPES");

		// Assigning a property on a stored value does not change the table itself, so doing it
		// while enumerating is allowed.
		foreach (DictionaryEntry item in _storeItems)
		{
			((StoreItem)item.Value).storeItemId = (string)item.Key;
		}
		// Tagging runs after all entries exist because GetStoreItemById logs and returns null for
		// a key not yet added. ENERGY_A carries the energy tag and six bundles carry the
		// interstitial tag.
		GetStoreItemById(ENERGY_A).tags.Add(TTStoreItemTag.energy);
		foreach (string bundle in new string[] { STARTER_A, STARTER_B, STARTER_C, SPECIAL_A, SPECIAL_B, SPECIAL_C })
		{
			GetStoreItemById(bundle).tags.Add(TTStoreItemTag.interstitial);
		}
	}

	/// <summary>
	/// The first catalogue item with the tag, in no fixed order; null when none has it.
	/// </summary>
	public StoreItem GetFirstStoreItemByTag(TTStoreItemTag tag)
	{
		// Because hashtable order is not fixed, for the interstitial tag this can return any of
		// its six items.
		foreach (DictionaryEntry item in _storeItems)
		{
			if (((StoreItem)item.Value).HasTag(tag))
			{
				return (StoreItem)item.Value;
			}
		}
		return null;
	}
	
	// returns a list of the product IDs for all the items
	public string[] GetAllProductItemIds()
	{
		// Sized from Count and filled in enumeration order, so the array holds one product id per
		// catalogue entry, 30 here, and its order carries no meaning.
		string[] productIds = new string[_storeItems.Count];
		int i = 0;
		foreach (DictionaryEntry item in _storeItems)
		{
			StoreItem storeItem = (StoreItem)item.Value;
			productIds[i] = storeItem.productId;
			++i;
		}
        Logger.Debug(string.Join(";", productIds));
        return productIds;
	}
	
	/// <summary>
	/// Scans every item and returns the first whose product id equals id under ordinal,
	/// case-sensitive string equality, or null when none does.
	/// </summary>
	public StoreItem GetStoreItemByProductId(string id)
	{
		StoreItem storeItem = null;
		
		foreach (DictionaryEntry item in _storeItems)
		{
			StoreItem valuePair = (StoreItem)item.Value;
			if (valuePair.productId == id)
			{
				storeItem = valuePair;
				break;
			}
		}

		return storeItem;
	}

	public StoreItem GetStoreItemById(string id)
	{
		StoreItem storeItem = null;
		// The Hashtable indexer yields null for an absent key, so an unknown id logs an error and
		// returns null; a null id throws instead.
		if(_storeItems[id] != null)
		{
			storeItem = (StoreItem)_storeItems[id];
		}
		else
		{
			Logger.Error("Error on GetStoreItemById id = " + id);
		}
		return storeItem;
	}

	private static StoreItem PremiumStoreItem(string productId, int premium, int costUsd)
	{
		// The "#,#" format groups thousands, so 3200 becomes "3,200 Horseshoes" under a
		// comma-grouping culture; a premium of zero would format as an empty string.
		string title = premium.ToString("#,#") + " Horseshoes";

		return new StoreItem(CATEGORY_PREMIUM, productId, premium, 0, 0, costUsd, title);
	}
	
	private static StoreItem CashStoreItem(string productId, int cash, int costUsd, string title)
	{
		return new StoreItem(CATEGORY_CASH, productId, 0, cash, 0, costUsd, title);
	}

	private static StoreItem EnergyStoreItem(string productId, int energy, int costUsd, string title)
	{
		return new StoreItem(CATEGORY_ENERGY, productId, 0, 0, energy, costUsd, title);
	}

	private static StoreItem StarterStoreItem(string productId, int premium, int cash, int energy, int costUsd, string title)
	{
		return new StoreItem(CATEGORY_STARTER, productId, premium, cash, energy, costUsd, title);
	}

	private static StoreItem SpecialStoreItem(string productId, int premium, int cash, int energy, int costUsd, string title)
	{
		return new StoreItem(CATEGORY_SPECIAL, productId, premium, cash, energy, costUsd, title);
	}

	private static StoreItem TargetedStoreItem(string productId, int premium, int cash, int energy, int costUsd, string title)
	{
		return new StoreItem(CATEGORY_TARGETED, productId, premium, cash, energy, costUsd, title);
	}
	
	private static StoreItem PremiumHorseColorItem(string productId, string title)
	{
		return new StoreItem(CATEGORY_HORSETEXTURE, productId, 0, 0, 0, 99, title);
	}

	/// <summary>
	/// Picks the costliest Targeted item whose costUsd does not exceed the player's
	/// highestIAPSpend, starting from PREMIUM_A as the fallback. For a spend of 2500, the bundles
	/// at 499, 999 and 1999 qualify and TARGETED_BUNDLE_C wins; below 499 nothing qualifies and
	/// PREMIUM_A is returned.
	/// </summary>
	public StoreItem GetTargetedStoreItem()
	{
		int highestPayingAmount = UserDataManager.Instance.userData.highestIAPSpend;
		StoreItem bestOption = GetStoreItemById(PREMIUM_A);
		
		foreach (DictionaryEntry item in _storeItems)
		{
			StoreItem valuePair = (StoreItem)item.Value;
			if(valuePair.category == CATEGORY_TARGETED && highestPayingAmount >= valuePair.costUsd)
			{
				// The <= test lets an equal cost replace the current pick, so at a spend of 499
				// TARGETED_BUNDLE_A, also costing 499, replaces the PREMIUM_A fallback.
				if(bestOption == null || (bestOption != null && bestOption.costUsd <= valuePair.costUsd))
				{
					bestOption = valuePair;
				}
			}
		}
		
		// Reads bestOption.productId, so when no bundle qualifies it relies on PREMIUM_A being in
		// the catalogue.
		Logger.Info("Targeted item = " + bestOption.productId);
		
		return bestOption;
	}
}
