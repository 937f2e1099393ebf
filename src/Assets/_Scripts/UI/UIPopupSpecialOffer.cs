/*
 * Popup for a purchasable special offer. CanPopupBeShown decides whether it may appear. Show
 * builds one bulleted label from the localized list entries. The buy button forwards to
 * PurchaseController, and the price text is set from outside through SetPriceText.
 */
using UnityEngine;
using SmartLocalization.Editor;
using UnityEngine.UI;

public class UIPopupSpecialOffer : UIPopup 
{
	public Text lbl_list;
	public Color darkenColor;
    public Text[] list;
    public Text priceText;

    public bool CanPopupBeShown()
    {
        Debug.Log("ERE DEBUG:" + AdsController.HasInternetConnection + " " +  GameSession.Instance.SpecialOfferEnabled + " " + GameSession.IsTimeLeft + " " + GameSession.Instance.SkipExpireCounter);
        // All four conditions must hold: internet available, offer not already active, time left,
        // and a skip-expire counter of at least 4. A counter of 3 blocks the popup, and 4 allows
        // it.
        return  AdsController.HasInternetConnection
                && !GameSession.Instance.SpecialOfferEnabled
                && GameSession.IsTimeLeft
                && !(GameSession.Instance.SkipExpireCounter < 4);
	}

    public void SetPriceText(string buttonText)
	{        
        priceText.text = buttonText;
        Debug.Log("SetPriceText " + buttonText);
	}

	private void SetSpecialOfferListText()
	{
        lbl_list.text = string.Empty;
        for(int i = 0; i < list.Length; i++)
        {
			// Each entry is refreshed to the current language before its text is read, so the
			// combined label matches that language.
			list[i].GetComponent<LocalizedText>().OnChangeLanguage(SmartLocalization.LanguageManager.Instance);
            // Entries A, B and C become "* A\n* B\n* C", with no trailing newline.
            lbl_list.text += "* " + list[i].text;
            if(i < list.Length - 1)
            {
                lbl_list.text += "\n";
            }
        }
        // The combined label takes the first entry's font, so it picks up the localized font. An
        // empty list leaves the font unchanged and the text empty.
        if(list.Length > 0)
            lbl_list.font = list[0].font;
    }

    public override void Show(System.Action callback = null)
    {
        base.Show(callback);
		SetSpecialOfferListText();
    }

    public void OnBuySpecialOfferClick()
    {
        PurchaseController.Instance.BuySpecialOffer();
    }
}
