/*
 * Popup that shows six cash store offers and sends the chosen one to
 * ResourceManager.ConfirmPurchase. Awake runs PopupInit. Start shows the HUD, hides its add button
 * and fills each offer button's title and cost labels from StoreItemManager. Every way out goes
 * through HideScreen, which refreshes the HUD and slides the popup down over 0.25 seconds with an
 * exit action: ClosePopup by default, or ShowPremiumScreen when switching stores. A successful
 * rewarded video grants one premium unit.
 */
using UnityEngine;

public class BuyCashScreenScript : TTPopupBase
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
    HUDScript.Instance.SetAddButtonVisibility(false);

    UpdateButtonLabels();
  }

  void UpdateButtonLabels()
  {
    // Buttons 01 to 06 are paired with CASH_A to CASH_F in order, the same pairing the OnOffer
    // handlers use, so a change to one list must be made in the other.
    UpdateButtonLabel(ShopItemButton01, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_A));
    UpdateButtonLabel(ShopItemButton02, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_B));
    UpdateButtonLabel(ShopItemButton03, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_C));
    UpdateButtonLabel(ShopItemButton04, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_D));
    UpdateButtonLabel(ShopItemButton05, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_E));
    UpdateButtonLabel(ShopItemButton06, StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_F));
  }

  void UpdateButtonLabel(GameObject btn, StoreItem item)
  {
    UILabel titleLabel = btn.transform.FindChild("TitleLabel").GetComponent<UILabel>();
    UILabel costLabel = btn.transform.FindChild("CostLabel").GetComponent<UILabel>();
    // If the lookup returned no item or either label component is missing, the button keeps the
    // text it already had.
    if (titleLabel != null && costLabel != null && item != null)
    {
      titleLabel.text = iLoc.T(item.title);
      // The "#,#" format groups thousands, so 25000 becomes "25,000" with the current culture's
      // separator, while a cash value of 0 formats as an empty string.
      costLabel.text = "" + item.cash.ToString("#,#");
    }
  }

  void OnOfferOneSelected()
  {
    // The item is looked up again at click time rather than taken from the labels, so the purchase
    // always uses the store's current data for that id.
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_A));
  }


  void OnOfferTwoSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_B));
  }

  void OnOfferThreeSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_C));
  }

  void OnOfferFourSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_D));
  }

  void OnOfferFiveSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_E));
  }

  void OnOfferSixSelected()
  {
    ResourceManager.Instance.ConfirmPurchase(StoreItemManager.Instance.GetStoreItemById(StoreItemManager.Instance.CASH_F));
  }

  void OnDestroy()
  {

  }

  public void OpenPremiumScreen()
  {
    // ShowPremiumScreen replaces the default ClosePopup as the action handed to the slide-down.
    HideScreen(ShowPremiumScreen);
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
      // The source tag "videoAdFromBuyCash" tells this grant apart from the same grant on the
      // premium screen.
      ResourceManager.Instance.AddPremium(1, ResourceManager.Category.ADS, "videoAdFromBuyCash");
      HUDScript.Instance.DoHUDUpdate();
      // The popup button is handed this screen's gameObject, which stays open behind the message.
      var popupButton = new PopupButton("OKAY", gameObject);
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
      // With no action supplied, the slide-down ends by closing this popup.
      exitFunction = ClosePopup;
    }

    // The HUD is refreshed before the slide starts, so balances changed while the screen was open
    // show at once.
    HUDScript.Instance.DoHUDUpdate();
    UIUtils.SlideDown(gameObject,.25F, exitFunction);
  }

  public void ShowPremiumScreen()
  {
    HUDScript.Instance.DoHUDUpdate();
    // This popup is closed before the premium screen is requested.
    ClosePopup();
    ScreenManager.Instance.ShowBuyPremiumScreen();
  
  }
}
