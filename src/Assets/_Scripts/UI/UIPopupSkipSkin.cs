/*
 * Popup offering to skip the wait for the next skin. While enabled, it listens for rewarded-video
 * success and for skin-timer changes. When a special offer is active, the skip is free: the roll
 * button is shown and no ad plays. Otherwise a rewarded video with the Skip action is required.
 * Success with Skip closes the popup and opens the skins machine through UIController. Show
 * subscribes an availability handler, which OnClose removes, and OnClose also calls UnPauseStuff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIPopupSkipSkin : UIPopup
{
    public Text lbl_time;
    public Text lbl_timeleft;
    public Text lbl_ready;
    public GameObject adsOn;
    public GameObject adsOff;
    public Button btn_ads;
    public Button btn_roll;
	
	protected override void OnEnable()
    {
		base.OnEnable();
		// These subscriptions are paired with the removals in OnDisable, so events reach the popup
		// only while it is active.
		AdsController.Instance.OnVideoRewardSuccess += RewardedVideoSuccess;
		GameSession.Instance.OnSkinTimeLeftChanged += OnSkinTimeChanged;
    }
	
	protected override void OnDisable()
    {
		base.OnDisable();
        AdsController.Instance.OnVideoRewardSuccess -= RewardedVideoSuccess;
		GameSession.Instance.OnSkinTimeLeftChanged -= OnSkinTimeChanged;
    }

    /// <summary>
    /// currently rewarded ads used!
    /// </summary>
    public void OnSkipSkinClick()
    {
        var log = "Btn ads new pick";
        var dict = new Dictionary<string, string>();
        dict.Add(AnalyticsParams.SCREEN, "POPUP_SKIP_SKIN");
        // An empty string is logged when no main skin prefab is set.
        dict.Add(AnalyticsParams.SKIN_NAME, GameSession.Instance.MainSkinPrefab? GameSession.Instance.MainSkinPrefab.name : string.Empty);
        AnalyticsController.LogEvent(log, dict, false);

        // Special-offer users skip straight away through the same handler a successful video would
        // call.
        if (GameSession.Instance.SpecialOfferEnabled)  {
            RewardedVideoSuccess(AdsController.RewardedVideoAction.Skip);
        } else {
            // With no video available the click ends here, after the analytics event was already
            // logged.
            if (!AdsController.Instance.IsRewardedVideoAvailable()) return;
            AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.Skip, true, true);
        }
    }

    private void RewardedVideoSuccess(AdsController.RewardedVideoAction videoAction)
    {
        // Other actions raised through the same event, such as the shop's AddSnail and AddShield,
        // are ignored here.
        if(videoAction == AdsController.RewardedVideoAction.Skip)
        {
            OnClose();
            UIController.Instance.OnSkinsMachineClick();
        }
    }

    public override void OnClose()
    {
        base.OnClose();
        // Removes the handler added in Show.
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= initAdsAvailability;
        AdsController.Instance.UnPauseStuff();
    }

    private void OnSkinTimeChanged()
    {
        // Refreshes the time label from the session's formatted remaining time on each change
        // event.
        lbl_time.text = GameSession.TimeLeftString;
    }

    public override void Show(System.Action onClose = null)
    {
        base.Show(onClose);

        // With a special offer the free roll button and the ready label replace the ad button and
        // the time-left label, and the time text is emptied.
        if (GameSession.Instance.SpecialOfferEnabled)
        {
            btn_roll.gameObject.SetActive(true);
            btn_ads.gameObject.SetActive(false);
            lbl_timeleft.gameObject.SetActive(false);
            lbl_ready.gameObject.SetActive(true);
            lbl_time.text = string.Empty;
        }
        else
        {
            btn_roll.gameObject.SetActive(false);
            btn_ads.gameObject.SetActive(true);
            lbl_timeleft.gameObject.SetActive(true);
            lbl_ready.gameObject.SetActive(false);
        }

        // Paired with the removal in OnClose. The direct call applies the current availability
        // immediately.
        AdsController.Instance.OnVideoRewardAvailabilityChanged += initAdsAvailability;
        initAdsAvailability(AdsController.Instance.IsRewardedVideoAvailable());
    }

    public void ShowNoWIFI()
    {
        // Does nothing while a special offer is active. Otherwise it opens the popup without a
        // callback and forces the no-ads look, without the button and label setup or the
        // subscription that Show performs.
        if (!GameSession.Instance.SpecialOfferEnabled)
        {
            base.Show(null);
            initAdsAvailability(false);
        }
    }

    private void initAdsAvailability(bool available)
    {
        // A special offer always shows the ads-on group and hides the ad button, whatever the
        // availability. Otherwise availability chooses between adsOn with the button and adsOff
        // without it.
        if (GameSession.Instance.SpecialOfferEnabled)
        {
            adsOn.gameObject.SetActive(true);
            adsOff.gameObject.SetActive(false);
            btn_ads.gameObject.SetActive(false);
        }
        else if (available)
        {
            adsOn.gameObject.SetActive(true);
            adsOff.gameObject.SetActive(false);
            btn_ads.gameObject.SetActive(true);
        }
        else
        {
            btn_ads.gameObject.SetActive(false);
            adsOn.gameObject.SetActive(false);
            adsOff.gameObject.SetActive(true);
        }
    }
}
