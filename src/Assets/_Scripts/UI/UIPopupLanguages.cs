/*
 * Language picker popup. Show loads all localization fonts and gives each button label the font
 * for its language. A click switches SmartLocalization to the chosen language, saves it to
 * PlayerPrefs and logs it. Closing unloads the fonts again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIPopupLanguages : UIPopup 
{
	public GameObject btnsContriner = null;
	
	public override void Show(System.Action onClose)
	{
		base.Show(onClose);
		
		FontsLocalization.Instance.LoadAll();
		
		Text[] texts = btnsContriner.GetComponentsInChildren<Text>();
		foreach(Text t in texts) {
			// The language comes from the label's parent name with "btn_" removed, so a label
			// under "btn_de" gets the font for "de". Buttons must follow that naming.
			t.font = FontsLocalization.GetFontForLang(t.transform.parent.name.Replace("btn_", string.Empty));
		}
	}

    public void OnLanguageChangeClick(string lang)
	{
		// Choosing the language already loaded does nothing: no change, no save and no analytics
		// event.
		if(lang == SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
			return;

        SmartLocalization.LanguageManager.Instance.ChangeLanguage(lang);
		PlayerPrefs.SetString("UILangualgeCode", lang);
		PlayerPrefs.Save();

        var log = "Language change";
        var dict = new Dictionary<string, string>();
        dict.Add("Language", lang);
        AnalyticsController.LogEvent(log, dict, false);
    }

    public override void OnClose()
	{
		base.OnClose();
		FontsLocalization.Instance.UnloadAll();
	}
}
