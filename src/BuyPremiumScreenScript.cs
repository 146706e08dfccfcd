/*
 * Popup that sells six premium-currency offers: each OnOffer handler looks up one of PREMIUM_A to
 * PREMIUM_F and passes it to ResourceManager.ConfirmPurchase. Unlike the cash screen, Start does
 * not rewrite any button labels, so the buttons show the text they carry in the scene. Leaving
 * calls HideScreen, which refreshes the HUD, then slides the popup down over 0.25 seconds and runs
 * ClosePopup, or ShowCashScreen when switching stores. A successful rewarded video adds one
 * premium unit and shows a short confirmation.
 */
using UnityEngine;

public class BuyPremiumScreenScript : TTPopupBase
{

  public GameObject ShopItemButton01;
  public GameObject ShopItemButton02;
  public GameObject ShopItemButton03;
  public GameObject ShopItemButton04;
  public GameObject ShopItemButton05;
  public GameObject ShopItemButton06;

  private StoreItem _itemToPurchase;

  void Awake()
  {
    PopupInit();
  }
  void Start()
  {
    HUDScript.Instance.ShowHUD();
    // The HUD add button stays hidden while this store is open.
    HUDScript.Instance.SetAddButtonVisibility(false);
  }

  void OnOfferOneSelected()
  {
    // Buttons one to six map to PREMIUM_A to PREMIUM_F in order, and each item is fetched at click
    // time.
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_A));
  }

  void OnOfferTwoSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_B));
  }

  void OnOfferThreeSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_C));
  }

  void OnOfferFourSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_D));
  }

  void OnOfferFiveSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_E));
  }

  void OnOfferSixSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.PREMIUM_F));
  }

  void OnDestroy()
  {

  }

  public void OpenCashScreen()
  {
    // ShowCashScreen takes the place of the default ClosePopup as the action run by the
    // slide-down.
    HideScreen(ShowCashScreen);
  }

  //show rewarded video
  public void OnEarnPressed()
  {
    AdManager.Instance.ShowVideoAd(OnVideoComplete);
  }

  public void OnVideoComplete(bool success)
  {
    if (success)
    {
      // The tag "videoAdFromBuyPremium" records which screen gave the reward.
      ResourceManager.Instance.AddPremium(1, ResourceManager.Category.ADS, "videoAdFromBuyPremium");
      HUDScript.Instance.DoHUDUpdate();
      var popupButton = new PopupButton("OKAY!", gameObject);
      ScreenManager.Instance.CreateMiniPopup(iLoc.T("popupEarnedHorseshoe"), popupButton);
    }
  }

  public void OnExitScreen()
  {
    AudioManager.instance.PlayButtonSound();
    HideScreen();
  }

 

  public void HideScreen(System.Action exitFunction = null)
  {
    if (exitFunction == null)
    {
      exitFunction = ClosePopup;
    }

    HUDScript.Instance.DoHUDUpdate();
    // The exit action is passed to the slide-down helper and is not called directly here.
    UIUtils.SlideDown(gameObject,.25F,exitFunction);
  }

  public void ShowCashScreen()
  {
    HUDScript.Instance.DoHUDUpdate();
    // This popup closes before the cash screen is requested, the mirror image of the cash screen's
    // switch.
    ClosePopup();
    ScreenManager.Instance.ShowBuyCashScreen();
   
  }
}
