/*
 * Shop screen for snail and shield bonuses. Init runs once until Unload. It hides game objects and
 * swaps the camera colour. It subscribes to ad and bonus events and fills in current counts, pack
 * sizes and cached prices. It logs the previous screen and sets ad-button interactivity. Unload
 * restores the camera and game objects and removes all four subscriptions. Ad buttons request
 * AddSnail or AddShield videos, and each successful video grants one item. Purchase buttons
 * forward to PurchaseController, and Back returns to settings or takes the generic shop back path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIShop : MonoBehaviour 
{
	public Color cameraBgColor;
	
	private bool initialized = false;

    public Button btn_noads;

    public Button btn_ads_snail;
    public Button btn_ads_shield;

    public Text lbl_current_snails_cty;
    public Text lbl_current_shields_cty;

    public Text lbl_buy_snails_count;
    public Text lbl_buy_shields_count;
    public Text lbl_buy_snails_big_count;
    public Text lbl_buy_shields_big_count;

    public Text lbl_buy_snails_price;
    public Text lbl_buy_shields_price;
    public Text lbl_buy_snails_big_price;
    public Text lbl_buy_shields_big_price;

    public RectTransform btns_lower;
    public ScrollRect scroll;

    private Color prevCameraColor = Color.black;

	/// <summary>
	/// Escape behaves like the back button, only between Init and Unload.
	/// </summary>
	private void Update() 
	{
        if (!initialized)    return;
        if(Input.GetKeyDown(KeyCode.Escape))
		{
            OnBackClick();
		}
	}
	
	public void Init()
	{
		if (initialized)	return;
		initialized = true;
		
		GameController.Instance.HideAllGameobjects();

		// Saved so Unload can put the previous colour back.
		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = cameraBgColor;
		
		AdsController.Instance.OnInterstitialAdsDisabledChanged += OnAdsDisabled;
		OnAdsDisabled(AdsController.Instance.DisableInterstitials);

        AdsController.Instance.OnVideoRewardSuccess += RewardedVideoSuccess;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += videoRewardAvailabilityChanged;

        BonusesController.OnBonusesQuantityChanged += updateQtys;
        // Fills the current counts once now, and again whenever bonus quantities change.
        updateQtys();

        lbl_buy_snails_count.text = PurchaseController.Instance.SnailsForPurchase.ToString();
        lbl_buy_shields_count.text = PurchaseController.Instance.ShiedldsForPurchase.ToString();
        lbl_buy_snails_big_count.text = PurchaseController.Instance.SnailsBIGForPurchase.ToString();
        lbl_buy_shields_big_count.text = PurchaseController.Instance.ShiedldsBIGForPurchase.ToString();

        // Prices come from PlayerPrefs, and "$ " is shown for any key never written.
        lbl_buy_snails_price.text = PlayerPrefs.GetString("SNAILSPRICE", "$ ");
        lbl_buy_shields_price.text = PlayerPrefs.GetString("SHIELDSPRICE", "$ "); 
        lbl_buy_snails_big_price.text = PlayerPrefs.GetString("SNAILSPRICEBIG", "$ ");
        lbl_buy_shields_big_price.text = PlayerPrefs.GetString("SHIELDSPRICEBIG", "$ ");

        var log = "Shop opened";
        var dict = new Dictionary<string, string>();
        // prevScreen is logged as the screen parameter, and the same value later chooses where
        // Back goes.
        dict.Add(AnalyticsParams.SCREEN, UIController.Instance.prevScreen);
        AnalyticsController.LogEvent(log, dict, false);

        // The ad buttons start out matching current availability rather than waiting for a change
        // event.
        videoRewardAvailabilityChanged(AdsController.Instance.IsRewardedVideoAvailable());
    }

    void updateQtys()
    {
        lbl_current_snails_cty.text = BonusesController.Instance.Snails.ToString();
        lbl_current_shields_cty.text = BonusesController.Instance.Shields.ToString();
    }
	
	private void OnAdsDisabled(bool isDisabled)
	{
        // With interstitials disabled, the no-ads button's parent is hidden, the lower buttons
        // move to y -575 instead of -750, and scrolling is turned off.
        btn_noads.transform.parent.gameObject.SetActive(!isDisabled);

        Vector2 pos = btns_lower.anchoredPosition;
        pos.y = isDisabled ? -575 : -750;
        btns_lower.anchoredPosition = pos;

        scroll.enabled = !isDisabled;
        // In either case the scroll content jumps back to y 0.
        scroll.content.anchoredPosition = new Vector2(scroll.content.anchoredPosition.x, 0);

    }

    private void videoRewardAvailabilityChanged(bool isAvailable)
    {
        // Both ad buttons follow the same availability flag.
        btn_ads_shield.interactable = isAvailable;
        btn_ads_snail.interactable = isAvailable;
    }


	public void Unload()
	{
		if (!initialized)	return;
		initialized = false;
		
		GameController.Instance.ShowGameobjects();
		Camera.main.backgroundColor = prevCameraColor;
		
		AdsController.Instance.OnInterstitialAdsDisabledChanged -= OnAdsDisabled;
        AdsController.Instance.OnVideoRewardSuccess -= RewardedVideoSuccess;
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= videoRewardAvailabilityChanged;
        BonusesController.OnBonusesQuantityChanged -= updateQtys;
    }


    private void RewardedVideoSuccess(AdsController.RewardedVideoAction videoAction)
    {
        // A successful video grants exactly one of the matching bonus. Other actions, such as
        // Skip, pass both checks and only refresh the counts.
        if (videoAction == AdsController.RewardedVideoAction.AddSnail)
        {
            BonusesController.Instance.AddSnail(1, BonusesController.BonusesSource.VideoAds);
        }
        if (videoAction == AdsController.RewardedVideoAction.AddShield)
        {
            BonusesController.Instance.AddShield(1, BonusesController.BonusesSource.VideoAds);
        }
        updateQtys();
    }

    public void OnAddSnailAdsClick()
    {
        AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.AddSnail, true, false);

        var log = "BtnSnailAds";
        var dict = new Dictionary<string, string>();
        // Logs the snail count read at click time.
        dict.Add("CurrentCount", BonusesController.Instance.Snails.ToString());
        AnalyticsController.LogEvent(log, dict, false);
    }


    public void OnAddShieldAdsClick()
    {
        AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.AddShield, true, false);

        var log = "BtnShieldAds";
        var dict = new Dictionary<string, string>();
        // Logs the shield count read at click time.
        dict.Add("CurrentCount", BonusesController.Instance.Shields.ToString());
        AnalyticsController.LogEvent(log, dict, false);
    }

    public void OnBuySnailsClick()
    {
        PurchaseController.Instance.BuySnails();
    }

    public void OnBuyShieldsClick()
    {
        PurchaseController.Instance.BuyShields();
    }

    public void OnBuySnailsBigClick()
    {
        PurchaseController.Instance.BuySnailsBIG();
    }

    public void OnBuyShieldsBigClick()
    {
        PurchaseController.Instance.BuyShieldsBIG();
    }

	public void OnBackClick()
	{
        // A prevScreen of "SETTINGS" returns to settings, and any other value uses the generic
        // shop back path.
        if(UIController.Instance.prevScreen == "SETTINGS")
        {
            UIController.Instance.ShopToSettings();
        }
        else
        {
		    UIController.Instance.OnShopBackClick();
        }
	}
}
