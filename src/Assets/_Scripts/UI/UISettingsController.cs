/*
 * Settings screen. Init runs once until Unload: it reads sound and music state from SfxController,
 * hides game objects, syncs the toggles, swaps the camera background colour and subscribes to
 * interstitial-disabled changes. Unload reverses those steps. The sound and music properties write
 * through to PlayerPrefs and SfxController. Button handlers toggle settings with an analytics
 * event, or forward to UIController, PurchaseController or the language popup. Escape goes back
 * through uiController while initialized.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISettingsController : MonoBehaviour 
{
    public UIController uiController;
    public Color cameraBgColor;

	/// <summary>
	/// Pairs Init with Unload and also gates Escape handling in Update.
	/// </summary>
	private bool initialized = false;
	
	private bool _isSoundOn = true;
	public ToggleButton btn_sound;
	
	private bool _isMusicOn = true;
	public ToggleButton btn_music;
	
	public ToggleButton btn_graphics;

    public Button btn_restore;
	
	public Button btn_noads;

    public UIPopupLanguages popupLang = null;

	private Color prevCameraColor = Color.black;
	
	public void Init()
	{
        if (initialized)    return;

        // Assigning through the properties also writes the current values back to PlayerPrefs and
        // SfxController.
        IsSoundOn = SfxController.Instance.SoundOn;
        IsMusicOn = SfxController.Instance.MusicOn;
        initialized = true;

        GameController.Instance.HideAllGameobjects();

        btn_sound.IsON = IsSoundOn;
        btn_music.IsON = IsMusicOn;
        // The graphics toggle reads ON when low graphics quality is off.
        btn_graphics.IsON = !GameController.Instance.LowGraphicsQuality;

		// Saved before being overwritten so Unload can restore it. The initialized guard stops a
		// second Init from saving the settings colour as the original.
		prevCameraColor = Camera.main.backgroundColor;
        Camera.main.backgroundColor = cameraBgColor;

        popupLang.gameObject.SetActive(false);
		// The restore button is hidden every time the screen opens.
		btn_restore.gameObject.SetActive(false);

		AdsController.Instance.OnInterstitialAdsDisabledChanged += OnAdsDisabled;
		OnAdsDisabled(AdsController.Instance.DisableInterstitials);
	}
	
	private void OnAdsDisabled(bool isDisabled)
	{
	}

	public void Unload()
	{
        if (!initialized)   return;
        initialized = false;

        popupLang.gameObject.SetActive(false);
        GameController.Instance.ShowGameobjects();

		Camera.main.backgroundColor = prevCameraColor;

		AdsController.Instance.OnInterstitialAdsDisabledChanged -= OnAdsDisabled;
	}
	
	/// <summary>
	/// The setter stores 1 or 0 under "settings_sound", updates SfxController and saves PlayerPrefs
	/// straight away. The getter returns only the cached field.
	/// </summary>
	public bool IsSoundOn {get {return _isSoundOn;}
		set 
		{
			_isSoundOn = value;
			if(_isSoundOn) 
			{
				PlayerPrefs.SetInt("settings_sound", 1);
				SfxController.Instance.SoundOn = true;
			}	else	
			{
				PlayerPrefs.SetInt("settings_sound", 0);
				SfxController.Instance.SoundOn = false;
			}
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Same pattern as IsSoundOn, using the "settings_music" key and SfxController.MusicOn.
	/// </summary>
	public bool IsMusicOn {get {return _isMusicOn;}
		set 
		{
			_isMusicOn = value;
			if(_isMusicOn) 
			{
				PlayerPrefs.SetInt("settings_music", 1);
				SfxController.Instance.MusicOn = true;
			}	else	
			{
				PlayerPrefs.SetInt("settings_music", 0);
				SfxController.Instance.MusicOn = false;
			}
			PlayerPrefs.Save();
		}
	}
	
	public void OnSoundClick() 
	{
		// The new value is the opposite of SfxController's state, not of the cached field. The
		// logged value is the state after toggling.
		IsSoundOn = !SfxController.Instance.SoundOn;

        var log = "Btn settings sound";
        var dict = new Dictionary<string, string>();
        dict.Add(AnalyticsParams.SCREEN, "SETTINGS");
        dict.Add(AnalyticsParams.TOGGLE_ENABLED, IsSoundOn.ToString());
        AnalyticsController.LogEvent(log, dict, false);
    }
	
	public void OnMusicClick() 
	{
		IsMusicOn = !SfxController.Instance.MusicOn;

        var log = "Btn settings music";
        var dict = new Dictionary<string, string>();
        dict.Add(AnalyticsParams.SCREEN, "SETTINGS");
        dict.Add(AnalyticsParams.TOGGLE_ENABLED, IsMusicOn.ToString());
        AnalyticsController.LogEvent(log, dict, false);
    }

	public void OnGraphicsClick() 
	{
		// The value logged below is the quality setting after the toggle.
		GameController.Instance.LowGraphicsQuality = !GameController.Instance.LowGraphicsQuality;

        var log = "Btn settings low visual";
        var dict = new Dictionary<string, string>();
        dict.Add(AnalyticsParams.SCREEN, "SETTINGS");
        dict.Add(AnalyticsParams.TOGGLE_ENABLED, GameController.Instance.LowGraphicsQuality.ToString());
        AnalyticsController.LogEvent(log, dict, false);
    }

	private void Update() 
	{
        // Escape acts only between Init and Unload.
        if (!initialized)    return;
        if(Input.GetKeyDown(KeyCode.Escape))
		{
            uiController.OnSettingsBackClick();
		}
	}
	
	public void OnRestoreClick()
	{
        AnalyticsController.LogEvent("Btn restore iap", null, false);
        PurchaseController.Instance.Restore();
	}

	public void OnEveryplayClick()
	{
		AnalyticsController.LogEvent("Btn Everyplay account", null, false);
        Everyplay.Show();
    }

	public void OnRateClick()
	{
        UIController.Instance.uiMenu.OnRateClick();
	}

    public void OnCollectionClick()
    {
        UIController.Instance.OnCollectionClick(false);
    }

    public void OnLanguagesClick()
    {
        popupLang.Show(null);
    }
	
	public void OnShopClick()
	{
		UIController.Instance.SettingsToShop();
	}
}
