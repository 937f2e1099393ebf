/*
 * Drives the menu overlay shown before a run (InitMain) and after it (InitGameOver). Each init
 * shows or hides button groups, the skin timer and a spawned preview skin, depending on
 * GameSession state: main-skin loop versus free mode, and whether a daily mission is running. Both
 * inits end by calling OnVideoRewardAvailability, which sets the add-time and special-offer
 * buttons from the ShowAdsButton flag the init has just set. The init flags choose which screen a
 * rewarded video, a skin event or the dev panel redraws; HideBoth clears them. The Everyplay
 * recording toggle and share preview keep their own stored preference and a thumbnail texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class UIMenuController : MonoBehaviour
{
    public UISkinTimer uiTimer;
    public GameObject ui_gameover;
    public GameObject ui_main;
    public Button btn_skinRoll;
    public Button btn_rate;

    public float RateButtonShowDelay = 240f;

    public Button btn_addTime_main;
    public Button btn_buySkin_main;
    public Transform btns_play_group;
    public Transform btns_play_group_freemode;
    public Button btn_addTime_gameover;
    public Button btn_buySkin;
    public Button btn_skinRoll_gameover;
    public Button btn_backToCollection;
    public Button btn_settings;
    public RectTransform btn_daily;
    public RectTransform btn_daily_empty;
    public Button btn_show_special;
    public Color buttonAddTimeGreyColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    public Text lbl_gameover_hint;
    string gameoverHintFormat;
    public Text lbl_timesup;

    public Transform btns_replay_group;
    public Transform btns_replay_group_freemode;

    public Transform main_btns_top;
    public Transform main_btns_mid;
    public Transform main_btns_bot;

    public Transform go_btns_top;
    public Transform go_btns_mid;
    public Transform go_btns_bot;

    public Transform btns_top_left;
    public Transform btns_top_right;

    public RectTransform btns_down_left;
    public RectTransform btns_down_right;
    public RectTransform btns_down_panel;

    public UIPopupSkipSkin popup_skinSkip;
    public UIPopupSpecialOffer popup_specialOffer;
    public UIPopup popup_daily;

    public Image img_shading;

    public ToggleButton btn_everyplay_recording;
    public Button btn_everyplay_share;
    public Image img_everyplay_thumb;
    Texture2D everyplay_thumb_txd;

    public Button dev_btnwin;

    /// <summary>
    /// Unity calls this once before the menu is first used. It makes the four corner button groups
    /// visible and hooks the daily-availability event for the life of the component.
    /// </summary>
    void Awake()
    {
        btns_top_left.gameObject.SetActive(true);
        btns_top_right.gameObject.SetActive(true);
        btns_down_left.gameObject.SetActive(true);
        btns_down_right.gameObject.SetActive(true);

        // Capture the add-time button's authored colour before greying it, because
        // OnVideoRewardAvailability restores this value once a video is available.
        buttonAddTimeOriginalColor = btn_addTime_main.image.color;
        
        btn_addTime_main.image.color = buttonAddTimeGreyColor; // start grey until we get the check for avaibility

        popup_daily.gameObject.SetActive(false);
        // The daily buttons are first shown from here, and from the direct calls at the start of
        // each init.
        DailyMissionController.OnDailyAvaibilityChanged += OnDailyAvaibilityChanged;
    }

    private bool isEveryplayButtonsInitialized;

    /// <summary>
    /// Sets up the Everyplay toggle, share button and thumbnail. The flag makes this run once, so
    /// later calls from OnReadyForRecording return at once.
    /// </summary>
    public void initEveryplayButtons() 
    {
        if (isEveryplayButtonsInitialized)
            return;

        // The flag is set before the event hookup and the direct OnReadyForRecording call below.
        // That call runs initEveryplayButtons again, and the flag makes it return at once rather
        // than recurse.
        isEveryplayButtonsInitialized = true;

        // disable button at first
        btn_everyplay_recording.gameObject.SetActive(false);
        btn_everyplay_share.gameObject.SetActive(false);
        img_everyplay_thumb.enabled = false;
        btn_everyplay_recording.IsON = false;


        // The handler is hooked before the support check, so on platforms without support the
        // buttons stay hidden and the thumbnail texture stays null.
        Everyplay.ReadyForRecording += OnReadyForRecording;

        if (!Everyplay.IsSupported())
            return;

        // get from player prefs
        _isEveryPlayRecordingEnabled = PlayerPrefsX.GetBool("IsEveryPlayRecordingEnabled", false);
        btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;

        // Thumbnail is 256 pixels wide with height scaled by the screen aspect in integer maths,
        // for example 256*1920/1080 = 455 on a 1080x1920 portrait screen.
        everyplay_thumb_txd = new Texture2D(256, 256 * Screen.height / Screen.width, TextureFormat.RGB24, false);
        Everyplay.SetThumbnailTargetTexture(everyplay_thumb_txd);
        // Applies the current readiness right away instead of waiting for the first
        // ReadyForRecording event.
        OnReadyForRecording(Everyplay.IsReadyForRecording());
    }

    

    /// <summary>
    /// The stored preference in _isEveryPlayRecordingEnabled is not changed here. The toggle and
    /// GameController only see it as on while Everyplay reports it is ready, and the toggle is
    /// hidden when it is not.
    /// </summary>
    void OnReadyForRecording(bool enabled)
    {
        initEveryplayButtons();

        // show button only in case if it's allowed
        btn_everyplay_recording.gameObject.SetActive(enabled);
        btn_everyplay_recording.IsON = enabled && _isEveryPlayRecordingEnabled;
        GameController.Instance.IsEveryPlayRecordingEnabled = enabled && _isEveryPlayRecordingEnabled;
    }

    void RequestPermission()
    {
        if(isPermitted)
        {
            return;
        }
        if (UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            isPermitted = true;
            return;
        }

        if (UniAndroidPermission.ShouldShowExplanation(AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            Debug.Log("Explanation");
        }

        
        UniAndroidPermission.RequestPremission(AndroidPermission.WRITE_EXTERNAL_STORAGE, () =>
        {
            //granted
            Debug.Log("WRITE_EXTERNAL_STORAGE is permitted NOW!!");
            isPermitted = true;
        }, () =>
        {
            //DENIED
            Debug.Log("WRITE_EXTERNAL_STORAGE id NOT permitted...");
            isPermitted = true;
        });
    }

    /// <summary>
    /// Shows the explanation message box only while the preference key has never been stored, so it
    /// appears at most once per install.
    /// </summary>
    private void ShowEveryplayDescription()
    {
        if(PlayerPrefs.HasKey("IsEveryPlayRecordingEnabled"))
        {
            return;
        }
        LanguageManager languageManager = LanguageManager.Instance;

        String headerText = languageManager.GetTextValue("msgbox_everyplay_title");
        String messageText = languageManager.GetTextValue("msgbox_everyplay_content");
        String okButton = languageManager.GetTextValue("msgbox_btn_ok");
            
        AndroidMessage.Create(headerText, messageText, okButton);
    }

    /// <summary>
    /// Flips the recording preference from the toggle, then forces it back off if Everyplay cannot
    /// record yet. It then pushes the result to GameController, PlayerPrefs and the toggle visuals.
    /// </summary>
    public void OnEveryplayToggle()
    {
        _isEveryPlayRecordingEnabled = !_isEveryPlayRecordingEnabled;

        #region Analytics event
        const string eventName = "Btn everyplay";
        Dictionary<string, string> eventParamsDict = new Dictionary<string, string>();

        eventParamsDict.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
        // The logged value is the requested state, taken before the readiness check below may turn
        // it off again.
        eventParamsDict.Add(AnalyticsParams.TOGGLE_ENABLED, _isEveryPlayRecordingEnabled.ToString());

        AnalyticsController.LogEvent(eventName, eventParamsDict);
        #endregion

        if (_isEveryPlayRecordingEnabled)
        {
            if (!Everyplay.IsReadyForRecording())
            {
                _isEveryPlayRecordingEnabled = false;
            }
        }

        if(_isEveryPlayRecordingEnabled)
        {
            // Runs before the preference is saved below, so the HasKey check inside still sees
            // whether a choice was ever stored before this one.
            ShowEveryplayDescription();
        }

        GameController.Instance.IsEveryPlayRecordingEnabled = _isEveryPlayRecordingEnabled;
        // PlayerPrefs.Save writes the value to disk at once, so the choice survives a crash or a
        // forced quit.
        PlayerPrefsX.SetBool("IsEveryPlayRecordingEnabled", _isEveryPlayRecordingEnabled);
        PlayerPrefs.Save();
        btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
    }

    /// <summary>
    /// Recording preference as the user chose it, loaded in initEveryplayButtons. Readiness only
    /// gates the effective value sent to GameController.
    /// </summary>
    bool _isEveryPlayRecordingEnabled;

    /// <summary>
    /// Opens the Everyplay sharing dialog for the last recording and logs the press with the
    /// current screen name.
    /// </summary>
    public void OnEveryplayShare()
    {
        Everyplay.ShowSharingModal();
        const string eventName = "Btn everyplay share";
        
        #region Analytics event
        Dictionary<string, string> eventParamsDict = new Dictionary<string, string>();

        eventParamsDict.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);

        AnalyticsController.LogEvent(eventName, eventParamsDict);
        #endregion
    }

    public bool IsMainInited
    {
        get {
            return isMainInited;
        }
    }

    /// <summary>
    /// Which screen was built last. InitMain and InitGameOver set one and clear the other, and
    /// HideBoth clears both. RewardedVideoSuccess and DevApply read them to redraw the right
    /// screen.
    /// </summary>
    bool isMainInited;
    bool isGameoverInited;


    /// <summary>
    /// Rewires skin events to redraw the main screen instead of the game-over screen. The init flag
    /// stops a second subscription while the main screen is already up.
    /// </summary>
    private void EventsSubscribeMain()
    {
        if(isMainInited)
        {
            return;
        }
        GameSession.Instance.OnSkinExpired += InitMain;
        GameSession.Instance.OnMainSkinChanged += InitMain;

        GameSession.Instance.OnSkinExpired -= InitGameOver;
        GameSession.Instance.OnMainSkinChanged -= InitGameOver;

        // Removing before adding leaves exactly one registration of the handler, however many
        // times this runs.
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += OnVideoRewardAvailability;
    }

    /// <summary>
    /// Mirror of EventsSubscribeMain: skin events now redraw the game-over screen, and the
    /// main-screen handlers are removed.
    /// </summary>
    private void EventsSubscribeGameover()
    {
        if (isGameoverInited)
        {
            return;
        }

        GameSession.Instance.OnSkinExpired -= InitMain;
        GameSession.Instance.OnMainSkinChanged -= InitMain;

        GameSession.Instance.OnSkinExpired += InitGameOver;
        GameSession.Instance.OnMainSkinChanged += InitGameOver;

        AdsController.Instance.OnVideoRewardAvailabilityChanged -= OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += OnVideoRewardAvailability;
    }


    /// <summary>
    /// Drops every handler that the two subscribe methods may have added. Removing a handler that
    /// is not registered does nothing, so this is valid in any state.
    /// </summary>
    public void UnsubscribeEvents()
    {
        GameSession.Instance.OnSkinExpired -= InitMain;
        GameSession.Instance.OnMainSkinChanged -= InitMain;

        GameSession.Instance.OnSkinExpired -= InitGameOver;
        GameSession.Instance.OnMainSkinChanged -= InitGameOver;

        AdsController.Instance.OnVideoRewardAvailabilityChanged -= OnVideoRewardAvailability;
    }

    /// <summary>
    /// Clears both init flags so that the next InitMain or InitGameOver subscribes again, then
    /// hides every part of the overlay.
    /// </summary>
    public void HideBoth()
    {
        isMainInited = false;
        isGameoverInited = false;
        UnsubscribeEvents();
        ui_gameover.gameObject.SetActive(false);
        ui_main.gameObject.SetActive(false);
        lbl_timesup.gameObject.SetActive(false);
        uiCryFreemode.gameObject.SetActive(false);
        freeModeSkinContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the pre-run screen. It runs on demand and again from skin-expired or
    /// main-skin-changed events, from a rewarded add-time video and from DevApply, so every call
    /// resets each element instead of assuming an earlier state.
    /// </summary>
    public void InitMain()
    {
        // Called while isMainInited still holds its old value. The flag is set true further down,
        // so repeat calls skip the resubscription.
        EventsSubscribeMain();

        btns_top_left.gameObject.SetActive(true);
        btns_top_right.gameObject.SetActive(true);
        btns_down_left.gameObject.SetActive(true);
        btns_down_right.gameObject.SetActive(true);

        // Applies the current daily state at once; after that only the event keeps the buttons in
        // sync.
        OnDailyAvaibilityChanged(DailyMissionController.Instance.IsDailyAvaible);

        btn_show_special.gameObject.SetActive(false);

        ui_gameover.gameObject.SetActive(false);
        ui_main.gameObject.SetActive(true);
        UIController.Instance.uiNewSkin.gameObject.SetActive(false);
        isMainInited = true;
        isGameoverInited = false;
        popup_skinSkip.gameObject.SetActive(false);
        popup_specialOffer.gameObject.SetActive(false);
        btn_buySkin.gameObject.SetActive(false);
        btn_buySkin_main.gameObject.SetActive(false);
        // Reset before the branches, which set it to true only when GameSession.IsTimeLeft holds.
        // OnVideoRewardAvailability at the end reads the final value.
        ShowAdsButton = false;
        lbl_timesup.gameObject.SetActive(false);
        btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
        btn_settings.gameObject.SetActive(true);
        btns_replay_group_freemode.gameObject.SetActive(false);
        UIController.Instance.btn_use_snails.gameObject.SetActive(true);
        UIController.Instance.btn_use_shield.gameObject.SetActive(true);

        // Main-skin loop: the countdown timer and skin-roll layout. Otherwise free mode shows a
        // spawned preview skin and a crystals panel.
        if (GameSession.IsPlayingMainSkinLoop)
        {
            RemoveFreemodeSkin();
            uiCryFreemode.gameObject.SetActive(false);
            btns_play_group_freemode.gameObject.SetActive(false);

            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);
            
            uiTimer.transform.localScale = Vector3.one;
            // The timer is not initialised or shown while this menu is inactive. OnEnable later
            // restores it from wasTimerActive.
            if (gameObject.activeInHierarchy)
            {
                uiTimer.Init();
                uiTimer.gameObject.SetActive(true);
            }
            


            // The play group and the skin-roll button are exclusive: exactly one is shown, chosen
            // by GameSession.IsTimeLeft.
            btns_play_group.gameObject.SetActive(!GameSession.IsTimeLeft);

            btn_skinRoll.gameObject.SetActive(GameSession.IsTimeLeft);
            btn_skinRoll.transform.SetParent(main_btns_mid, false);

            if (GameSession.IsTimeLeft)
            {
                uiTimer.HideTime();

                //hide timer text moves it y up 
                uiTimer.SetTimerY(-85f);

                lbl_timesup.gameObject.SetActive(true);
                GameSession.Instance.IncrementSkipExpireCounter();
                ShowAdsButton = true;

                // Layout 2 raises the bottom corner buttons to y = 40 to make room for the
                // times-up label and the raised timer.
                setupDownBtnsPos(2);
                UIController.Instance.btn_use_snails.gameObject.SetActive(false);
                UIController.Instance.btn_use_shield.gameObject.SetActive(false);
            }
            else
            {
                setupDownBtnsPos(0);
                uiTimer.gameObject.SetActive(false);
                lbl_timesup.gameObject.SetActive(false);
                Debug.Log("2 NOTT SHOWING ADS BUTTON HERE");
            }
        }
        else
        {
            // Free mode keeps the bottom corners at y = -80 and lifts the preview skin container
            // to local y 3.05.
            setupDownBtnsPos(0);
            EnableFreeSkinContainer(3.05f);

            // During a daily mission no preview skin or crystals panel is spawned.
            if (!DailyMissionController.Instance.IsPlayingDailyMission)
            {
                SpawnFreemodeSkin();
                uiCryFreemode.gameObject.SetActive(true);
                uiCryFreemode.Init(GameSession.Instance.CurrentSkinPrefab);
            }
            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(false);
            // Standard play group when not on a main skin and either no daily mission is running
            // or locked skins remain, or when a new main skin is due and locked skins are
            // available. Example: IsPlayingMainSkin false, no daily mission gives the standard
            // group; main skin playing and no pick-up pending gives the free-mode group.
            if ((!GameSession.IsPlayingMainSkin && (!DailyMissionController.Instance.IsPlayingDailyMission || GameController.Instance.skinsController.LockedSkinsCount != 0)) || (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.AvailableLockedSkinsCount > 0))
            {
                btns_play_group.gameObject.SetActive(true);
                btns_play_group_freemode.gameObject.SetActive(false);
            }         
            else
            {
                btns_play_group_freemode.gameObject.SetActive(true);
                btns_play_group.gameObject.SetActive(false);
            }

            // Moves the first child of the crystals panel to y = 120 on every init, so earlier
            // layouts cannot leave it elsewhere.
            RectTransform t = uiCryFreemode.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 pos = t.anchoredPosition;
            pos.y = 120f;
            t.anchoredPosition = pos;

            btn_skinRoll.gameObject.SetActive(false);
            btn_buySkin_main.gameObject.SetActive(false);
            uiTimer.gameObject.SetActive(false);
            
            btn_rate.gameObject.SetActive(false);
        }

        // Resets the roll button inside its new parent main_btns_mid so it sits at the parent's
        // anchor.
        btn_skinRoll.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;


        // Must come after ShowAdsButton is decided above. It shows or hides the add-time and
        // special-offer buttons and may switch the play groups again.
        OnVideoRewardAvailability(AdsController.Instance.IsRewardedVideoAvailable());

        // A running daily mission overrides both branches: no preview skin, default bottom layout
        // and no skin roll.
        if (DailyMissionController.Instance.IsPlayingDailyMission)
        {
            RemoveFreemodeSkin();
            setupDownBtnsPos(0);
            uiCryFreemode.gameObject.SetActive(false);
            btn_skinRoll.gameObject.SetActive(false);
        }
    }

    string GetAddTimeStr()
    {
        int addTimeSeconds =  AdsController.Instance.GetRewardAmount()*60;
        if (addTimeSeconds < 0)
        {
            //means iff an error then get model value
            addTimeSeconds = GameSession.Instance.AdsAddTimeAmountSeconds;
        }
        
        return string.Format("{0:D1}:{1:D2}", addTimeSeconds / 60, addTimeSeconds % 60);
    }

    

    /// <summary>
    /// Shows a 114-pixel-wide, full-height strip from the middle of the recording thumbnail. With
    /// the 256-wide texture the strip starts at x = (256 - 114) / 2 = 71.
    /// </summary>
    public void CreateEveryplayPreview(Image img_thumb)
    {
        if (everyplay_thumb_txd != null)
        {
            img_thumb.enabled = true;
            // The sprite is rebuilt only when the image has none or shows another texture. The
            // texture's pixels are refreshed in place, so the same sprite stays valid across
            // recordings.
            if (!img_thumb.sprite || img_thumb.sprite.texture != everyplay_thumb_txd)
            {
                img_thumb.sprite = Sprite.Create(everyplay_thumb_txd,
                        new Rect((everyplay_thumb_txd.width - 114) / 2, 0, 114, everyplay_thumb_txd.height),
                        Vector2.zero);
            }
        }
        else
        {
            Debug.Log("everyplay: no txd for thumb");
            img_thumb.enabled = false;
        }
    }

    /// <summary>
    /// Builds the post-run screen. It follows the same pattern as InitMain with the replay groups
    /// and go_* parents, adds the Everyplay share button, and uses the gameover hint label.
    /// </summary>
    public void InitGameOver()
    {  
        EventsSubscribeGameover();
        popup_skinSkip.gameObject.SetActive(false);
        popup_specialOffer.gameObject.SetActive(false);
        btns_top_left.gameObject.SetActive(true);
        btns_top_right.gameObject.SetActive(true);
        btns_down_left.gameObject.SetActive(true);
        btns_down_right.gameObject.SetActive(true);

        OnDailyAvaibilityChanged(DailyMissionController.Instance.IsDailyAvaible);

        btn_show_special.gameObject.SetActive(false);

        UIController.Instance.uiNewSkin.gameObject.SetActive(false);
        ui_gameover.gameObject.SetActive(true);
        ui_main.gameObject.SetActive(false);
        btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
        btn_rate.gameObject.SetActive(false);

        btns_play_group_freemode.gameObject.SetActive(false);

        // Share is offered only when recording was wanted and GameController reports a video for
        // this run.
        if (_isEveryPlayRecordingEnabled && GameController.Instance.EveryPlayRecordedVideo) 
        {
            btn_everyplay_share.gameObject.SetActive(true);
            CreateEveryplayPreview(img_everyplay_thumb);
        }
        else 
        {
            btn_everyplay_share.gameObject.SetActive(false);
            img_everyplay_thumb.enabled = false;
        }

        ShowAdsButton = false;
        isGameoverInited = true;
        isMainInited = false;
        lbl_timesup.gameObject.SetActive(false);

        btn_buySkin.gameObject.SetActive(false);
        btn_buySkin_main.gameObject.SetActive(false);

        btn_settings.gameObject.SetActive(true);
        UIController.Instance.btn_use_snails.gameObject.SetActive(true);
        UIController.Instance.btn_use_shield.gameObject.SetActive(true);

        // Main-skin loop on the game-over screen: replay group or skin roll by
        // GameSession.IsTimeLeft, as on the main screen.
        if (GameSession.IsPlayingMainSkinLoop)
        {
            RemoveFreemodeSkin();
            uiCryFreemode.gameObject.SetActive(false);

            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);

            btns_replay_group.gameObject.SetActive(!GameSession.IsTimeLeft);
            btns_replay_group_freemode.gameObject.SetActive(false);
            btn_skinRoll_gameover.gameObject.SetActive(GameSession.IsTimeLeft);
            btn_skinRoll_gameover.transform.SetParent(go_btns_mid, false);
            if (gameObject.activeInHierarchy)
            {
                uiTimer.gameObject.SetActive(true);
                uiTimer.Init();
            }

            lbl_gameover_hint.gameObject.SetActive(false);
            // The label's authored text is kept the first time as a format string, so later calls
            // format the original template again rather than the already filled text. The main
            // skin's label goes into its placeholder.
            gameoverHintFormat = gameoverHintFormat ?? lbl_gameover_hint.text;
            lbl_gameover_hint.text = string.Format(gameoverHintFormat, GameSession.Instance.MainSkinPrefab.Label);

            // Time has run out, so the timer text is hidden and the add-time button is allowed.
            // Each game-over with IsTimeLeft true also counts one step on the skip-expire counter.
            if (GameSession.IsTimeLeft)
            {
                lbl_timesup.gameObject.SetActive(true);
                uiTimer.SetTimerY(-85f);
               
                uiTimer.HideTime();

                ShowAdsButton = true;
                GameSession.Instance.IncrementSkipExpireCounter();
                setupDownBtnsPos(2);
                UIController.Instance.btn_use_snails.gameObject.SetActive(false);
                UIController.Instance.btn_use_shield.gameObject.SetActive(false);
            }
            else
            {
                // Layout 1 keeps the bottom buttons at y = 0 while the level progress bar is
                // visible; layout 0 drops them to y = -80 when it is not.
                setupDownBtnsPos(UIController.Instance.ui_levelProgress.activeSelf?1:0);
                uiTimer.SetTimerY(-75f);
                uiTimer.ShowTime();
                lbl_timesup.gameObject.SetActive(false);     
            }
        }
        else
        {
            // Unlike InitMain, the preview skin is spawned here before the daily-mission check.
            // The check only governs the crystals panel.
            setupDownBtnsPos(1); //for freemode

            SpawnFreemodeSkin();
            if (!DailyMissionController.Instance.IsPlayingDailyMission)
            {
                uiCryFreemode.gameObject.SetActive(true);
                uiCryFreemode.Init(GameSession.Instance.CurrentSkinPrefab);
            }
            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(false);

            lbl_gameover_hint.gameObject.SetActive(false);

            btn_skinRoll_gameover.gameObject.SetActive(false);
            // Same container height as on the main screen: 2.8 + 0.25 = 3.05.
            EnableFreeSkinContainer(2.8f + 0.25f);

            RectTransform t = uiCryFreemode.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 pos = t.anchoredPosition;
            pos.y = 120f;
            t.anchoredPosition = pos;


            uiTimer.gameObject.SetActive(false);

            // Same rule as in InitMain, plus one case: an active special offer also selects the
            // standard replay group.
            if ((!GameSession.IsPlayingMainSkin && (!DailyMissionController.Instance.IsPlayingDailyMission || GameController.Instance.skinsController.LockedSkinsCount != 0)) || GameSession.Instance.SpecialOfferEnabled || (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.AvailableLockedSkinsCount > 0)) 
            {
                btns_replay_group_freemode.gameObject.SetActive(false);
                btns_replay_group.gameObject.SetActive(true);
            }
            else
            {
                btns_replay_group_freemode.gameObject.SetActive(true);
                btns_replay_group.gameObject.SetActive(false);
            }
        }

        btn_skinRoll_gameover.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        OnVideoRewardAvailability(AdsController.Instance.IsRewardedVideoAvailable());

        // A running daily mission hides the crystals panel and skin roll, but the preview skin
        // spawned above is left in place.
        if (DailyMissionController.Instance.IsPlayingDailyMission)
        {
            uiCryFreemode.gameObject.SetActive(false);
            btn_skinRoll_gameover.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unhooks the reward handler and hides the shading, timer, free skin container and crystals
    /// panel while the menu is off. Before hiding, it records whether the timer and container were
    /// visible so OnEnable can restore them. The implicit bool checks skip objects Unity has
    /// already destroyed.
    /// </summary>
    void OnDisable()
    {
        AdsController.Instance.OnVideoRewardSuccess -= RewardedVideoSuccess;
        if (img_shading)
            img_shading.gameObject.SetActive(false);
        if(uiTimer)
        {
            // Shares wasTimerActive with the dev panel and the popups. Whichever hides the timer
            // last decides what is restored.
            wasTimerActive = uiTimer.gameObject.activeInHierarchy;
            uiTimer.gameObject.SetActive(false);
        }
        if(freeModeSkinContainer)
        {
            wasFreeSkinContainerEnabled = freeModeSkinContainer.gameObject.activeInHierarchy;
            freeModeSkinContainer.gameObject.SetActive(false);
        }
        if(uiCryFreemode)
        {
            uiCryFreemode.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-hooks the reward handler and restores the visibility recorded in OnDisable. The crystals
    /// panel is not restored here; the next init shows it.
    /// </summary>
    void OnEnable()
    {
        AdsController.Instance.OnVideoRewardSuccess += RewardedVideoSuccess;
        if (img_shading)
            img_shading.gameObject.SetActive(true);
        if(uiTimer)
        {
            uiTimer.gameObject.SetActive(wasTimerActive);
        }
        if (freeModeSkinContainer)
        {
            freeModeSkinContainer.gameObject.SetActive(wasFreeSkinContainerEnabled);
        }
    }

    /// <summary>
    /// Logs the press, opens the store rating page and hides the rate button.
    /// </summary>
    public void OnRateClick()
    {
        const string eventName = "Btn rate";

        #region Analytics event
        Dictionary<string, string> eventParamsDict = new Dictionary<string, string>();

        eventParamsDict.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);

        AnalyticsController.LogEvent(eventName, eventParamsDict);
        #endregion

        RateTool.RateAppDirect();
        btn_rate.gameObject.SetActive(false);
    }

    /// <summary>
    /// No video ready means no ad is played: without internet the no-WiFi popup opens, with
    /// internet a localized loading message is shown. The reward itself arrives later through
    /// RewardedVideoSuccess, hooked in OnEnable.
    /// </summary>
    public void OnAddTimeClick()
    {
        if(!AdsController.Instance.IsRewardedVideoAvailable())
        {
            if(!AdsController.HasInternetConnection)
            {
                //show popup no wifi
                popup_skinSkip.ShowNoWIFI();
            }
            else
            {
                Debug.LogWarning("No ads but WIFI on");
                
                // LaguageManager resources
                LanguageManager languageManager = LanguageManager.Instance;

                String headerText = languageManager.GetTextValue("lbl_videoloading_title");
                String messageText = languageManager.GetTextValue("lbl_videoloading_text");
                String okButton = languageManager.GetTextValue("msgbox_btn_ok");
                
                // Android Message
                AndroidMessage.Create(headerText, messageText, okButton);
            }
            return;
        }


        // Music is muted before the ad starts playing.
        SfxController.Instance.MuteMusic();


        AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.AddTime, false, true);
    }

    /// <summary>
    /// Acts only on the AddTime video action. After adding time it rebuilds the current screen so
    /// the timer and buttons match the new time; when isMainInited is false this always takes the
    /// InitGameOver path.
    /// </summary>
    void RewardedVideoSuccess(AdsController.RewardedVideoAction videoAction)
    {
        if (videoAction == AdsController.RewardedVideoAction.AddTime)
        {
            GameSession.Instance.AddVideoTime();

            if (isMainInited)
                InitMain();
            else
                InitGameOver();
        }
    }

    /// <summary>
    /// Starts a purchase of the current main skin, passing its purchase IDs and object name.
    /// </summary>
    public void OnBuySkinClick()
    {
        PurchaseController.Instance.BuyItem(GameSession.Instance.MainSkinPrefab.PurchaseIds, GameSession.Instance.MainSkinPrefab.name);
    }

    public GameObject dev_panel;

    /// <summary>
    /// Whether the timer was visible before the dev panel, a popup or OnDisable hid it; read back
    /// when that UI closes or the menu is re-enabled.
    /// </summary>
    private bool wasTimerActive = false;

    /// <summary>
    /// Fills each dev field from the live value. The time-left field starts empty so DevApply
    /// ignores it unless something is typed. The action toggles start off. The timer and preview
    /// skin are hidden while the panel is open.
    /// </summary>
    public void ShowDevPanel()
    {
        dev_panel.SetActive(true);
        dev_panel.transform.Find("ed_timeleft").GetComponent<InputField>().text = string.Empty;
        dev_panel.transform.Find("ed_maxtime").GetComponent<InputField>().text = GameSession.Instance.SkinAviableSeconds.ToString();
        dev_panel.transform.Find("ed_swipelen").GetComponent<InputField>().text = GameController.Instance.skinsController.SwipeLength.ToString();
        dev_panel.transform.Find("ed_shields_qty").GetComponent<InputField>().text = BonusesController.Instance.Shields.ToString();
        dev_panel.transform.Find("ed_snail_qty").GetComponent<InputField>().text = BonusesController.Instance.Snails.ToString();
        dev_panel.transform.Find("ed_daily_delay").GetComponent<InputField>().text = DailyMissionController.DaliyCalldown.ToString();
		dev_panel.transform.Find("ed_ads_delay").GetComponent<InputField>().text = AdsController.Instance.IntersticialDelay.ToString();

        dev_panel.transform.Find("togglegroup/cb_resetLevel").GetComponent<Toggle>().isOn = false;
        dev_panel.transform.Find("togglegroup/cb_LockAllSkins").GetComponent<Toggle>().isOn = false;
        dev_panel.transform.Find("togglegroup/cb_UnlockAllSkins").GetComponent<Toggle>().isOn = false;
        dev_panel.transform.Find("cb_immortality").GetComponent<Toggle>().isOn = Player.DevShieldActivated;
        dev_panel.transform.Find("cb_winbutton").GetComponent<Toggle>().isOn = dev_btnwin.gameObject.activeInHierarchy;
        dev_panel.transform.Find("cb_spawnwholelevel").GetComponent<Toggle>().isOn = GameController.Instance.Spawn.SpawnWholeLevel;
        dev_panel.transform.Find("cb_disablecolliders").GetComponent<Toggle>().isOn = GameController.Instance.Spawn.dev_disablecolliders;
        dev_panel.transform.Find("cb_disableads").GetComponent<Toggle>().isOn = AdsController.Instance.DisableInterstitials;
        dev_panel.transform.Find("cb_resetdaily").GetComponent<Toggle>().isOn = false;

        dev_panel.transform.Find("ed_snail").GetComponent<InputField>().text = BonusesController.Instance.SnailTimescale.ToString();
        dev_panel.transform.Find("ed_shieldDuration").GetComponent<InputField>().text = BonusesController.Instance.ShieldDuration.ToString();

        dev_panel.transform.Find("ed_dailylvl").GetComponent<InputField>().text = DailyMissionController.Instance.forceLvlIndex.ToString();

        wasTimerActive = uiTimer.gameObject.activeInHierarchy;
        uiTimer.gameObject.SetActive(false);

        if(freemodeSkin)
        {
            freemodeSkin.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Closes the dev panel and restores the timer to its recorded state and the preview skin, if
    /// one exists.
    /// </summary>
    public void HideDevPanel()
    {
        dev_panel.SetActive(false);
        uiTimer.gameObject.SetActive(wasTimerActive);

        if(freemodeSkin)
        {
            freemodeSkin.gameObject.SetActive(true);
        }
        
    }

    /// <summary>
    /// Applies the dev panel. Each numeric field uses -1 as "leave unchanged", so an empty,
    /// unparsable or negative entry keeps the current value.
    /// </summary>
    public void DevApply()
    {

        int res = -1;

        if (!int.TryParse(dev_panel.transform.Find("ed_daily_delay").GetComponent<InputField>().text, out res)) res = -1;
        if (res >= 0)
        {
            DailyMissionController.DaliyCalldown = res;
        }

		float res2 = -1;

		if (!float.TryParse(dev_panel.transform.Find("ed_ads_delay").GetComponent<InputField>().text, out res2)) res2 = -1;
		if (res2 >= 0)
		{
			AdsController.Instance.IntersticialDelay = res2;
		}

		res = -1;

        float f_swipelen = -1f;
        if (!float.TryParse(dev_panel.transform.Find("ed_swipelen").GetComponent<InputField>().text, out f_swipelen)) f_swipelen = -1f;
        if (f_swipelen >= 0f)
        {
            GameController.Instance.skinsController.SwipeLength = f_swipelen;

            if (GameController.Instance.player)
            {
                GameController.Instance.player.SwipeLen = f_swipelen;
            }
        }

        res = -1;
        if (!int.TryParse(dev_panel.transform.Find("ed_maxtime").GetComponent<InputField>().text, out res)) res = -1;
        if (res >= 0)
        {
            GameSession.Instance.SkinAviableSeconds = res;
        }

        res = -1;
        // TryParse writes 0 on failure, and only a positive entry is applied, so an empty field
        // changes nothing.
        int.TryParse(dev_panel.transform.Find("ed_timeleft").GetComponent<InputField>().text, out res);
        if (res > 0)
        {
            // Adds the difference between the typed target and the remaining whole seconds. For
            // example, a target of 300 with 120.4 s left adds 300 - 120 = 180.
            GameSession.Instance.AddVideoTime(res - (int)GameSession.TimeLeft.TotalSeconds, true);
        }

        Player.DevShieldActivated = dev_panel.transform.Find("cb_immortality").GetComponent<Toggle>().isOn;
        dev_btnwin.gameObject.SetActive(dev_panel.transform.Find("cb_winbutton").GetComponent<Toggle>().isOn);
        // The three level and skin options are checked in order and only the first ticked one
        // runs. Reset wipes every PlayerPrefs key and quits the application.
        if(dev_panel.transform.Find("togglegroup/cb_resetLevel").GetComponent<Toggle>().isOn)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Application.Quit();
        }
        else if (dev_panel.transform.Find("togglegroup/cb_LockAllSkins").GetComponent<Toggle>().isOn)
        {
            // Lock all uses page -1 and unlock all uses page 10000 before changing the lock flag
            // on every skin.
            GameController.Instance.skinsController.devUnlockPage(-1);
            GameController.Instance.skinsController.ChangeSkinsLock(true);
        }
        else if (dev_panel.transform.Find("togglegroup/cb_UnlockAllSkins").GetComponent<Toggle>().isOn)
        {

            GameController.Instance.skinsController.devUnlockPage(10000);
            GameController.Instance.skinsController.ChangeSkinsLock(false);
        }

        GameController.Instance.Spawn.SpawnWholeLevel = dev_panel.transform.Find("cb_spawnwholelevel").GetComponent<Toggle>().isOn;

        GameController.Instance.Spawn.dev_disablecolliders = dev_panel.transform.Find("cb_disablecolliders").GetComponent<Toggle>().isOn;
        AdsController.Instance.DisableInterstitials = dev_panel.transform.Find("cb_disableads").GetComponent<Toggle>().isOn;

        float fd = -1f;
        if (!float.TryParse(dev_panel.transform.Find("ed_shieldDuration").GetComponent<InputField>().text, out fd)) fd = -1f;
        if (fd >= 0f)
        {
            BonusesController.Instance.ShieldDuration = fd;
        }

        float fx = -1f;
        if (!float.TryParse(dev_panel.transform.Find("ed_snail").GetComponent<InputField>().text, out fx)) fx = -1f;
        if (fx >= 0f)
        {
            BonusesController.Instance.SnailTimescale = fx;
        }

        // If a daily mission is running when the daily state is reset, OnGachaClick runs to leave
        // the current screen flow.
        if (dev_panel.transform.Find("cb_resetdaily").GetComponent<Toggle>().isOn)
        {
            DailyMissionController.Instance.ResetDaily();
            if(DailyMissionController.Instance.IsPlayingDailyMission)
            {
                OnGachaClick();
            }
        }

        int qty = -1;
        if (!int.TryParse(dev_panel.transform.Find("ed_snail_qty").GetComponent<InputField>().text, out qty)) qty = -1;
        if (qty >= 0)
        {
            BonusesController.Instance.Snails = qty;
        }

        qty = -1;
        if (!int.TryParse(dev_panel.transform.Find("ed_shields_qty").GetComponent<InputField>().text, out qty)) qty = -1;
        if (qty >= 0)
        {
            BonusesController.Instance.Shields = qty;
        }
       
        int ld = -1;
        // A failed parse leaves ld at 0, because TryParse overwrites it, so an empty field is
        // compared as level 0.
        int.TryParse(dev_panel.transform.Find("ed_dailylvl").GetComponent<InputField>().text, out ld);
        if (ld != DailyMissionController.Instance.forceLvlIndex)
        {
            if (DailyMissionController.Instance.IsPlayingDailyMission)
            {
                OnGachaClick();
            }
            DailyMissionController.Instance.forceLvlIndex = ld;
        }
       
       


        // Rebuilds whichever screen was last built so the new values show, then closes the panel.
        if (isGameoverInited)
        {
            InitGameOver();
        }
        else if (isMainInited)
        {
            InitMain();
        }
        HideDevPanel();
    }

    /// <summary>
    /// Sets the add-time, special-offer and play or replay group buttons from video availability.
    /// When ShowAdsButton is false or a special offer is active, both add-time buttons are hidden
    /// and the method returns early.
    /// </summary>
    void OnVideoRewardAvailability(bool isAvailable)
    {
        if(!ShowAdsButton || GameSession.Instance.SpecialOfferEnabled)
        {
            btn_addTime_main.gameObject.SetActive(false);
            btn_addTime_gameover.gameObject.SetActive(false);

            if(GameSession.IsPlayingMainSkinLoop)
            {
                // In the main-skin loop, free-mode groups appear when a video should exist but is
                // not loaded, a new main skin is due, or no locked skins remain. The trailing
                // special-offer test means an active offer always takes the standard groups.
                if(((!isAvailable && AdsController.HasInternetConnection) || GameSession.Instance.NeedsPickUpNewMainSkin || GameController.Instance.skinsController.AvailableLockedSkinsCount == 0) && !GameSession.Instance.SpecialOfferEnabled)
                {
                    btns_play_group_freemode.gameObject.SetActive(true);
                    btns_replay_group_freemode.gameObject.SetActive(true);
                    btns_play_group.gameObject.SetActive(false);
                    btns_replay_group.gameObject.SetActive(false);
                    Debug.Log("ERE 1" + GameSession.IsPlayingMainSkinLoop);
                }
                else
                {
                    btns_play_group_freemode.gameObject.SetActive(false);
                    btns_replay_group_freemode.gameObject.SetActive(false);
                    btns_play_group.gameObject.SetActive(true);
                    btns_replay_group.gameObject.SetActive(true);
                }

            }
           
            return;
        }

        // The special-offer button appears only when the popup allows it. Showing it also resets
        // the skip-expire counter that each time-out incremented.
        if (popup_specialOffer.CanPopupBeShown())
        {
            // A stored special price replaces the popup's price text only when it is not blank
            // after trimming.
            string p = PlayerPrefs.GetString("SPECIALPRICE", string.Empty);
            if (!p.Trim().Equals(string.Empty))
            {
                Debug.Log("SETTING SPECIAL PRICE HERE:" + p);
                popup_specialOffer.SetPriceText(p);
            }

            btn_show_special.gameObject.SetActive(true);
            GameSession.Instance.ResetSkipExpireCounter();
            // The skin with ID 11 gets the popup's darkened tint on this button; every other skin
            // gets white.
            if (GameSession.Instance.MainSkinPrefab && GameSession.Instance.MainSkinPrefab.ID == 11)
            {
                 btn_show_special.image.color = popup_specialOffer.darkenColor;
            }
            else
            {
                btn_show_special.image.color = Color.white;
            }
        }

        
        // Internet but no loaded video: the main button stays visible but grey, and the game-over
        // one is hidden. Otherwise both show in full colour, including when offline, and a press
        // then gives the no-WiFi popup.
        if (!isAvailable && AdsController.HasInternetConnection)
        {
            btn_addTime_main.gameObject.SetActive(true);
            btn_addTime_main.image.color = buttonAddTimeGreyColor;
            btn_addTime_gameover.gameObject.SetActive(false);
                       
        }
        else
        {
            btn_addTime_main.gameObject.SetActive(true);
            btn_addTime_main.image.color = buttonAddTimeOriginalColor;
            btn_addTime_gameover.gameObject.SetActive(true);
        }        
    }

    /// <summary>
    /// Authored add-time colour captured in Awake, used to undo the grey tint.
    /// </summary>
    public Color buttonAddTimeOriginalColor;

    /// <summary>
    /// Hides the timer while the special offer popup is open. The shared close callback puts it
    /// back.
    /// </summary>
    public void OnShowSpecialClick()
    {
        wasTimerActive = uiTimer.gameObject.activeInHierarchy;
        uiTimer.gameObject.SetActive(false);
        popup_specialOffer.Show(OnSkipSkinPopupClosed);
    }

    public void ShowSkipSkinsPopup()
    {
        popup_skinSkip.Show(OnSkipSkinPopupClosed);
    }

    /// <summary>
    /// Gacha button. The timer state is recorded first so the popup close callback can restore it.
    /// </summary>
    public void OnGachaClick()
    {
        wasTimerActive = uiTimer.gameObject.activeInHierarchy;
        AdsController.Instance.UnPauseStuff();

        if (GameSession.IsPlayingMainSkinLoop)
        {
            #region Analytics event
            const string eventName = "Btn gacha";
            Dictionary<string, string> eventParamsDict = new Dictionary<string, string>();

            eventParamsDict.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);

            AnalyticsController.LogEvent(eventName, eventParamsDict);
            #endregion
            uiTimer.gameObject.SetActive(false);
            // Picking needs more than one available locked skin. With one or none, the no-skins
            // popup is shown instead.
            if(GameController.Instance.skinsController.AvailableLockedSkinsCount > 1)
                popup_skinSkip.Show(OnSkipSkinPopupClosed);
            else
                UIController.Instance.ShowNoSkinsForPickPopup(OnSkipSkinPopupClosed);
            return;            
        }
        else if(GameSession.IsPlayingMainSkin || (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.LockedSkinsCount > 0)) 
        {
            // Outside the loop, playing a main skin or a pending pick-up with locked skins opens
            // the skins machine under the same more-than-one rule.
            if(GameController.Instance.skinsController.AvailableLockedSkinsCount > 1)
                UIController.Instance.OnSkinsMachineClick();
            else
                UIController.Instance.ShowNoSkinsForPickPopup(OnSkipSkinPopupClosed);
            return;
        }
        else
        {
            // Any other state only plays the screen flash animation from its first frame.
            UIController.Instance.anim.Play("UIScreenFlash", 0, 0f);
        }
    }

    public void OnBackToCollectionClick()
    {
        UIController.Instance.OnCollectionClick(false);
    }

    public void OnBackToMenuClick()
    {
        UIController.Instance.OnReplayClick(false);
    }

    /// <summary>
    /// Close callback shared by the skip-skin, special-offer and no-skins popups. It restores the
    /// timer to the state recorded before the popup opened.
    /// </summary>
    private void OnSkipSkinPopupClosed()
    {
        uiTimer.gameObject.SetActive(wasTimerActive);
    }


    /// <summary>
    /// Preview skin spawned into freeModeSkinContainer for free mode. It is reused while its ID
    /// matches the active player and destroyed otherwise.
    /// </summary>
    Player freemodeSkin;
    private bool wasFreeSkinContainerEnabled;
    private bool isPermitted;
    public Transform freeModeSkinContainer;
    /// <summary>
    /// Gates the add-time button in OnVideoRewardAvailability; the inits set it true only when time
    /// has run out.
    /// </summary>
    private bool ShowAdsButton;

    /// <summary>
    /// Keeps at most one preview skin. An existing one is reactivated when its ID matches
    /// GameController's player, and destroyed and replaced from CurrentSkinPrefab otherwise,
    /// including when there is no player.
    /// </summary>
    void SpawnFreemodeSkin()
    {
        if (freemodeSkin)
        {
            if (!GameController.Instance.player || freemodeSkin.ID != GameController.Instance.player.ID)
            {
                Destroy(freemodeSkin.gameObject);
                freemodeSkin = null;
            }
            else
            {
                freemodeSkin.gameObject.SetActive(true);
                return;
            }
        }
        
        freemodeSkin = UIController.Instance.SpawnSkinForUI(GameSession.Instance.CurrentSkinPrefab, freeModeSkinContainer);
    }

    public UIPanelCrystals uiCryFreemode;

    /// <summary>
    /// Destroys the preview skin when the main-skin loop or a daily mission takes over the screen.
    /// </summary>
    void RemoveFreemodeSkin()
    {
        if(freemodeSkin)
        {
            Destroy(freemodeSkin.gameObject);
            freemodeSkin = null;
        }
    }

    /// <summary>
    /// Does nothing while this component is inactive, so the container is not shown under a hidden
    /// menu. OnEnable restores it from the recorded state instead.
    /// </summary>
    public void EnableFreeSkinContainer(float y)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        freeModeSkinContainer.gameObject.SetActive(true);
        Vector3 pos = freeModeSkinContainer.localPosition;
        pos.y = y;
        freeModeSkinContainer.localPosition = pos;
    }



    void setupDownBtnsPos(int pos)//1 - default gachatime; 2 - signal under timer
    {
        Vector2 posl = btns_down_left.anchoredPosition;
        Vector2 posr = btns_down_right.anchoredPosition;
        Vector2 posp = btns_down_panel.anchoredPosition;
        // Case 0 sets y = -80, 1 sets 0 and 2 sets 40 for both corner groups, and every case sets
        // the panel x to 0. Any other value writes the positions back unchanged.
        switch(pos)
        {
            case 0:
                posl.y = posr.y = -80f;
                posp.x = 0f;
                break;
            case 1:
                posl.y = posr.y = 0f;
                posp.x = 0f;
                break;
            case 2:
                posl.y = posr.y = 40f;
                posp.x = 0f;
                break;
        }
        btns_down_left.anchoredPosition = posl;
        btns_down_right.anchoredPosition = posr;
        btns_down_panel.anchoredPosition = posp;
    }

    public void OnDailyClick()
    {
        AnalyticsController.LogEvent("BtnDaily");
        popup_daily.Show();
    }

    /// <summary>
    /// Both daily buttons share one rule: shown only while the daily is available and no daily
    /// mission is being played.
    /// </summary>
    void OnDailyAvaibilityChanged(bool isAvaible)
    {
        btn_daily.gameObject.SetActive(isAvaible && !DailyMissionController.Instance.IsPlayingDailyMission);
        btn_daily_empty.gameObject.SetActive(isAvaible && !DailyMissionController.Instance.IsPlayingDailyMission);
    }
}
