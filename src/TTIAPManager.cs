/*
 * Registers each product id from StoreItemManager with DravaRioSDK as a consumable, subscribes to
 * its purchasing events, and then runs one purchase at a time. AttemptPurchase stores the caller's
 * callbacks and the item's ids, blocks input through InputThief and asks the SDK to buy; the
 * outcome comes back through SDK events. A verified purchase is granted by UnlockProduct only when
 * its product id matches the one requested, after which its spend is added to user data and
 * reported to analytics. Every failure path goes through OnPurchaseFail, which calls the failure
 * callback, records an analytics event and releases input.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Purchasing;
using com.adjust.sdk.purchase;
using DravaRio;
using UnityEngine.UI;

using RenmeTec;

/// <summary>
/// Drives store purchases through the DravaRio SDK. Only one purchase is tracked at a time,
/// through _lastProductId, _lastStoreItemId and the callbacks.
/// </summary>
public class TTIAPManager : MonoBehaviour {
	public class GoogleReceipt {
		public object data;
		public string signature;
	}

	public class GooglePurchaseTemplate {
		public string originalJson;
		public string orderId;
		public string signature;
	}

	public class ReceiptValidationRequest {
		public string platform;
		public string appleReceiptBase64String;

		public GoogleReceipt googleReceipt = new GoogleReceipt();
	}

	public class GoogleReceiptValidationResponse {
		public string orderId;
		public string packageName;
		public string productId;
		public long purchaseTime;
		public int purchaseState;
		public string purchaseToken;
		public int status;
		public string service;
	}
	
	/// <summary>
	/// Set in Awake, so it refers to the instance that woke last.
	/// </summary>
	public static TTIAPManager Instance;
	
    private readonly RenmeTec.Logger _logger = new RenmeTec.Logger("TTIAPManager");

	/// <summary>
	/// Replaced on every AttemptPurchase call, so a second attempt made before the first completes
	/// takes over the first attempt's callbacks.
	/// </summary>
	System.Action<StoreItem> IAPSuccessCallback;
	System.Action<string> IAPFailureCallback;

	/// <summary>
	/// Set only when a purchase starts with a non-null item. UnlockProduct checks incoming product
	/// ids against _lastProductId and resolves the store item through _lastStoreItemId.
	/// </summary>
	string _lastStoreItemId;
	string _lastProductId;

	/// <summary>
	/// Supplied by the SDK when initialization succeeds. GetLocalizedPriceString reads prices from
	/// it and falls back to a placeholder while it is null.
	/// </summary>
	IStoreController _controller;
	/// <summary>
	/// Stays false until initialization succeeds; while it is false, AttemptPurchase fails at once
	/// and starts initialization again.
	/// </summary>
	bool _isInitialized;
	
	Product _pendingVerificationProduct;
	bool _pendingVerificationProductWasTestPurchase;
	
	private void Awake() {
		Instance = this;
	}

	private void Start() {
		_logger.Debug("Initializing UnityIAP");
		Initialize();
	}

	/// <summary>
	/// With no product ids, nothing is registered and _isInitialized stays false, so every purchase
	/// attempt fails and calls this method again.
	/// </summary>
	public void Initialize() {		
		var products = StoreItemManager.Instance.GetAllProductItemIds();
		if (products != null && products.Length > 0)
		{
			var testProducts = new List<CrossPlatformProduct>();
			foreach (string productId in products)
			{
				// The product id is passed for all three id arguments.
				testProducts.Add(new CrossPlatformProduct(productId, productId, productId, ProductType.Consumable));
			}

			// AttemptPurchase calls Initialize again when not yet initialised: the handlers are taken
			// off first so they are never added twice.
			DravaRioSDK.OnPurchasingInitialized -= this.OnPurchasingInitialized;
			DravaRioSDK.OnPurchasingInitializeFailure -= this.OnPurchasingInitializeFailure;
			DravaRioSDK.OnPurchasingInitialized += this.OnPurchasingInitialized;
			DravaRioSDK.OnPurchasingInitializeFailure += this.OnPurchasingInitializeFailure;

			// The purchase handlers follow the same remove-then-add pattern, so repeated calls
			// leave one subscription of each.
			DravaRioSDK.OnProductPurchaseSuccess -= this.OnProductPurchaseSuccess;
			DravaRioSDK.OnProductPurchaseFailed -= this.OnProductPurchaseFailed;
			DravaRioSDK.OnPurchaseVerificationComplete -= this.OnPurchaseVerificationComplete;
			DravaRioSDK.OnProductPurchaseSuccess += this.OnProductPurchaseSuccess;
			DravaRioSDK.OnProductPurchaseFailed += this.OnProductPurchaseFailed;
			DravaRioSDK.OnPurchaseVerificationComplete += this.OnPurchaseVerificationComplete;
	
				
			DravaRioSDK.Instance.InitPurchasing(testProducts, true);
		}
	}

	private void OnPurchasingInitialized(IStoreController controller) {
		_logger.Debug("Purchasing OnPurchasingInitialized");
		_controller = controller;
		_isInitialized = true;
	}

	/// <summary>
	/// Clearing the flag makes the next AttemptPurchase retry initialization rather than try to
	/// buy.
	/// </summary>
	private void OnPurchasingInitializeFailure(string reason) {
		_logger.Error("Purchasing OnInitializeFailed: " + reason);
        
        ScreenManager.Instance.CreateMiniPopup(iLoc.T("ERROR INITIALIZING UNITY IAP. PLEASE RESTART THE APP."), new PopupButton("OKAY"));
        _isInitialized = false;
	}

	/// <summary>
	/// Only logs: the item is granted later in OnPurchaseVerificationComplete, once verification
	/// has a result.
	/// </summary>
	private void OnProductPurchaseSuccess (PurchaseEventArgs purchaseEventArgs)
    {
	    _logger.Debug("OnProductPurchaseSuccess, going to verify receipt now");
	}

	/// <summary>
	/// Maps the store's reason string to a player-facing message. Unknown and any unlisted reason
	/// keep the default, so UserCancelled gives "Purchase was cancelled." while an unlisted reason
	/// gives "Purchase failed.".
	/// </summary>
	private void OnProductPurchaseFailed (Product product, string reason)
    {
        _logger.Error("OnPurchaseFailed for " + product.definition.id + " Error=" + reason);

        string message = "Purchase failed.";
		switch (reason) {
			case "ExistingPurchasePending":
			 message = "Existing purchase is pending.";
			 break;
			case "PaymentDeclined":
			 message = "Payment method declined.";
			 break;
			case "ProductUnavailable":
			 message = "Product is unavailable.";
			 break;
			case "PurchasingUnavailable":
			 message = "Purchasing unavailable.";
			 break;
			case "SignatureInvalid":
			 message = "Invalid signature.";
			 break;
			case "UserCancelled":
			 message = "Purchase was cancelled.";
			 break;
			case "Unknown":
			 break;
		}

		OnPurchaseFail(message);
    }

    /// <summary>
    /// Any verification state other than passed ends the purchase as a failure without unlocking.
    /// Spend and analytics are recorded only when UnlockProduct accepts the product.
    /// </summary>
    private void OnPurchaseVerificationComplete(ADJPVerificationInfo adjustVerificationInfo, Product product) 
    {
        if (adjustVerificationInfo.VerificationState != ADJPVerificationState.ADJPVerificationStatePassed)
        {
            OnPurchaseFail("Purchase could not be verified.");
        }
        else if (UnlockProduct(product.definition.id))
        {
            StoreItem item = StoreItemManager.Instance.GetStoreItemByProductId(product.definition.id);
            // Assumes the product id maps to a store item. A null item would throw here, after
            // UnlockProduct has already run. A rejected unlock records no spend.
            UserDataManager.Instance.userData.totalIAPSpend += item.costUsd;
							
			if(FacebookManager.Instance != null) {
				FacebookManager.Instance.LogInAppPurchase(item.costUsd, "USD", item.productId);
			}
			
            GameAnalytics.NewBusinessEvent("USD", item.costUsd, item.category, item.productId, "store");
        }
    }

	/// <summary>
	/// The callbacks are stored before any check, so the early failures below also reach
	/// failureCallback.
	/// </summary>
	public void AttemptPurchase(StoreItem item, System.Action<StoreItem> successCallback, System.Action<string> failureCallback) {
		IAPSuccessCallback = successCallback;
		IAPFailureCallback = failureCallback;

		// The player gets a failure immediately and has to try again once initialization finishes;
		// the retry does not resume this purchase.
		if (!_isInitialized) {
			OnPurchaseFail("Error connecting to server... Please try again...");
			Initialize();
			return;
		}
		
		if (item != null) {
		    TTAnalyticsManager.Instance.TrackCustomEvent(TTAMEventType.IAP, "begin", item.productId);
			
			_lastProductId = item.productId;
			_lastStoreItemId = item.storeItemId;
			
			_logger.Debug("Attempting Purchase of sku: " + _lastProductId + " item id: " + _lastStoreItemId);
			// Input stays blocked until OnPurchaseFail or UnlockProduct releases it.
			InputThief.Instance.Activate(iLoc.T("lockStartingPurchase"));
			
			// The result arrives later through the SDK events subscribed in Initialize.
			DravaRioSDK.Instance.PurchaseProduct(item.productId);
		} else {
			OnPurchaseFail("Purchasing invalid item... Please try again...");
		}
	}

	/// <summary>
	/// The failure callback is optional. Input is released even when it was never blocked, as on
	/// the not-initialized path.
	/// </summary>
	private void OnPurchaseFail(string error) {
		if (IAPFailureCallback != null) {
			IAPFailureCallback(error);
		}
		TTAnalyticsManager.Instance.TrackCustomEvent(TTAMEventType.IAP, "fail", error);
		
		InputThief.Instance.Deactivate(true);
	}

    private void ReportPurchaseToAnalytics(string productID, string transactionId, string receipt, string iapStatus = "Success", bool isTestPurchase = false, bool isFailedPurchase = false) 
    {
		StoreItemManager mgr = StoreItemManager.Instance;
		if (mgr != null) {
			StoreItem item = mgr.GetStoreItemById(_lastStoreItemId);
			if (item != null) {
                // Store purchase amount. This is used for segmenting reporting data
			    UserDataManager.Instance.userData.totalIAPSpend += item.costUsd;

                if (iapStatus.ToLower() == "success") 
                {
					if(FacebookManager.Instance != null) {
						FacebookManager.Instance.LogInAppPurchase(item.costUsd, "USD", item.productId);
					}
                }
                
                // Send purchase event
                GameAnalytics.NewBusinessEvent("USD", item.costUsd, item.category, item.productId, "store");
			} else {
                _logger.Error ("Could not find store item with product id " + productID);
			}
		}
	}

	// Helper method to initiate the recording of a purchase completion; false when rejected
	bool UnlockProduct(string productId) {
		// A product other than the last one requested is rejected rather than granted, for example
		// one verified after a newer attempt has replaced _lastProductId.
		if (productId != _lastProductId) {
			OnPurchaseFail("Store item is out of sync for " + productId + " vs " + _lastProductId + ", purchase failed. :(");
			return false;
		}

		string itemId = _lastStoreItemId;
        _logger.Debug("UnlockProduct: " + itemId);

        // A missing callback rejects the purchase before the store item is looked up, so nothing
        // is granted without a receiver.
        if (IAPSuccessCallback == null) {
            OnPurchaseFail ("No success callback for item " + itemId);
            return false;
        }
        
        StoreItemManager mgr = StoreItemManager.Instance;
	    if (mgr == null) {
	        OnPurchaseFail("Store Manager is null for" + itemId + ", purchase failed. :(");
	        return false;
	    }
	    
	    StoreItem item = mgr.GetStoreItemById(itemId);
        if (item == null) {
            OnPurchaseFail("Store item is null for " + itemId + ", purchase failed. :(");
            return false;
        }

		// Input is released before the success callback runs.
		InputThief.Instance.Deactivate(true);
        IAPSuccessCallback(item);
        return true;
	}
	
	/// <summary>
	/// Turns a remaining duration into a premium price using two bands split at 30 minutes: the 1
	/// to 30 minute range maps onto 1 to 25, and the 30 to 720 minute range onto 25 to 90. Each
	/// result is floored to a whole number.
	/// </summary>
	public static int GetPremiumCostFromTimeSpan(TimeSpan span) {
		int cost = 3;

		float totalMinutes = (float)span.TotalMinutes;
		if (totalMinutes <= 30) {
			float mappedValue = TTUtils.MapRange(totalMinutes, 1, 30, 1, 25, true);
			cost = Mathf.FloorToInt(mappedValue);
		} else {
			float mappedValue = TTUtils.MapRange(totalMinutes, 30, 720, 25, 90, true);
			cost = Mathf.FloorToInt(mappedValue);
		}
		
		return cost;
	}

	/// <summary>
	/// Returns the store's localized price for the product whose definition id matches. The result
	/// is "---" while the controller or the product is absent.
	/// </summary>
	public string GetLocalizedPriceString(string productId) {
		string toReturn = "---";

		if (_controller != null) {
			if (_controller.products != null && 
			_controller.products.all != null && 
			_controller.products.all.Length > 0) 
			{
				foreach (Product product in _controller.products.all) {
					if (product != null) {
						if (product.definition != null) {
							if (product.definition.id == productId) {
								toReturn = product.metadata.localizedPriceString;
								break;
							}
						}
					}
				}
			}
		}
		
		// Fall back to the store item's USD cost when the store gives no usable price
		if (toReturn == string.Empty || 
			toReturn == "---" || 
			toReturn == "$" || 
			toReturn == "$0.01" || 
			toReturn == " $") {
			StoreItem item = StoreItemManager.Instance.GetStoreItemByProductId(productId);
			if (item != null) {
				// With no store item, or a cost of zero or less, the unusable string is returned
				// as it is, for example "---".
				if (item.costUsd > 0) {
					_logger.Warning ("Failed to localize price on " + productId);
					// costUsd is stored in cents, so 499 formats as $4.99 whatever the device's culture.
					toReturn = (item.costUsd / 100.0d).ToString("C", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
				}
			}
		}

		return toReturn;
	}
}

internal class Receipt {
	public string Store;
	public string TransactionID;
	public string Payload;
}

internal class AndroidReceiptPayload {
	public string json;
}

internal class AndroidReceiptPayloadJson {
	public string packageName;
	public string purchaseState;
	public string purchaseTime;
	public string purchaseToken;
	
	public string productId;
}
