/*
 * Runs the game's whole UI as a single screen state machine. Button handlers and game events wrap
 * a private transition method in a StartTransitionCallback and put it on transitionsQueue, usually
 * skipping it if an equal delegate is already waiting. Update starts one queued transition at a
 * time and sets isTransitioning. That flag is cleared either inside the transition itself or by
 * the matching public setup...After method once its clip is done. The Screen property records the
 * current and previous screen names, and several back transitions use prevScreen to decide which
 * menu to restore. SpawnSkinForUI builds display-only copies of player skins for menu containers.
 */
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Главный конроллер UI
/// Управляет переходами и обработкой событий для разных состояний
/// </summary>
public class UIController : MonoBehaviour
{
    /// <summary>
    /// Screen names stored in Screen and compared by string value in Update, the escape handling
    /// and the back transitions.
    /// </summary>
    public const string SCREEN_MAIN = "MAIN";
    public const string SCREEN_PAUSE = "PAUSE";
    public const string SCREEN_GAMEOVER = "GAME_OVER";
    public const string SCREEN_GAME = "GAME";
    public const string SCREEN_SKINS = "COLLECTION";
    public const string SCREEN_MACHINE = "MACHINE";
    public const string SCREEN_SETTINGS = "SETTINGS";
    public const string SCREEN_NEWSKIN = "NEW_SKIN";
    public const string SCREEN_INIT = "INITIAL";
    public const string SCREEN_LEVELCOMPLETE = "LEVEL_COMPLETE";
    public const string SCREEN_SKINPAGE = "SKINPAGE";
    public const string SCREEN_SHOP = "SHOP";

    //singleton pattern

    public static UIController _instance;

    //Корневой контейнер для всех гуи элементов
    public Canvas UICanvas;

    //references

    public GameController gameController;
    /// <summary>
    /// Plays every transition. The AnimationClip fields below are only used for their names, which
    /// are passed to anim.Play, so each clip must exist as a state of this Animator under the same
    /// name.
    /// </summary>
    public Animator anim;
    public GameObject ui_ingame;
    public GameObject ui_ingame_pause;
    public GameObject ui_menu;
    public GameObject ui_menu_gameover;
    public GameObject ui_menu_main;
    public GameObject ui_score;
    public GameObject ui_levelProgress;
    public GameObject ui_firstScreen;
    public GameObject ui_pausecalldown;
    [Space(10)]
    public Text lbl_score;
    public Text lbl_levelProgress;
    public Image img_levelProgressFill;
    public UISkinsMachineController uiSkinsMachineCotrnol;
    public UISettingsController uiSettingsControl;
    /// <summary>
    /// Контроллер экранов меню
    /// </summary>
    public UIMenuController uiMenu;
    public UISkinPage uiSkinPage;
    public UINewSkin uiNewSkin;
    public UICollection uiCollection;
    public UILevelComplete uiLevelComplete;
    public UIDailyComplete uiDailyComplete;
    public UIShop uiShop;
    [Space(10)]
    public Text labelScore;
    public Text labelHighScore;
    public ToggleButton btn_pause_sound;
    public ToggleButton btn_pause_music;
    public Button btn_touchtostart;
    public Button btn_pause;
    public Button btn_pause_menu;
    public Button btn_pause_collection;
    public Light uiSun;
    public UITitleTimer lbl_TitleTimer;

    //Аниации для переходов от и к экрану игры (ингейм)

    [Space(10)]
    public AnimationClip MainToIngameClip;
    public AnimationClip GameoverToIngameClip;
    public AnimationClip NewSkinToIngameClip;
    public AnimationClip ShowPauseClip;
    public AnimationClip HidePauseClip;
    public AnimationClip IngameToGameoverClip;
    public AnimationClip GameoverToMainClip;
    public AnimationClip PasueToMainClip;
    public AnimationClip IngameToLevelComleteClip;
    public AnimationClip AdditionsButtonsShow;
    public AnimationClip AdditionsButtonsHide;
    public ParticleSystem ps_confetti;

    /// <summary>
    /// Unity constructs the component itself, so this assignment happens before Awake and makes
    /// Instance available as early as possible.
    /// </summary>
    private UIController() { _instance = this; }
    public static UIController Instance { get { return _instance; } }

    //приватное поле для хранения имени текущего состояния
    private bool isTransitioning = false;
    /// <summary>
    /// Screen that was active before the last real change of Screen. Setting the same value again
    /// leaves it untouched.
    /// </summary>
    public string prevScreen = null;
    private string _screen = null;
	private float _LevelProgressPointerMaxPos;
    private bool isMainMenuAdditionalButtonsShown = false;
    public UIPopup popup_comingsoon;
    /// <summary>
    /// Содержит имя текущего активного состояния
    /// При установке нового значения выполняет все необходимые переходы и препятствует переходам, когда нет анимации
    /// </summary>
    public string Screen
    {
        get
        {
            // Holds one of the SCREEN_ constants, or null before the first assignment.
            return this._screen;
        }
        set
        {
            //определяет, какие переходы возможны

            if (value == this._screen)
            {
                // Returning here keeps prevScreen from being overwritten when the same screen is
                // assigned twice. For example, going MAIN to SETTINGS gives prevScreen = MAIN, and
                // assigning SETTINGS again still leaves it as MAIN.
                return;
            }

            prevScreen = this._screen;
            this._screen = value;
        }
    }

    private bool wasEscapePressed;
    private float timeSinceEscapePress;
    /// <summary>
    /// Time window in seconds, counted in unscaled time, after which the escape-press timer in
    /// Update is reset.
    /// </summary>
    public float AndroidQuitDoubleBackDelay = 0.5f;
    public UIPanelCrystals PauseCrystalsPanel;
    /// <summary>
    /// Skin passed to uiLevelComplete.Init and used by OnCollectionClick after a level. It is set
    /// by transitionIngameToLevelComplete or by ShowLevelCompleteScreenAfterPurchase.
    /// </summary>
    private Player levelCompletePrefab;
    /// <summary>
    /// Fill amount the level progress bar eases toward in Update. SetLevelProgress sets it.
    /// </summary>
    private float levelProgressTargetValue;
    /// <summary>
    /// Copy of GameSession.NeedsPickUpNewMainSkin taken when the level or daily complete screen is
    /// queued. The transition reads this copy instead of the live value.
    /// </summary>
    private bool needsPickUpNewMainSkin;
    /// <summary>
    /// Layer index for "UILight", looked up once in Awake. SpawnSkinForUI applies it to every
    /// renderer of a spawned skin.
    /// </summary>
    private int LayerUILight;
    public GameObject ui_tutorial;
    /// <summary>
    /// True only while a tutorial is shown that also paused the game.
    /// </summary>
    public bool IsTutorialShown;
    /// <summary>
    /// Makes OnInitialScreenPlayClick run only once per instance.
    /// </summary>
    private bool isInitialScreenClicked;
    public Text lbl_devmode;
    public Button btn_devSettings;
    public Text lbl_BonusSnailQty;
    public Text lbl_BonusShieldQty;
    public Button btn_use_snails;
    public Button btn_use_shield;
    /// <summary>
    /// Non-generic queue holding StartTransitionCallback delegates. Contains works on delegate
    /// equality: two delegates built from the same method on the same instance are equal, so a
    /// repeated click is not queued twice.
    /// </summary>
    private Queue transitionsQueue = new Queue();

    void Awake()
    {
        // The canvas is activated in Awake so all UI objects exist and are active before Init
        // hides the panels it does not need.
        this.UICanvas.gameObject.SetActive(true);
        this.LayerUILight = LayerMask.NameToLayer("UILight");
    }

    void Start()
    {
        this.Init();
    }

    /// <summary>
    /// Выполняет начальную настройку состяния
    /// </summary>
    public void Init()
    {
        // Development label and settings button are visible only when GameController.DEV_MODE is
        // set.
        lbl_devmode.gameObject.SetActive(GameController.Instance.DEV_MODE);
        btn_devSettings.gameObject.SetActive(GameController.Instance.DEV_MODE);

        //set up language
        var languages = Babelfish.GetAllLanguages();
        // Set when the first language reported by Babelfish uses the "hant" script, after
        // lower-casing and trimming.
        bool traditional = false;
        if (languages.Count > 0)
        {
            var lang = languages[0];
            if(lang != null && lang.script != null && lang.script.ToLower().Trim().Equals("hant"))
            {
                traditional = true;
                Debug.Log("USING TRADITIONAL CHINESE BH HERE!");
            }
        }

        // Language priority: a saved "UILangualgeCode" preference wins, then traditional Chinese,
        // then the device culture if supported, and "en" as the last fallback.
        if (PlayerPrefs.HasKey("UILangualgeCode"))
        {
            // The fallback argument only matters if the key is missing, which the HasKey check
            // above rules out.
            string lang = PlayerPrefs.GetString("UILangualgeCode", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            LanguageManager.Instance.ChangeLanguage(lang);
        }
        else if (traditional)
        {
            LanguageManager.Instance.ChangeLanguage("zh-CHT");
        }
        else
        {
            var deviceLang = LanguageManager.Instance.GetDeviceCultureIfSupported();
            if(deviceLang != null)
            {
                LanguageManager.Instance.ChangeLanguage(deviceLang);
            }
            else
            {
                LanguageManager.Instance.ChangeLanguage("en");
            }
        }

        FontsLocalization.Instance.UnloadAll();

        // Hides every optional panel, whatever state the scene was saved in. The branch below then
        // chooses between the main menu and the first-run screen.
        popup_comingsoon.gameObject.SetActive(false);
        this.ui_ingame.SetActive(false);
        this.ui_levelProgress.SetActive(false);

        this.uiSkinsMachineCotrnol.gameObject.SetActive(false);

        this.uiSettingsControl.gameObject.SetActive(false);

        uiNewSkin.gameObject.SetActive(false);
        this.uiCollection.gameObject.SetActive(false);
        this.uiSkinPage.gameObject.SetActive(false);
        uiMenu.uiTimer.gameObject.SetActive(false);

        uiLevelComplete.gameObject.SetActive(false);
        uiDailyComplete.gameObject.SetActive(false);

        ui_tutorial.gameObject.SetActive(false);
        ui_firstScreen.gameObject.SetActive(false);
        ui_pausecalldown.gameObject.SetActive(false);
        uiShop.gameObject.SetActive(false);
		
        // With a main skin already chosen, the first-run screen is not needed, so it is destroyed
        // and the main menu is shown. Without one, the INITIAL screen is shown and the menu stays
        // hidden.
        if (GameSession.Instance.MainSkinPrefab)
        {
            this.ui_menu.SetActive(true);
            // The title timer label is shown only when no special offer is enabled.
            lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);
            this.setupMainMenu();
            
            Destroy(this.ui_firstScreen.gameObject);
        }
        else
        {
            uiMenu.img_shading.gameObject.SetActive(false);
            uiMenu.gameObject.SetActive(false);
            ui_firstScreen.gameObject.SetActive(true);
            this.Screen = SCREEN_INIT;
            lbl_TitleTimer.gameObject.SetActive(false);
        }
       

        uiSun.gameObject.SetActive(true);

        this.UpdateScoresLabels();

        // Each call to Init adds another subscription to this event. The direct call after it
        // fills the labels right away.
        BonusesController.OnBonusesQuantityChanged += updateBonusesLabels;
        updateBonusesLabels();

    }

    /// <summary>
    /// Главный игровой цикл обработки переходов
    /// а тажке обработки статичных вещей типа прогресса уровня
    /// </summary>
    void Update()
    {
        // Starts at most one queued transition per frame, and only when none is running. The flag
        // is set before the callback runs, so a callback that clears it itself lets the next
        // queued transition start on the following frame.
        if (!isTransitioning && transitionsQueue.Count > 0)
        {
            isTransitioning = true;
            var callback = transitionsQueue.Dequeue() as StartTransitionCallback;
            callback();
        }
        // The progress bar eases toward levelProgressTargetValue with a 0.05 s smooth time. The
        // velocity is a local starting at zero, so no state carries over between frames.
        if (ui_levelProgress.activeInHierarchy)
        {
            var veloc = 0f;
            img_levelProgressFill.fillAmount = Mathf.SmoothDamp(img_levelProgressFill.fillAmount, levelProgressTargetValue, ref veloc, 0.05f);
        }
        if (wasEscapePressed)
        {
            timeSinceEscapePress += Time.unscaledDeltaTime;
            if (timeSinceEscapePress >= AndroidQuitDoubleBackDelay)
            {
                timeSinceEscapePress = 0f;
                wasEscapePressed = false;
            }
        }
        // Escape, which is the Android back key, does nothing while the level complete screen or
        // the last opened popup is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            timeSinceEscapePress = 0f;

            if (!uiLevelComplete.gameObject.activeInHierarchy &&
                (UIPopup.LastOpenedPopup == null || !UIPopup.LastOpenedPopup.gameObject.activeInHierarchy))
            {
                // On these top-level screens the back key quits the application. In GAME it opens
                // the pause screen, and in PAUSE it resumes. Other screens ignore it.
                if (Screen == SCREEN_GAMEOVER || Screen == SCREEN_MAIN || Screen == SCREEN_MACHINE || Screen == SCREEN_LEVELCOMPLETE)
                {
                    Application.Quit();
                    return;
                }
                else if (Screen == SCREEN_GAME)
                {
                    OnPauseClick();

                }
                else if (Screen == SCREEN_PAUSE)
                {
                    OnResumeClick();
                }
            }
        }
    }

    /// <summary>
    /// Вычисляет и устанавливает значения счетчиков очков
    /// </summary>
    private void UpdateScoresLabels()
    {
        // The current score comes from GameController. The high score is read from PlayerPrefs,
        // which gives 0 when nothing has been saved.
        labelScore.text = gameController.Score.ToString();
        labelHighScore.text = PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE).ToString();
    }

    /// <summary>
    /// Устанавливает состояние главного меню
    /// </summary>
    private void setupMainMenu()
    {
        // The score panel is shown only when the player has no level, that is in free play. Level
        // play shows ui_levelProgress instead.
        ui_score.SetActive(gameController.player.level == null);
        ui_menu_main.gameObject.SetActive(true);
        ui_menu.gameObject.SetActive(true);
        ui_menu_gameover.gameObject.SetActive(false);
        // Reset so that the next OnMainAddtitionalButtonsClick plays the show clip.
        isMainMenuAdditionalButtonsShown = false;
        ui_levelProgress.gameObject.SetActive(false);
        uiMenu.InitMain();

        // Screen is set without going through the queue, and isTransitioning is not changed here.
        // Callers handle that flag themselves.
        this.Screen = SCREEN_MAIN;
    }

    /// <summary>
    /// Устанаваливает состояние меню выбора уровня
    /// </summary>
    private void setupGameoverMenu()
    {
        ui_score.SetActive(false);
        ui_menu_main.gameObject.SetActive(false);
        ui_menu.gameObject.SetActive(true);
        ui_menu_gameover.gameObject.SetActive(true);
        isMainMenuAdditionalButtonsShown = false;
        uiMenu.InitGameOver();

        this.Screen = SCREEN_GAMEOVER;
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода Main -> InGame
    /// </summary>
    public void setupMainToIngameAfter()
    {
        // Finishing the move into gameplay switches the canvas to world space. The setup...Before
        // and pause methods switch it back to ScreenSpaceCamera for menus.
        UICanvas.renderMode = RenderMode.WorldSpace;
        this.uiNewSkin.gameObject.SetActive(false);
        this.ui_menu.SetActive(false);
        this.ui_ingame.SetActive(true);
        ui_tutorial.gameObject.SetActive(false);
        // Clearing the flag here is what lets the next queued transition start after Main or
        // NewSkin to InGame.
        isTransitioning = false;
        this.uiSun.gameObject.SetActive(false);
        uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода GameOver -> InGame
    /// </summary>
    public void setupGameoverToIngameAfter()
    {
        UICanvas.renderMode = RenderMode.WorldSpace;
        this.ui_menu.SetActive(false);
        this.ui_ingame.SetActive(true);
        ui_tutorial.gameObject.SetActive(false);
        
        isTransitioning = false;
        this.uiSun.gameObject.SetActive(false);
        uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Дополнительная настройка перед переходом MainMenu -> InGame
    /// </summary>
    private void setupMainToIngameBefore()
    {
        ui_ingame_pause.SetActive(false);
        btn_pause.gameObject.SetActive(true);

        // The level progress bar is shown only when the player runs a level.
        ui_levelProgress.SetActive(gameController.player.level != null);
        // The game starts before the clip plays, so gameplay begins underneath the outgoing menu
        // animation.
        gameController.StartGameFromMenu(false);
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода InGame -> GameOver
    /// </summary>
    public void setupIngameToGameoverAfter()
    {
        // Ends the InGame to GameOver transition. The music is switched afterwards.
        isTransitioning = false;

        SfxController.Instance.ChangeMusicTrack(false, true);
    }

    /// <summary>
    /// Дополнительная настройка перед переходом InGame -> GameOver
    /// </summary>
    private void setupIngameToGameoverBefore()
    {
        UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        this.ui_ingame.SetActive(false);
        this.ui_menu.SetActive(true);
        this.ui_menu_main.gameObject.SetActive(false);
        this.ui_menu_gameover.gameObject.SetActive(true);
        // The game-over menu is initialised and the score labels are refreshed before the clip
        // plays, so the final score is already visible as the menu animates in.
        uiMenu.InitGameOver();
        uiSun.gameObject.SetActive(true);

        UpdateScoresLabels();
    }

    /// <summary>
    /// Дополнительная настройка перед переходом GameOver -> MainMenu
    /// </summary>
    private void setupGameoverToMainBefore()
    {
        ui_menu.gameObject.SetActive(true);
        ui_menu_main.gameObject.SetActive(true);
        isMainMenuAdditionalButtonsShown = false;
        uiMenu.InitMain();
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода GameOver -> MainMenu
    /// </summary>
    public void setupGameoverToMainAfter()
    {
        ui_menu_gameover.gameObject.SetActive(false);
        ui_levelProgress.SetActive(false);
        // Ends GameOver to Main. OnReplayClick also chains this method directly after the
        // no-animation variant.
        isTransitioning = false;
    }

    /// <summary>
    /// Дополнительная настройка перед переходом Main -> SkinsMachine
    /// </summary>
    private void setupMainToSkinsMachineBefore()
    {
        uiSkinsMachineCotrnol.gameObject.SetActive(true);
        uiSkinsMachineCotrnol.Init(false);
        this.uiNewSkin.gameObject.SetActive(false);
        this.uiMenu.img_shading.gameObject.SetActive(false);
        this.ui_menu.SetActive(false);
        this.ui_score.gameObject.SetActive(false);
        ui_levelProgress.SetActive(false);
        // The first-run screen may already have been destroyed by Init. Unity objects compare as
        // false once destroyed, so the check skips it then.
        if (ui_firstScreen)
        {
            ui_firstScreen.gameObject.SetActive(false);
            Destroy(ui_firstScreen.gameObject);
        }
        this.ui_ingame.gameObject.SetActive(false);
        this.ui_ingame_pause.gameObject.SetActive(false);

        // Main to SkinsMachine has no clip, so the transition ends here.
        isTransitioning = false;
    }

    /// <summary>
    /// Дополнительная настройка перед переходом SkinsMachine -> GameOver
    /// </summary>
    private void setupSkinsMachineToGameoverBefore()
    {
        ui_menu.SetActive(true);
        // Checks player for null first, because this path can run before a player exists, for
        // example from the first-run screen.
        ui_score.SetActive(gameController.player && gameController.player.level == null);
        uiSkinsMachineCotrnol.Unload(false);
        this.uiSkinsMachineCotrnol.gameObject.SetActive(false);
        ui_levelProgress.SetActive(gameController.player && gameController.player.level != null);
        isTransitioning = false;
    }

    /// <summary>
    ///     Дополнительная настройка перед переходом Main -> Settings
    /// </summary>
    private void setupMainToSettingsBefore()
    {
        ui_menu.gameObject.SetActive(false);
        ui_score.SetActive(false);
        this.uiSettingsControl.gameObject.SetActive(true);
        ui_levelProgress.SetActive(false);
        uiSettingsControl.Init();
    }

    /// <summary>
    /// Дополнительная настройка перед переходом Settings -> Main
    /// </summary>
    private void setupSettingsToMainBefore()
    {
        this.uiSettingsControl.Unload();
        uiSettingsControl.gameObject.SetActive(false);
        this.ui_menu.gameObject.SetActive(true);
        // && binds tighter than ||, so this reads: prevScreen is GAMEOVER, or prevScreen is
        // SETTINGS or SHOP while the main menu is not initialised. When called from
        // transitionSettingsToMain, prevScreen is SETTINGS. An initialised main menu then gives
        // InitMain, otherwise InitGameOver.
        if (prevScreen == SCREEN_GAMEOVER || (prevScreen == SCREEN_SETTINGS || prevScreen == SCREEN_SHOP) && !uiMenu.IsMainInited)
        {
            // The level progress bar is shown again only if the game actually ended, so the
            // game-over menu keeps its progress display.
            if (GameController.Instance.IsGameOvered)
            {
                ui_levelProgress.SetActive(true);
            }
            uiMenu.InitGameOver();
        }
        else
        {
            uiMenu.InitMain();
        }

        ui_score.SetActive(gameController.player.level == null);
    }

    /// <summary>
    /// Дополнительная настройка перед переходом * -> Pause
    /// </summary>
    private void setupPauseShowBefore()
    {
        // The pause toggles are synced with the current sound and music state each time the pause
        // screen opens.
        btn_pause_sound.IsON = SfxController.Instance.SoundOn;
        btn_pause_music.IsON = SfxController.Instance.MusicOn;
        
        
        // Pause uses ScreenSpaceCamera. setupPauseHideAfter switches the canvas back to world
        // space.
        UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        ui_ingame_pause.gameObject.SetActive(true);
        this.uiMenu.gameObject.SetActive(true);

        // The shared menu controller is reused as the pause background. Its corner button groups
        // are hidden so only pause controls remain.
        uiMenu.HideBoth();

        uiMenu.btns_top_left.gameObject.SetActive(false);
        uiMenu.btns_top_right.gameObject.SetActive(false);
        uiMenu.btns_down_left.gameObject.SetActive(false);
        uiMenu.btns_down_right.gameObject.SetActive(false);

        // In the main-skin loop the pause screen shows the timer at y = -40. Otherwise it shows
        // the free-mode skin container at 2.65 and a crystals panel for the current skin.
        if (GameSession.IsPlayingMainSkinLoop)
        {
            uiMenu.uiTimer.gameObject.SetActive(true);
            uiMenu.uiTimer.SetTimerY(-40);

            uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
            PauseCrystalsPanel.gameObject.SetActive(false);
        }
        else
        {
            uiMenu.uiTimer.gameObject.SetActive(false);

            uiMenu.EnableFreeSkinContainer(2.65f);
            PauseCrystalsPanel.gameObject.SetActive(true);
            PauseCrystalsPanel.Init(GameSession.Instance.CurrentSkinPrefab, true);
        }

        btn_pause_collection.gameObject.SetActive(true);
        uiMenu.img_shading.gameObject.SetActive(true);

        btn_pause.gameObject.SetActive(false);
        uiSun.gameObject.SetActive(true);
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода * -> Pause
    /// </summary>
    public void setupPauseShowAfter()
    {
        isTransitioning = false;
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода Pause -> *
    /// </summary>
    public void setupPauseHideAfter()
    {
        // Leaving pause restores the world-space gameplay canvas and hides all menu pieces. It
        // then plays the countdown clip, and gameplay resumes only in OnPauseCalldownEnded.
        UICanvas.renderMode = RenderMode.WorldSpace;
        ui_ingame_pause.gameObject.SetActive(false);
        btn_pause.gameObject.SetActive(true);
        isTransitioning = false;
        uiSun.gameObject.SetActive(false);
        uiMenu.uiTimer.gameObject.SetActive(false);
        uiMenu.img_shading.gameObject.SetActive(false);
        uiMenu.gameObject.SetActive(false);
        uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
        anim.Play("UIPauseCalldown");
    }

    /// <summary>
    /// Дополнительная настройка перед переходом Pause -> Main
    /// </summary>
    private void setupPauseToMainBefore()
    {
        ui_menu.gameObject.SetActive(true);
        ui_menu_gameover.gameObject.SetActive(false);
        ui_menu_main.gameObject.SetActive(true);
        uiMenu.InitMain();
    }

    /// <summary>
    /// The game resumes only here, after the pause countdown, and not when the pause screen hides.
    /// </summary>
    public void OnPauseCalldownEnded()
    {
        this.ui_pausecalldown.gameObject.SetActive(false);
        // transitionHidePause activates ui_pausecalldown before the hide clip, and this method
        // hides it again.
        gameController.ResumeGame();
    }

    /// <summary>
    /// Дополнительная настройка после завершения анимации перехода Pause -> Main
    /// </summary>
    public void setupPauseToMainAfter()
    {
        ui_ingame_pause.gameObject.SetActive(false);
        this.ui_ingame.gameObject.SetActive(false);
        isTransitioning = false;
        // Leaving pause to the main menu brings back the level progress bar only for level play.
        ui_levelProgress.SetActive(gameController.player.level != null);
        uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Screen is set before the setup step, so code run during the clip already sees GAME. The flag
    /// is cleared later by setupMainToIngameAfter.
    /// </summary>
    private void transitionMainToIngame()
    {
        this.Screen = SCREEN_GAME;
        setupMainToIngameBefore();
        anim.Play(this.MainToIngameClip.name);
    }


    /// <summary>
    /// Same as transitionMainToIngame, but plays the new-skin clip.
    /// </summary>
    private void transitionNewToIngame()
    {
        this.Screen = SCREEN_GAME;
        setupMainToIngameBefore();
        anim.Play(this.NewSkinToIngameClip.name);
    }

    /// <summary>
    /// Has no transition clip, only a colour fade, so the flag is cleared at once and the new-skin
    /// screen is active right away.
    /// </summary>
    private void transitionSkinMachineToNewSkin()
    {
        this.Screen = SCREEN_NEWSKIN;
        uiSkinsMachineCotrnol.gameObject.SetActive(false);
        uiNewSkin.gameObject.SetActive(true);
        anim.Play("UIScreenColorFade");
        isTransitioning = false;

    }

    /// <summary>
    /// Начинает переход InGame -> LevelComplete
    /// </summary>
    private void transitionIngameToLevelComplete()
    {
        // The flag is cleared immediately, so queued transitions can start while the completion
        // clip or skin page is still showing. The visual finish is done by
        // setupIngameToLevelcompleteAfter.
        isTransitioning = false;
        
        this.UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        uiMenu.img_shading.gameObject.SetActive(false);

        // A main-skin run with no new main skin to pick plays the level-complete clip. Otherwise
        // the skin page for the current skin is shown at once and its unlock animations start
        // after 0.5 s.
        if (GameSession.IsPlayingMainSkin && !needsPickUpNewMainSkin)
        {
            anim.Play(this.IngameToLevelComleteClip.name);

            SfxController.Instance.StopMusic();
        }
        else
        {
            ui_levelProgress.SetActive(false);
            this.uiSkinPage.gameObject.SetActive(true);
            this.uiSkinPage.Init(GameSession.Instance.CurrentSkinPrefab, true);

            this.Screen = SCREEN_SKINPAGE;

            StartCoroutine(Timer.Start(0.5f, false, uiSkinPage.uiCrystal.PlayUnlockAnims));

            uiSun.gameObject.SetActive(true);
            ui_ingame.gameObject.SetActive(false);

            //resume audio track playback
            SfxController.Instance.ChangeMusicTrack(false, true);
        }

        // If the finished level belongs to the main skin, that skin goes to the level-complete
        // screen. Otherwise the currently used skin does.
        if (GameSession.Instance.MainSkinPrefab && gameController.player.LevelPath == GameSession.Instance.MainSkinPrefab.LevelPath)
        {
            levelCompletePrefab = GameSession.Instance.MainSkinPrefab;
        }
        else
        {
            levelCompletePrefab = GameSession.Instance.CurrentSkinPrefab;
        }

        // Stop before Play restarts the confetti from the start even if it is still playing.
        ps_confetti.Stop();
        ps_confetti.Play();
        SfxController.PlaySound(SfxController.Instance.FinishSound);
    }

    /// <summary>
    /// Same clip and effects as level completion. The daily screen is filled in by
    /// setupIngameToDailycompleteAfter.
    /// </summary>
    private void transitionIngameToDailyComplete()
    {
        isTransitioning = false;

        UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        uiMenu.img_shading.gameObject.SetActive(false);

        anim.Play(this.IngameToLevelComleteClip.name);

        SfxController.Instance.StopMusic();

        ps_confetti.Stop();
        ps_confetti.Play();
        SfxController.PlaySound(SfxController.Instance.FinishSound);
    }

    /// <summary>
    /// Закрывает экраны не ингейм, типа меню и формирует переход в LevelComplete с анимацией
    /// </summary>
    private void transitionMenuToLevelComplete()
    {
        isTransitioning = false;
        // From the skin page or collection, the collection is closed and the completion screen is
        // shown without a clip. From MAIN or GAMEOVER the completion clip plays. Other screens get
        // no visual change.
        if (Screen == SCREEN_SKINPAGE || Screen == SCREEN_SKINS)
        {
            uiCollection.OnBackClick(true);

            SfxController.Instance.StopMusic();
            setupIngameToLevelcompleteAfter();
            return;
        }
        else if (Screen == SCREEN_MAIN || Screen == SCREEN_GAMEOVER)
        {
            this.uiMenu.img_shading.gameObject.SetActive(false);
            anim.Play(this.IngameToLevelComleteClip.name);
            SfxController.Instance.StopMusic();
            SfxController.PlaySound(SfxController.Instance.FinishSound);
        }

    }

    /// <summary>
    /// Настройка после перехода InGame -> LevelComplete
    /// </summary>
    public void setupIngameToLevelcompleteAfter()
    {
        this.uiLevelComplete.gameObject.SetActive(true);
        // Uses levelCompletePrefab, so that field must be set before this runs.
        this.uiLevelComplete.Init(levelCompletePrefab);
        this.uiSun.gameObject.SetActive(true);
        ui_ingame.gameObject.SetActive(false);
        uiMenu.gameObject.SetActive(false);
        ui_levelProgress.gameObject.SetActive(false);
        isTransitioning = false;
        anim.Play("UIScreenColorFade");
    }

    public void setupIngameToDailycompleteAfter()
    {
        this.uiDailyComplete.gameObject.SetActive(true);
        this.uiDailyComplete.Init();
        this.uiSun.gameObject.SetActive(true);
        ui_ingame.gameObject.SetActive(false);
        uiMenu.gameObject.SetActive(false);
        ui_levelProgress.gameObject.SetActive(false);
        isTransitioning = false;
        anim.Play("UIScreenColorFade");
    }

    /// <summary>
    /// Начинает переход
    /// </summary>
    private void transitionIngameToGameover()
    {
        // Screen becomes GAMEOVER before the setup runs. The flag is cleared in
        // setupIngameToGameoverAfter.
        this.Screen = SCREEN_GAMEOVER;
        setupIngameToGameoverBefore();
        anim.Play(this.IngameToGameoverClip.name);
    }

    /// <summary>
    /// Начинает переход GameOver -> Main
    /// </summary>
    private void transitionGameoverToMain()
    {
        // Shares its state changes with the no-animation variant and then plays the clip.
        // setupGameoverToMainAfter ends it.
        transitionGameoverToMainNoAnim();
        anim.Play(this.GameoverToMainClip.name);
    }

    /// <summary>
    /// Начинает переход GameOver -> InGame
    /// </summary>
    private void transitionGameoverToIngame()
    {
        this.Screen = SCREEN_GAME;


        // The game is reset first and then started again from the menu, so the restarted run
        // begins while the clip plays.
        gameController.RestartGame(false);
        this.ui_ingame_pause.SetActive(false);
        this.btn_pause.gameObject.SetActive(true);
        ui_levelProgress.SetActive(gameController.player.level != null);
        gameController.StartGameFromMenu(false);

        this.anim.Play(this.GameoverToIngameClip.name);
    }

    /// <summary>
    /// Начинает переход GameOver -> Main без анимации
    /// </summary>
    private void transitionGameoverToMainNoAnim()
    {
        this.Screen = SCREEN_MAIN;
        setupGameoverToMainBefore();
        // Resetting the game here prepares a fresh run for the main menu.
        gameController.RestartGame(false);
    }

    /// <summary>
    /// Начинает переход Main -> SkinsMachine
    /// </summary>
    private void transitionMainToSkinsMachine()
    {
        //переход к выбору новой модели возможен только в случае, когда осталось более одного скина, или осталось больше дополнительной модели
        if (GameSession.Instance.MainSkinPrefab == null || GameController.Instance.skinsController.AvailableLockedSkinsCount > 1 ||
            (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.AvailableLockedSkinsCount == 1))
        {
            setupMainToSkinsMachineBefore();
        }
        else
        {
            // Nothing animates on this path, so the flag must be cleared here or the queue would
            // stop.
            isTransitioning = false;
            ShowNoSkinsForPickPopup();
        }
    }

    /// <summary>
    /// Начинает переход из SkinsMachine в GameOver
    /// </summary>
    private void transitionSkinsMachineToGameover()
    {
        this.Screen = SCREEN_GAMEOVER;
        setupSkinsMachineToGameoverBefore();
    }

    /// <summary>
    /// ПРиступает к переходу в меню настроек
    /// </summary>
    private void transitionMainToSettings()
    {
        // Logs the screen the settings button was pressed on, before Screen changes to SETTINGS.
        AnalyticsController.LogEvent("Btn settings", new Dictionary<string, string>()
        {
            {AnalyticsParams.SCREEN, UIController.Instance.Screen},
        });

        this.Screen = SCREEN_SETTINGS;
        setupMainToSettingsBefore();
        isTransitioning = false;
    }

    private void transitionMainToShop()
    {
        // Log click event to analystics
        AnalyticsController.LogEvent("Btn shop", new Dictionary<string, string>()
        {
            {AnalyticsParams.SCREEN, UIController.Instance.Screen},
        });

        // Transtion
        this.Screen = SCREEN_SHOP;
        ui_menu.gameObject.SetActive(false);
        ui_score.SetActive(false);
        ui_levelProgress.SetActive(false);
        uiShop.gameObject.SetActive(true);
        uiShop.Init();
        isTransitioning = false;
    }

    /// <summary>
    ///     Приступает к переходу в главное меню
    /// </summary>
    private void transitionSettingsToMain()
    {
        // Returns to MAIN if the main menu was initialised, otherwise to GAMEOVER.
        // setupSettingsToMainBefore then initialises the matching menu.
        if (uiMenu.IsMainInited)
        {
            this.Screen = SCREEN_MAIN;
        }
        else
        {
            this.Screen = SCREEN_GAMEOVER;
        }
        setupSettingsToMainBefore();
        isTransitioning = false;
    }

    private void transitionShopToMain()
    {
        // Transtion
        uiShop.Unload();
        uiShop.gameObject.SetActive(false);
        ui_menu.gameObject.SetActive(true);
        
        // Only a return to GAMEOVER restores the game-over menu. Any other prevScreen gets the
        // main menu.
        if (prevScreen == SCREEN_GAMEOVER)
        {
            if (GameController.Instance.IsGameOvered)
            {
                ui_levelProgress.SetActive(true);
            }
            uiMenu.InitGameOver();
        }
        else
        {
            uiMenu.InitMain();
        }

        ui_score.SetActive(gameController.player.level == null);
        // Restores the screen seen before the shop. For example, SETTINGS to SHOP through
        // SettingsToShop and then back makes Screen SETTINGS again.
        this.Screen = prevScreen;
        isTransitioning = false;

        // If a daily mission is being played but is no longer available, the menu is switched back
        // to the main skin.
        if(DailyMissionController.Instance.IsPlayingDailyMission && !DailyMissionController.Instance.IsDailyAvaible)
        {
            SwitchMenuToMainSkin();
        }
    }

    /// <summary>
    ///     Приступает к переходу в меню коллекции
    /// </summary>
    private void transitionSettingsToCollection()
    {
        this.uiSettingsControl.Unload();
        uiSettingsControl.gameObject.SetActive(false);

        // Returns Screen to the screen before the current one and shows the collection on top.
        this.Screen = prevScreen;
        this.uiCollection.gameObject.SetActive(true);
        isTransitioning = false;
    }

    /// <summary>
    /// Приступает к переходу InGame/Gameover/... -> Pause
    /// </summary>
    private void transitionShowPause()
    {
        this.Screen = SCREEN_PAUSE;
        setupPauseShowBefore();

        anim.Play(ShowPauseClip.name);
    }

    /// <summary>
    /// Приступает к переходу Pause -> InGame
    /// </summary>
    private void transitionHidePause()
    {
        // Screen becomes GAME at once, but the game stays paused until the countdown ends in
        // OnPauseCalldownEnded.
        this.Screen = SCREEN_GAME;
        ui_pausecalldown.gameObject.SetActive(true);
        anim.Play(this.HidePauseClip.name);
    }

    /// <summary>
    /// Приступает к переходу Pause -> Main
    /// По завершению перехода подчищает бэкграунд клоны
    /// </summary>
    private void transitionPauseToMain()
    {
        this.Screen = SCREEN_MAIN;
        setupPauseToMainBefore();
        // Music changes back right away. The clip ends in setupPauseToMainAfter.
        anim.Play(this.PasueToMainClip.name);
        SfxController.Instance.ChangeMusicTrack(false, true);
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки старта
    /// </summary>
    public void OnPlayClick()
    {
        if (this.isTransitioning)
        {
            return;
        }
        // This duplicate-check pattern is used by most handlers. The method is wrapped in a
        // delegate and queued only if an equal one is not already waiting.
        var callback = new StartTransitionCallback(this.transitionMainToIngame);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, показывающий меню Gameover после завершения уровня игроком
    /// </summary>
    public void OnShowGameoverMenu()
    {
        // Recording is stopped right away. The game-over screen transition waits in the queue.
        // Unlike the click handlers, this runs even during a transition.
        GameController.Instance.StopEveryplayRecording(true);

        var callback = new StartTransitionCallback(this.transitionIngameToGameover);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, нажатия кнопки Replay
    /// </summary>
    public void OnReplayClick(bool noAnim = false)
    {
        if (this.isTransitioning)
        {
            return;
        }

        StartTransitionCallback callback;
        // Without animation the after-step is added to the same delegate, so both run in one
        // Update call and the flag is cleared at once.
        if (noAnim)
        {
            callback = new StartTransitionCallback(this.transitionGameoverToMainNoAnim);
            callback += this.setupGameoverToMainAfter;
        }
        else
        {
            callback = new StartTransitionCallback(this.transitionGameoverToMain);
        }

        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки Play на меню Gameover
    /// </summary>
    public void OnPlayGameoverClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionGameoverToIngame);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки нового скина
    /// </summary>
    public void OnSkinsMachineClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        // SKIN_NAME is an empty string when no main skin exists.
        AnalyticsController.LogEvent("Btn new pick", new Dictionary<string, string>()
        {
            {AnalyticsParams.SCREEN, Screen},
            {AnalyticsParams.SKIN_NAME, GameSession.Instance.MainSkinPrefab ? GameSession.Instance.MainSkinPrefab.name : string.Empty},
        });


        var callback = new StartTransitionCallback(this.transitionMainToSkinsMachine);
        // This handler enqueues without the duplicate check.
        transitionsQueue.Enqueue(callback);
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки изменения скинов
    /// Назад со скинов
    /// </summary>
    public void OnSkinsMachineBackClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionSkinsMachineToGameover);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    ///     Метод, вызывающийся при нажатии кнопки перехода к меню покупок
    /// </summary>
    public void OnShopClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionMainToShop);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    ///     Метод, вызывающийся при нажатии кнопки назад с меню покупок
    /// </summary>
    public void OnShopBackClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionShopToMain);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    ///     Метод, вызывающийся при нажатии кнопки перехода к меню настроек
    /// </summary>
    public void OnSettingsClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionMainToSettings);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    ///     Метод, вызывающийся при нажатии кнопки назад с меню настроек
    /// </summary>
    public void OnSettingsBackClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionSettingsToMain);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки паузы
    /// </summary>
    public void OnPauseClick()
    {
        // Pause is refused while a transition runs, or when the player is dead and no clones
        // remain.
        if (this.isTransitioning || (gameController.player.IsDead && gameController.playerClones.Count == 0))
        {
            return;
        }

        // The game is paused right away, even though the pause screen opens later through the
        // queue.
        gameController.PauseGame(true);

        var callback = new StartTransitionCallback(this.transitionShowPause);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки продолжения игры (Покинуть паузу)
    /// </summary>
    public void OnResumeClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionHidePause);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }


    /// <summary>
    /// Not queued, and not blocked by isTransitioning. It only alternates the show and hide clips
    /// of the extra menu buttons.
    /// </summary>
    public void OnMainAddtitionalButtonsClick()
    {
        if (!isMainMenuAdditionalButtonsShown)
        {
            anim.Play(AdditionsButtonsShow.name);
        }
        else
        {
            anim.Play(AdditionsButtonsHide.name);
        }
        isMainMenuAdditionalButtonsShown = !isMainMenuAdditionalButtonsShown;
    }

    /// <summary>
    /// Метод, вызывающийся при нажатии кнопки "Покинуть" (В паузе)
    /// </summary>
    public void OnPasueToMainClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionPauseToMain);
        // Ending and restarting the game is tied to enqueuing, so a repeated click while the
        // transition waits does not end the game twice.
        if (!this.transitionsQueue.Contains(callback))
        {
            gameController.GameOver(true, true);
            gameController.RestartGame(false);
            this.transitionsQueue.Enqueue(callback);
        }
    }


    /// <summary>
    /// Метод, вызывающийся при изменении значения параметра длины свайпа игрока
    /// </summary>
    public void dev_OnSwipeLenChange()
    {
        // The field is found by object name, so an input named "ed_player_swipe_len" must exist in
        // the scene.
        InputField sw_len = GameObject.Find("ed_player_swipe_len").GetComponent<InputField>();

        float swipeLen;
        // float.TryParse uses the current culture. Text that does not parse leaves SwipeLen
        // unchanged.
        if (float.TryParse(sw_len.text, out swipeLen))
            gameController.player.SwipeLen = swipeLen;
    }

    /// <summary>
    /// Устанавливает значение процента выполнения уровня
    /// </summary>
    public void SetLevelProgress(float progress, bool instant = false)
    {
        // Only the upper bound is clamped. For example, 0.456 becomes label "46" and fill target
        // 0.456, and 1.3 becomes "100" and 1.
        if (progress > 1) {
            progress = 1f;
        }
        lbl_levelProgress.text = Mathf.RoundToInt(100*progress).ToString();
        levelProgressTargetValue = progress;
        // instant skips easing by setting the fill directly. Otherwise Update moves the bar toward
        // the target.
        if (instant)
        {
            img_levelProgressFill.fillAmount = progress;
        }
    }

    /// <summary>
    /// Вызывается после по завершении уровня
    /// </summary>
    public void ShowLevelCompleteScreen()
    {
        // The flag is copied when queuing, so the transition uses the value from the moment the
        // level ended.
        needsPickUpNewMainSkin = GameSession.Instance.NeedsPickUpNewMainSkin;
        var callback = new StartTransitionCallback(this.transitionIngameToLevelComplete);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    public void ShowDailyCompleteScreen()
    {
        needsPickUpNewMainSkin = GameSession.Instance.NeedsPickUpNewMainSkin;
        var callback = new StartTransitionCallback(this.transitionIngameToDailyComplete);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    public void ShowLevelCompleteScreenAfterPurchase(Player boughtPrefab)
    {
        // The bought skin replaces whatever skin the level-complete screen would otherwise show.
        this.levelCompletePrefab = boughtPrefab;
        var callback = new StartTransitionCallback(this.transitionMenuToLevelComplete);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Builds a display-only copy of a skin under container and returns it, or returns null for a
    /// null prefab. The copy has no audio, physics or trails, and its component is disabled.
    /// </summary>
    public Player SpawnSkinForUI(Player prefab, Transform container, bool IgnoreSkinLock = false, bool withMovingAnim = false)
    {
        if (prefab == null)
        {
            return null;
        }

        Vector3 scale = new Vector3();
        Vector3 position = new Vector3();

        var skinInstance = Instantiate(prefab);
        skinInstance.gameObject.SetActive(true);

        // scale starts at zero, so the instance always gets unit scale and the container's origin
        // as local position.
        if (scale == Vector3.zero)
        {
            scale = Vector3.one;
        }
        skinInstance.transform.SetParent(container);
        skinInstance.transform.localPosition = position;
        skinInstance.transform.localScale = scale;

        skinInstance.transform.rotation = Quaternion.Euler(0, 90, 0);
        // Locked skins are drawn in the locked visual mode unless IgnoreSkinLock is set.
        skinInstance.SwitchVisualMode(true, !skinInstance.IsUnlocked && !IgnoreSkinLock);
        skinInstance.DisableTrails(true);
        Destroy(skinInstance.gameObject.GetComponent<AudioSource>());
        Destroy(skinInstance.gameObject.GetComponent<Rigidbody>());

        if (skinInstance.IsUnlocked || IgnoreSkinLock)
        {
            Renderer visual = skinInstance.Visual.GetComponentInChildren<Renderer>();
            if (visual)
            {
                // Renderer.materials returns a copied array, so the changed shaders only take
                // effect after the array is assigned back below.
                Material[] mats = visual.materials;
                foreach (Material m in mats)
                {
                    if (m.shader.name == "Legacy Shaders/Transparent/VertexLit")
                        m.shader = Shader.Find("Legacy Shaders/Transparent/Diffuse");
                }
                visual.materials = mats;
            }
        }

        // For the moving menu animation, Visual is wrapped in a new "visual2" child. The skin's
        // animator controller moves onto the wrapper, so the animation drives the wrapper and the
        // skin offsets below still apply to the inner visual.
        if (withMovingAnim && !skinInstance.DisableMenuAnimation)
        {
            //нужен для анимации машинки в меню, осложнен предрасчетом координат смещения в устройствах с разным aspect ratio
            GameObject visual2 = new GameObject("visual2");
            visual2.transform.SetParent(skinInstance.transform);
            visual2.transform.localPosition = Vector3.zero;
            visual2.transform.localScale = Vector3.one;
            visual2.transform.localRotation = Quaternion.identity;
            skinInstance.Visual.transform.SetParent(visual2.transform, true);
            Animator visAnim = visual2.AddComponent<Animator>();
            Animator playerAnim = skinInstance.GetComponent<Animator>();
            visAnim.runtimeAnimatorController = playerAnim.runtimeAnimatorController;
            // DestroyImmediate removes the original Animator at once, so it does not play for the
            // rest of this frame next to the wrapper's.
            DestroyImmediate(playerAnim);

            // Visual now points to the wrapper, so the rotation, offset and scale below are
            // applied to it.
            skinInstance.Visual = visual2;
        }
        else
        {
            Destroy(skinInstance.gameObject.GetComponent<Animator>());
        }

        if (skinInstance.SkinsViewRotation != Vector3.zero)
        {
            skinInstance.Visual.transform.Rotate(skinInstance.SkinsViewRotation);
        }
        // Per-skin offset and scale for menu display are added on top of the visual's existing
        // local values.
        skinInstance.Visual.transform.localPosition += skinInstance.SkinsViewVisualOffset;
        skinInstance.Visual.transform.localScale *= skinInstance.SkinsViewScale;

        skinInstance.enabled = false;

        // Every renderer, including children, moves to the UILight layer looked up in Awake.
        foreach (Renderer r in skinInstance.GetComponentsInChildren<Renderer>())
        {
            r.gameObject.layer = LayerUILight;
        }

        return skinInstance;
    }


    /// <summary>
    /// Opens the collection directly, without the queue. Screen is assigned last, so the checks
    /// below still see the screen the click came from.
    /// </summary>
    public void OnCollectionClick(bool levelComplete = false)
    {
        if (this.isTransitioning)
        {
            return;
        }
        if (Screen == SCREEN_SETTINGS)
        {
            this.uiSettingsControl.Unload();
            this.uiSettingsControl.gameObject.SetActive(false);
        }
        else
        {
            ui_levelProgress.gameObject.SetActive(false);
            this.ui_menu.gameObject.SetActive(false);
            this.uiMenu.img_shading.gameObject.SetActive(false);
            uiMenu.uiTimer.gameObject.SetActive(false);
            uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
        }
        this.uiCollection.gameObject.SetActive(true);

        Player player = gameController.player;
        // Coming from level completion, the completion screen is closed and its skin is shown, if
        // one was set. Otherwise the current player is shown and the click is logged.
        if(levelComplete)
        {
            this.uiLevelComplete.Unload(false);
            this.uiLevelComplete.gameObject.SetActive(false);

            if (levelCompletePrefab)
            {
                player = levelCompletePrefab;
            }
        }
        else
        {
            AnalyticsController.LogEvent("Btn collection", new Dictionary<string, string>()
            {
                {AnalyticsParams.SCREEN, Instance.Screen},
            });
        }

        // Opening the collection from pause ends the current run, stops recording and switches the
        // music.
        if (Screen == SCREEN_PAUSE)
        {
            ui_ingame.gameObject.SetActive(false);
            gameController.StopEveryplayRecording(false);
            gameController.GameOver(false, true);
            SfxController.Instance.ChangeMusicTrack(false, true);
        }

        uiCollection.Init(player, levelComplete);
        this.Screen = SCREEN_SKINS;
    }

    public void OnNewSkinPlayClick()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionNewToIngame);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }
    }

    public void ShowNewSkinScreen()
    {
        if (this.isTransitioning)
        {
            return;
        }

        var callback = new StartTransitionCallback(this.transitionSkinMachineToNewSkin);
        if (!this.transitionsQueue.Contains(callback))
        {
            this.transitionsQueue.Enqueue(callback);
        }

        // The controller and its object are reactivated and time is unpaused so that Update runs
        // and starts the queued new-skin transition.
        this.gameObject.SetActive(true);
        this.enabled = true;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Обрабатывает переключение с любого экрана на главное меню с возвращением активной модели
    /// </summary>
    public void SwitchMenuToMainSkin()
    {
        // The main skin is restored first. Then the game-over menu is shown if the main-skin loop
        // still has time left, otherwise the main menu.
        gameController.ChangeSkin(GameSession.Instance.MainSkinPrefab, null, true, string.Empty);

        if (Screen == SCREEN_PAUSE)
        {
            ui_ingame.gameObject.SetActive(false);
            ui_ingame_pause.gameObject.SetActive(false);
        }

        if (GameSession.IsTimeLeft && GameSession.IsPlayingMainSkinLoop)
        {
            setupGameoverMenu();
        }
        else
        {
            setupMainMenu();
        }

        // Clears the flag in case this runs while a transition is marked as running.
        isTransitioning = false;
    }

    /// <summary>
    /// Отображает туториал
    /// Перед вызовом рекомендуется сделать Pause
    /// </summary>
    public void ShowTutorial(TutorialType type, bool pauseGame = true)
    {
        btn_pause.gameObject.SetActive(false);
        ui_tutorial.gameObject.SetActive(true);
        string anim = string.Empty;
        // Only SwipeLeft has its own clip. Every other type shows the swipe-right tutorial.
        switch (type)
        {
            case TutorialType.SwipeLeft:
                anim = "TutorialSwipeLeft";
                break;
            default:
                anim = "TutorialSwipeRight";
                break;
        }

        var animator = ui_tutorial.GetComponent<Animator>();
        animator.Play(anim);
        // The tutorial loops and the game pauses only when pauseGame is true. A non-pausing
        // tutorial plays once over running gameplay.
        animator.SetBool("Loop", pauseGame);

        IsTutorialShown = pauseGame;
        if (pauseGame)
        {
            GameController.Instance.PauseGame(false);
        }
    }

    /// <summary>
    /// Отображает скрывает туториал
    /// Ставит игру на паузу or unPause
    /// </summary>
    public void HideTutorial()
    {
        btn_pause.gameObject.SetActive(true);
        IsTutorialShown = false;
        ui_tutorial.gameObject.SetActive(false);
        // Always resumes the game, whether ShowTutorial paused it or not.
        GameController.Instance.ResumeGame();
    }

    /// <summary>
    /// Обработчик нажатия кнопки start на первом экране INITIAL
    /// </summary>
    public void OnInitialScreenPlayClick()
    {
        if (isInitialScreenClicked)
        {
            return;
        }
        isInitialScreenClicked = true;
        // Starts the first-screen clip and logs the click. The skins machine itself is not opened
        // here.
        anim.Play("UIFirstScreenToClaw");
        AnalyticsController.LogEvent("Btn first play", null, false);
    }

    void updateBonusesLabels()
    {
        lbl_BonusSnailQty.text = BonusesController.Instance.Snails.ToString();
        lbl_BonusShieldQty.text = BonusesController.Instance.Shields.ToString();
        // An empty bonus dims its button to 60% alpha and turns off its animator.
        Color snailsColor = BonusesController.Instance.Snails > 0 ? Color.white : new Color(1f, 1f, 1f, 0.6f);
        Color shieldsColor = BonusesController.Instance.Shields > 0 ? Color.white : new Color(1f, 1f, 1f, 0.6f);
        btn_use_snails.image.color = snailsColor;
        btn_use_shield.image.color = shieldsColor;

        btn_use_shield.GetComponent<Animator>().enabled = BonusesController.Instance.Shields > 0;
        btn_use_snails.GetComponent<Animator>().enabled = BonusesController.Instance.Snails > 0;
    }

    public void UpdateBonusesBtns(bool isSnailActive, bool isShieldActive)
    {
        // Each bonus button has a child named "EffectBonus" that is shown while that bonus is
        // active.
        btn_use_snails.transform.Find("EffectBonus").gameObject.SetActive(isSnailActive);
        btn_use_shield.transform.Find("EffectBonus").gameObject.SetActive(isShieldActive);

        // The animator runs only when the bonus is inactive and at least one is left. Resetting
        // the scale to one afterwards keeps the button from staying at whatever scale it had when
        // its animator stopped.
        btn_use_shield.GetComponent<Animator>().enabled = !isShieldActive && BonusesController.Instance.Shields > 0;
        btn_use_snails.GetComponent<Animator>().enabled = !isSnailActive && BonusesController.Instance.Snails > 0;
        btn_use_shield.transform.localScale = Vector3.one;
		btn_use_snails.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Swaps the settings panel for the shop directly, outside the queue and without changing
    /// isTransitioning. This makes prevScreen SETTINGS, which transitionShopToMain later restores.
    /// </summary>
    public void SettingsToShop()
    {
        // Log click event to analystics
        AnalyticsController.LogEvent("Btn shop", new Dictionary<string, string>()
        {
            {AnalyticsParams.SCREEN, UIController.Instance.Screen},
        });

        // Transtion
        this.Screen = SCREEN_SHOP;
        uiSettingsControl.Unload();
        uiSettingsControl.gameObject.SetActive(false);
        uiShop.gameObject.SetActive(true);
        uiShop.Init();
    }

    /// <summary>
    /// The reverse swap. It also bypasses the queue and sets prevScreen to SHOP, so a later
    /// settings back transition can take the InitGameOver branch when the main menu is not
    /// initialised.
    /// </summary>
    public void ShopToSettings()
    {
        // Transtion
        this.Screen = SCREEN_SETTINGS;
        uiShop.Unload();
        uiShop.gameObject.SetActive(false);
        uiSettingsControl.gameObject.SetActive(true);
        uiSettingsControl.Init();
    }

    /// <summary>
    /// With at most one locked skin left, the coming-soon popup is shown. Otherwise the collection
    /// opens at the first page that has locked skins.
    /// </summary>
    public void ShowNoSkinsForPickPopup(Action callbackClose = null)
    {
        if (GameController.Instance.skinsController.LockedSkinsCount <= 1)
        {
            AnalyticsController.LogEvent(AnalyticsEvents.POPUP_COMING_SOON, new Dictionary<string, string>()
            {
                {AnalyticsParams.SCREEN, UIController.Instance.Screen},
            });
            popup_comingsoon.Show(callbackClose);
        }
        else
        {
            AnalyticsController.LogEvent("PopupCollectMoreCrystals", new Dictionary<string, string>()
            {
                {AnalyticsParams.SCREEN, UIController.Instance.Screen},
            });
            OnCollectionClick();
            this.uiCollection.ScrollToPage(GameController.Instance.skinsController.FirstLockedPageIndex, true);
        }
    }

    /// <summary>
    /// Parameterless signature for every queued transition. Update casts dequeued items back to
    /// this type, so the queue must hold only these delegates.
    /// </summary>
    private delegate void StartTransitionCallback();
}
