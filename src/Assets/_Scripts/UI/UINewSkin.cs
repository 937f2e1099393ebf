/*
 * Sets up the screen shown when a new skin is obtained. Init fills the name and rarity labels
 * through localization keys built from the skin, reconfigures shared menu pieces held by
 * UIController, picks which play-button group to show, and subscribes to rewarded-video
 * availability. The availability handler swaps between an ads and a no-ads play variant. Button
 * handlers forward to UIController: play, back to the collection, and gacha. Gacha hides the menu
 * timer while a popup is open, and OnSkipSkinPopupClosed shows it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINewSkin : MonoBehaviour
{
    public UnityEngine.UI.Text lbl_skinname;
    public UnityEngine.UI.Text lbl_rarity;
    public UIPopupSkipSkin popup_skinSkip;
    public AudioClip sfx_newskin;
    public GameObject btns_play_group;
	public GameObject btns_play_group_first;
	
	public Transform play_ads;
	public Transform play_noads;
	
    public void Init(Player skin)
    {
        lbl_skinname.text = skin.Label;
		// The key is "lbl_skin_" plus the skin object's name, so a skin named "Cat" resolves
		// "lbl_skin_Cat". The text that key resolves to replaces the Label assigned just above.
		lbl_skinname.GetComponent<SmartLocalization.Editor.LocalizedText>().ChangeKey("lbl_skin_"+skin.name, true);
        // Rating is turned into lowercase text, so a rating whose ToString is "Epic" gives the key
        // "lbl_rating_epic".
        lbl_rarity.GetComponent<SmartLocalization.Editor.LocalizedText>().ChangeKey("lbl_rating_"+skin.Rating.ToString().ToLower(), true);
        // The menu's shared timer is reused here: it is shown, reinitialised, has its time hidden
        // and is moved to y -74.
        UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(true);
        UIController.Instance.uiMenu.uiTimer.Init();
        UIController.Instance.uiMenu.uiTimer.HideTime();
        UIController.Instance.uiMenu.uiTimer.SetTimerY(-74f);
        UIController.Instance.uiMenu.btn_show_special.gameObject.SetActive(false);
        UIController.Instance.uiMenu.btns_down_left.gameObject.SetActive(false);
        UIController.Instance.uiMenu.btns_down_right.gameObject.SetActive(false);
        UIController.Instance.uiMenu.img_shading.gameObject.SetActive(true);
        // The title timer label is visible only while no special offer is active.
        UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);
        SfxController.PlaySound(sfx_newskin, null, true, false);
		
		// Players who have not completed the first level get the alternate button group instead of
		// the regular one.
		if(GameSession.Instance.PlayerCompletedFirstLevel) {
			btns_play_group.gameObject.SetActive(true);
			btns_play_group_first.gameObject.SetActive(false);
		}	else	{
			btns_play_group.gameObject.SetActive(false);
			btns_play_group_first.gameObject.SetActive(true);
		}
        // Removing before adding keeps a single subscription when Init runs more than once. The
        // direct call that follows applies the current availability without waiting for a change
        // event.
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += OnVideoRewardAvailability;
        OnVideoRewardAvailability(AdsController.Instance.IsRewardedVideoAvailable());
        // The coroutine is started on UIController rather than on this component, so it belongs to
        // that object. Timer.Start receives a 0.25 delay and InitNotSoImportantStuff as its
        // action.
        UIController.Instance.StartCoroutine(Timer.Start(0.25f, false, GameController.Instance.InitNotSoImportantStuff));
    }
    private void OnVideoRewardAvailability(bool isAvailable)
	{
		// With no internet connection the ads variant is shown even though no video can be ready.
		// The no-ads variant appears only when online with no rewarded video available.
		if(isAvailable || !AdsController.HasInternetConnection) {
			play_ads.gameObject.SetActive(true);
			play_noads.gameObject.SetActive(false);
		}	else	{
			play_ads.gameObject.SetActive(false);
			play_noads.gameObject.SetActive(true);
		}
	}
	
	public void OnPlayClick()
	{
		UIController.Instance.OnNewSkinPlayClick();
	}
	
	/// <summary>
	/// Passed as the close callback to both popups opened by OnGachaClick, so the timer hidden
	/// there comes back.
	/// </summary>
	private void OnSkipSkinPopupClosed()
	{
		UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(true);
	}

    public void OnGachaClick()
	{
        var log = "Btn gacha";
        var dict = new Dictionary<string, string>();
        dict.Add(AnalyticsParams.SCREEN, "NEW_SKIN");

        AnalyticsController.LogEvent(log, dict, false);

        UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(false);
        // The skip popup is offered only when more than one locked skin remains. With 0 or 1, the
        // no-skins popup opens instead.
        if (GameController.Instance.skinsController.AvailableLockedSkinsCount > 1) {
			popup_skinSkip.Show(OnSkipSkinPopupClosed);
        } else {
			UIController.Instance.ShowNoSkinsForPickPopup(OnSkipSkinPopupClosed);
        }
    }
	
	public void OnBackClick()
	{
		gameObject.SetActive(false);
		UIController.Instance.OnCollectionClick(false);
	}
}
