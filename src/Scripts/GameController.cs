/*
 * Runs the game loop of an endless runner as a scene singleton. Awake and Start load the player,
 * skin, settings and services, then RestartGame rebuilds the level in a paused state until
 * StartGameFromMenu makes the player move. During play, ResetDifficulty and IncreaseDifficulty
 * raise player speed and barrier odds, the Score setter feeds the spawner's generator, and
 * LateUpdate drives the session timer and music. A run ends through PlayerDied, LevelComplete or
 * GameOver, which save high score and total rows to PlayerPrefs. The isGamePaused, isGameOvered
 * and Time.timeScale fields are shared state that every phase reads and rewrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class GameController : MonoBehaviour
{
    public bool DEV_MODE;

    /// <summary>
    /// Set from the constructor, so Instance points at the most recently constructed controller.
    /// </summary>
    private static GameController _instance;
    /// <summary>
    /// PlayerPrefs key for the best score, which GameOver raises when the run's score is higher.
    /// </summary>
    public static string PREFS_HIGHSCORE = "prefs_highscore";
    public static GameController Instance
    {
        get { return _instance; }
    }

    public GameController()
    {
        _instance = this;
    }

    [Space(10)]
    public UIController uiController;
    public GameObject ui_settingPanel;
    public SkinsManager skinsController;
    public EnvironmentController envController;
    public GameSession session;
    public Spawner Spawn;
    public Camera SkyCamera;
    public CameraFollower mainCamera;
    public ObjectsFader objFader;
    [Space(5)]
    [SerializeField]
    private bool lowGraphicsQuality;

    public bool LowGraphicsQuality
    {
        get { return lowGraphicsQuality; }
        set
        {
            // Setting this property applies the mode at once through SwitchQualityMode and stores
            // it as 1 or 0 under "LowGraphicsQuality", so it survives restarts.
            lowGraphicsQuality = value;
            SwitchQualityMode();
            PlayerPrefs.SetInt("LowGraphicsQuality", lowGraphicsQuality ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
    public bool ShadowsEnabled;
    [Space(10)]
    public bool SoundOn;
    public Player player;
    public Vector3 playerPos;
    public string PurgeSettingValue;
    [HideInInspector]
    public Vector3 deafultGravity;
    public Material LockedSkinMat;
    public Material BasePlatformMaterial;
    private bool isUnloadUnusedResourcesPending = false;
    private bool isGameobjectsHidden;
    public GameObject skinsContainer;
    [Space(5)]
    public bool TakeScreenshots;
    public float ScreenshotDelay;
    public Screenshoter screenshoter;

    private bool isGameOvered = false;

    public bool IsGameOvered
    {
        get { return isGameOvered; }
    }

    private bool isGamePaused = false;

    public bool IsGamePaused
    {
        get { return isGamePaused; }
    }

    [Space(10)]
    public float diffIncreaseDelay;
    public float incPlayerSpeed;
    private float maxPlayerSpeed;
    private float startPlayerSpeed;
    public float slowerSpeedIncAfter;
    public float slowerSpeedIncRatio;
    public float incSpawnProb;
    public float maxSpawnProb;
    public TitleObject Title;

    private int _score;

    public int Score
    {
        get { return _score; }
        set
        {
            // The label is refreshed on every set. The generator is told only at positive
            // multiples of BlockUpdateRate: with a rate of 10, scores 10, 20 and 30 trigger
            // OnScoreChange, while the reset to 0 does not.
            _score = value;
            uiController.lbl_score.text = _score.ToString();
            if (_score > 0 && _score % Spawn.Generator.BlockUpdateRate == 0)
            {
                Spawn.Generator.OnScoreChange(_score);
            }
        }
    }

    public int LevelsCompletedCount
    {
        get { return PlayerPrefs.GetInt("LevelsCompletedCount", 0); }
        set
        {
            PlayerPrefs.SetInt("LevelsCompletedCount", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Share of the current level passed, from 0 to 1. For example, 30 rows of a 120-row level give
    /// 0.25. A missing or empty level gives 0, and a completed level gives 1 whatever the row
    /// count.
    /// </summary>
    public float Progress
    {
        get
        {
            if (!player.level || player.level.Length == 0)
            {
                return 0f;
            }
            if (isLevelCompleted)
            {
                return 1f;
            }
            return Mathf.Clamp01((float)playerRowsPassedCount / player.level.Length);
        }
    }

    private int baseFreeSpaceIter = 1;
    /// <summary>
    /// Holds elapsed unscaled play time in seconds for the current run, not a timestamp.
    /// SessionSeconds keeps its whole-second part.
    /// </summary>
    private float GameStartTime;
    private int SessionSeconds;
    public Text ui_lbl_timer;
    public Text ui_lbl_dir;
    /// <summary>
    /// Running sum of the pos values passed to AddCoin, reported with the coin count to
    /// session.LevelCompleted and zeroed by RestartGame.
    /// </summary>
    private uint coinsCollectCounterPos;
    [NonSerialized]
    public uint coinsCollectCounterCnt;
    public bool CanTutorialBeShown;
    private int playerRowsPassedCount;
    private bool isLevelCompleted;
    private bool _isEveryPlayRecordingEnabled;

    public void OnApplicationPause(bool isPaused)
    {
        // Unity calls this with false when the app comes back. If a round was running on the GAME
        // screen, the pause menu is opened so play does not continue unseen.
        if (!isPaused && (!IsGamePaused && UIController.Instance.Screen == "GAME"))
        {
            Debug.Log("AUTOPAUSE");
            UIController.Instance.OnPauseClick();
        }
    }
    public int InitialSkinID;
    private long _totalRowsPassedCount;
    private Coroutine dieCoroutine;
    public ParticleSystem psPlayerRestart;
    public ParticleSystem psPlayerRestartEnd;
    public int PlayerRowsPassedCountByID
    {
        get { return playerRowsPassedCount; }
        // Progress is pushed to the UI only while a non-empty level is loaded and the game is not
        // paused.
        set
        {
            playerRowsPassedCount = value;
            if (player.level && player.level.Length > 0)
            {
                if (!isGamePaused)
                {
                    uiController.SetLevelProgress(Progress);
                }
            }
        }
    }
    private Player mainPlayerInstance;
    private Player playerPrefab;
    [NonSerialized]
    public bool EveryPlayRecordedVideo;
    public float TutorialDisablePoint = 0.2f;
    public int TargetFPS = 60;
    public bool IsPlayingAsSkin;

    public void CleanResources()
    {
        // Only sets a flag. LateUpdate performs the unload once, on the next frame, however many
        // times this is called.
        isUnloadUnusedResourcesPending = true;
    }

    public bool IsEveryPlayRecordingEnabled
    {
        get
        {
            return _isEveryPlayRecordingEnabled;
        }
        set
        {
            _isEveryPlayRecordingEnabled = value;
        }
    }

    void LateUpdate()
    {
        if (isUnloadUnusedResourcesPending)
        {
            isUnloadUnusedResourcesPending = false;

            Resources.UnloadUnusedAssets();
        }

        // Each frame, the music track follows play state: the in-game track while running, and the
        // other one while paused or over.
        if (SfxController.Instance.MusicPlayer.clip != null)
        {
            SfxController.Instance.ChangeMusicTrack(!(isGamePaused || isGameOvered), false);
        }
        if (!isGameOvered && !isGamePaused)
        {
            // Unscaled time is used so the timer does not depend on Time.timeScale. The guard
            // above still stops it while paused or over.
            GameStartTime += Time.unscaledDeltaTime;
            // The label is rewritten only when a new whole second is reached. For example, at 75.3
            // s SessionSeconds becomes 75 and the label shows "1:15".
            if (GameStartTime - SessionSeconds >= 1)
            {
                SessionSeconds = (int)GameStartTime;
                ui_lbl_timer.text = (SessionSeconds / 60).ToString() + ":" + (SessionSeconds % 60).ToString("00");
            }
        }
    }

    void Awake()
    {
        Debug.Log("API: Pass: " + Camera.main.actualRenderingPath);
        
        skinsController.Init();
        DailyMissionController.Instance.Init();
        deafultGravity = Physics.gravity;
        // Without a player assigned in the inspector, the object tagged "Player" is used, and the
        // camera and skin settings are wired to it here.
        if (player == null)
        {
            player = GameObject.FindWithTag("Player").GetComponent<Player>();
            player.LoadAssets();

            mainCamera.target = player.transform;
            player.Immmortal = skinsController.Immortal;
            player.SwipeLen = skinsController.SwipeLength;
        }
        // Kept as the main player, so that after clones take over, LevelComplete and RestartGame
        // can switch back to it.
        mainPlayerInstance = player;
        objFader.target = player.transform;
        objFader.enabled = false;

        Application.targetFrameRate = TargetFPS;
        // Copies the generator's starting spawn values into SettingsStorage. ResetDifficulty reads
        // them back at the start of each run.
        initSettingsManager();

        SettingsStorage.DeleteConfigFile();
        ui_lbl_timer.gameObject.SetActive(false);
        ui_lbl_dir.gameObject.SetActive(false);
        session.Init();
        AdsController.Instance.Init();
        AnalyticsController.Instance.Init();
        CanTutorialBeShown = PlayerPrefsX.GetBool("IsTutorialCompleted", false) == false;
        BonusesController.Instance.Init();  
        uiController.uiMenu.initEveryplayButtons();
        Everyplay.WasClosed += OnEveryplayWindowClosed;
        // With no main skin prefab in the session, the initial skin is loaded, which rebuilds the
        // player and restarts the level. Otherwise only the game center service is started here.
        if (session.MainSkinPrefab == null)
            ChangeSkin(InitialSkinID);
        else
        {
            InitNotSoImportantStuff();
        }
        TotalRowsPassedCount = PlayerPrefsX.GetLong("TotalRowsPassedCount", 0);
    }
    
    public void InitNotSoImportantStuff()
    {
        Debug.Log("INITING PLAY CENTER");
        GamecenterController.Instance.Init();
    }

    private void InitGraphicsQualitySettings()
    {
        // A stored choice is restored. On first launch low quality is the default. Both paths go
        // through the property, so the choice is applied and saved.
        if (PlayerPrefs.HasKey("LowGraphicsQuality"))
        {
            LowGraphicsQuality = PlayerPrefs.GetInt("LowGraphicsQuality", 0) == 1;
        }
        else
        {
            LowGraphicsQuality = true;
        }
    }
    // Use this for initialization
    void Start()
    {
        envController.SwitchEnvironment();
        InitGraphicsQualitySettings();
        Title.ApplyLevelPos();
        // Without a main skin prefab the scene starts in its initial-spawn layout: fixed camera,
        // hidden player, and the title in its first visual state. Otherwise a normal restart
        // positions the camera on the player.
        if (session.MainSkinPrefab == null)
        {
            RestartGame(true);
            player.gameObject.SetActive(false);
            Title.SwitchVisual(EnvironmentController.NightMode, true);
            SfxController.Instance.ChangeMusicTrack(true, true);
        }
        else
        {
            RestartGame();
            Title.SwitchVisual(EnvironmentController.NightMode, false);
            SfxController.Instance.ChangeMusicTrack(false, true);
        }
    }
    public void AddCoin(uint pos)
    {
        // The position values and the coin count build up over one run and are handed to the
        // session on level completion.
        coinsCollectCounterPos += pos;
        coinsCollectCounterCnt++;
    }

    public void LevelComplete()
    {
        // Ignored after game over, so a player that crashes and then reaches the end cannot
        // complete the level.
        if (!isGameOvered)
        {
            if (player.level)
            {
                // Setting the count to the full length means GameOver adds the whole level, minus
                // its 4-row deduction, to the lifetime total.
                playerRowsPassedCount = player.level.Length;
            }
            if (player.Rating == SkinRating.Hard || player.Rating == SkinRating.Extreme)
            {
                PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_HARD, true);
            }
            if (player.Rating == SkinRating.Extreme)
            {
                PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_EXTREME, true);
            }
            isLevelCompleted = true;
            // No time stop and no game-over UI: the level-complete or daily screen below takes its
            // place.
            GameOver(false, true);
            if (player.IsClone)
            {
                // A clone that finishes is queued for destruction on the next cleanup, and control
                // returns to the main player instance.
                deadClones.Add(player);
            }
            player = mainPlayerInstance;
            player.DisableTrails(true);
            PlayerPrefsX.SetBool("IsTutorialCompleted", true);
            CanTutorialBeShown = false;
            uiController.SetLevelProgress(1f, true); ;
            // A daily mission shows its own screen and does not count toward levels completed,
            // achievements, session rewards or skin unlocks.
            if (DailyMissionController.Instance.IsPlayingDailyMission)
            {
                uiController.ShowDailyCompleteScreen();
                DailyMissionController.Instance.CompleteDaily();
            }
            else
            {
                // Only runs of the main skin add to LevelsCompletedCount.
                if (GameSession.IsPlayingMainSkin)
                {
                    LevelsCompletedCount++;
                }
                GamecenterController.Instance.ReportAchievement(player.AchievementIds, 100f);
                uiController.ShowLevelCompleteScreen();
                session.LevelCompleted(coinsCollectCounterCnt, coinsCollectCounterPos);
                skinsController.UnlockSkin(player.ID);
            }
            AnalyticsController.LogEvent(AnalyticsEvents.LEVEL_COMPLETED, new Dictionary<string, string> {
                {AnalyticsParams.LEVEL_NAME, Spawn.CurrentLevel != null ? Spawn.CurrentLevel.name : string.Empty },
                {AnalyticsParams.GAME_MODE, GameSession.IsPlayingMainSkinLoop ? "Standart" : "Freeplay" },
                {AnalyticsParams.CRYSTALS, coinsCollectCounterCnt.ToString()},
                {"UsedShield", BonusesController.Instance.WasShieldUsed.ToString() },
                {"UsedSnail", BonusesController.Instance.WasSnailUsed.ToString()},
                {"ShieldCrashed", BonusesController.Instance.WasShieldCrashed.ToString() },
                {"IsDaily", DailyMissionController.Instance.IsPlayingDailyMission.ToString() },
            }, false);
            BonusesController.Instance.OnGameReset();
        }
    }

    public long TotalRowsPassedCount
    {
        get { return _totalRowsPassedCount; }
        // Each change is written straight to PlayerPrefs, so the lifetime total persists even if
        // the app is closed mid-session.
        set
        {
            _totalRowsPassedCount = value;
            PlayerPrefsX.SetLong("TotalRowsPassedCount", _totalRowsPassedCount);
            PlayerPrefs.Save();
        }
    }

    public void GameOver(bool stopTime = true, bool noUIAction = false)
    {
        if (!isGameOvered)
        {
            // Resuming first restores the saved time scale and sound, so a pause does not leave
            // the run stuck paused after game over.
            if (isGamePaused)
            {
                ResumeGame();
            }
            isGameOvered = true;
            if (stopTime)
            {
                Time.timeScale = 0f;
            }
            if (_score > PlayerPrefs.GetInt(PREFS_HIGHSCORE, 0))
            {
                PlayerPrefs.SetInt(PREFS_HIGHSCORE, _score);
            }

            // Four rows are taken off before adding to the lifetime total. For example, 10 rows
            // add 6, while 3 rows give -1 and add nothing, and no score is reported.
            playerRowsPassedCount -= 4;
            if (playerRowsPassedCount > 0)
            {
                TotalRowsPassedCount += playerRowsPassedCount;
                GamecenterController.Instance.ReportScore(GamecenterController.Instance.LeaderboardDistanceIds, TotalRowsPassedCount);
            }
            PlayerPrefs.Save();
            if (!noUIAction)
            {
                uiController.OnShowGameoverMenu();
                StopEveryplayRecording();
                AdsController.Instance.ShowInterstitial();
            }            
            player.StopMoving(false);
            // Ends this component's coroutines, including the difficulty timer started by
            // ResetDifficulty and the death timer.
            StopAllCoroutines();
            objFader.enabled = false;
            BonusesController.Instance.OnGameReset();
        }
    }

    public void StopEveryplayRecording(bool showShareWindow = false)
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.SetMetadata("Name", player.Label);
            // Progress is sent as a whole percent. For example, 0.456 becomes 46.
            Everyplay.SetMetadata("Percent", Mathf.RoundToInt(Progress * 100));
            Everyplay.StopRecording();
            EveryPlayRecordedVideo = true;
            if (showShareWindow)
            {
                Everyplay.ShowSharingModal();
            }
        }
    }

    void CleanUpObjects()
    {
        // Objects with these tags are returned to the pool on every cleanup.
        string[] GAME_OBJECT_TAGS_TO_RESTART = { "PlayerTrigger", "CameraTrigger" };

        // Both containers are turned on first, because GetComponentsInChildren skips inactive
        // children by default, so rows under a hidden container would be missed.
        Spawn.BonusContainer.SetActive(true);
        Spawn.Container.SetActive(true);
        var rows = Spawn.BonusContainer.GetComponentsInChildren<PlatformsRow>();
        foreach (var row in rows)
        {
            row.DestroyRow(false);
        }
        rows = Spawn.Container.GetComponentsInChildren<PlatformsRow>();
        foreach (var row in rows)
        {
            row.DestroyRow(false);
        }
        Spawn.BonusContainer.SetActive(false);
        //Destroy objects
        foreach (var tag in GAME_OBJECT_TAGS_TO_RESTART)
        {
            foreach (var o in GameObject.FindGameObjectsWithTag(tag))
            {
                ObjectsPool.Remove(o);
            }
        }

        var temp = GameObject.Find("PlatformsTEMP");
        if (temp)
        {
            // Destroy is deferred to the end of the frame, so childCount and the indices stay
            // stable while this loop runs.
            for (int i = 0; i < temp.transform.childCount; i++)
            {
                Destroy(temp.transform.GetChild(i).gameObject);
            }
        }
        // Backgrounds are copied into a list first, so whatever ObjectsPool.Remove does to the
        // hierarchy does not disturb the loop over child indices.
        List<GameObject> removeTemp = new List<GameObject>();
        for (int i = 0; i < Spawn.BackgroundsContainer.childCount; i++)
        {
            removeTemp.Add(Spawn.BackgroundsContainer.GetChild(i).gameObject);
        }
        foreach (var t in removeTemp)
        {
            ObjectsPool.Remove(t);
        }
        foreach (var clone in playerClones)
        {
            Destroy(clone.gameObject);
        }
        playerClones.Clear();

        foreach (var deadClone in deadClones)
        {
            // Dead clones may already have been destroyed elsewhere, and Unity's null check skips
            // those entries.
            if (deadClone)
            {
                Destroy(deadClone.gameObject);
            }
        }
        deadClones.Clear();

        CoroutineManager.StopAll();
    }

    public void RestartGame(bool InitialSpawn = false)
    {
        MusicVisualizer.VisibleMusicPlatformsCount = 0;
        coinsCollectCounterPos = 0;
        coinsCollectCounterCnt = 0;
        playerRowsPassedCount = 0;
        uiController.SetLevelProgress(0f, true);
        ui_lbl_timer.text = "0:00";
        SessionSeconds = 0;
        isLevelCompleted = false;
        // Resuming restores time scale and sound. The flag is then set back to paused, so the
        // rebuilt level waits until StartMoving clears it.
        ResumeGame();
        isGamePaused = true;
        isGameOvered = false;
        StopAllCoroutines();
        // The default timescale is restored first and Time.timeScale is then forced to 1. Score =
        // 0 also resets the score label without notifying the generator.
        TimeScaleController.Instance.RestoreDefaultTimescale();
        Time.timeScale = 1f;
        Score = 0;
        CleanUpObjects();
        player = mainPlayerInstance;
        mainCamera.offset = new Vector3(-16f, 21f, -20f);
        // A normal restart places the camera at its offset from the player's start. The initial
        // spawn uses a fixed pose and leaves the follower disabled until StartGameFromMenu enables
        // it.
        if (!InitialSpawn)
            mainCamera.transform.position = playerPos + mainCamera.offset;
        else
        {
            mainCamera.transform.position = new Vector3(-15.88f, 21.85f, -19.88f);
        }
        mainCamera.enabled = !InitialSpawn;
        mainCamera.ScaleDist = 1f;
        Spawn.Prespawn(InitialSpawn);    
        if (dieCoroutine != null)
        {
            StopCoroutine(dieCoroutine);
        }     
        if (player)
        {
            player.Reset();
            player.transform.rotation = Quaternion.identity;
            player.transform.localScale = Vector3.one;
            player.transform.position = playerPos;
            mainCamera.target = player.transform;
        }
        if(player.WeatherEffect != null)
        {
            player.WeatherEffect.OnPlayerChangedDirection();
            player.WeatherEffect.Reset();
        }
        // Player control is disabled only on a tutorial level whose tutorial has not yet been
        // completed.
        if (player.level && player.level.IsTutorialLevel && CanTutorialBeShown)
        {
            player.DisableControl = true;
        }
        else
        {
            player.DisableControl = false;
        }
        // GC.Collect forces a garbage collection after the old level's objects were released.
        GC.Collect();
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
            Debug.LogWarning("Everyplay recording stoped on restart");
        }
        BonusesController.Instance.OnGameReset();
    }
    float ingameTimescale = 1f;
    public void PauseGame(bool muteSfx = true)
    {
        if (!isGameOvered)
        {
            // Guarding against a second pause matters: without it, a repeat call would store a
            // time scale of 0, and ResumeGame would restore a frozen game.
            if (!isGamePaused)
            {
                ingameTimescale = Time.timeScale;
                Time.timeScale = 0f;
                isGamePaused = true;
                // With muteSfx false, sound and recording keep running. ResumeGame still calls
                // Unpause in every case.
                if (muteSfx)
                {
                    SfxController.Instance.Pause();
                    Everyplay.PauseRecording();
                }
            }
        }
    }

    public void ResumeGame()
    {
        if (isGamePaused)
        {
            Time.timeScale = ingameTimescale;
            isGamePaused = false;
            SfxController.Instance.Unpause();
            if (IsEveryPlayRecordingEnabled)
            {
                Everyplay.ResumeRecording();
            }
        }
    }

    /// <summary>
    /// Clones that can take over as the controlled player. deadClones holds finished or dead clones
    /// until CleanUpObjects destroys them.
    /// </summary>
    public List<Player> playerClones = new List<Player>();
    public List<Player> deadClones = new List<Player>();
    public void PlayerDied(Player deadPlayer)
    {
        if (deadPlayer.IsClone)
        {
            deadClones.Add(deadPlayer);
        }

        // A dead clone is only dropped from the list. If the dead player is not a listed clone and
        // clones remain, the first clone becomes the player and camera target. Only when none
        // remain is game over scheduled, 0.5 s later.
        if (playerClones.Contains(deadPlayer))
        {
            playerClones.Remove(deadPlayer);
        }
        else if (playerClones.Count > 0)
        {
            player = playerClones[0];
            playerClones.Remove(player);
            mainCamera.target = player.transform;
        }
        else
        {
            dieCoroutine = StartCoroutine(Timer.Start(0.5f, false, () => {
                GameOver(false);
            }));
            mainCamera.enabled = false;

            if (player.WeatherEffect)
            {
                player.WeatherEffect.OnPlayerStops();
            }
            if (envController.theme && envController.theme.SkyStopOnPlayerStand)
            {
                envController.DisableSkyMovement();
            }
        }
    }

    void IncreaseDifficulty()
    {
        // Speed grows by incPlayerSpeed, scaled by slowerSpeedIncRatio once slowerSpeedIncAfter is
        // reached, and is capped at maxPlayerSpeed. For example, with an increase of 1, a
        // threshold of 10 and a ratio of 0.5: speed 9 becomes 10, then 10.5.
        float newSpeed = player.Speed;

        if (newSpeed >= slowerSpeedIncAfter)
        {
            newSpeed += incPlayerSpeed * slowerSpeedIncRatio;
        }
        else
        {
            newSpeed += incPlayerSpeed;
        }

        if (newSpeed > maxPlayerSpeed)
        {
            newSpeed = maxPlayerSpeed;
        }
        player.ChangeSpeed(newSpeed);

        // Clones get the same speed so they stay in step with the player.
        foreach(var p in playerClones)
        {
            p.ChangeSpeed(newSpeed);
        }

        Spawn.Generator.BarrierProbability += incSpawnProb;
        if (Spawn.Generator.BarrierProbability > maxSpawnProb)
        {
            Spawn.Generator.BarrierProbability = maxSpawnProb;
        }
        // Turn space grows each time the gain over the start speed passes another step. For
        // example, with start 8 and step 2, speed 10.5 gives a gain of 2.5 > 2, so the count goes
        // up and the next increase needs a gain over 4. The minimum barrier gap is kept at least
        // as large.
        if (player.Speed - startPlayerSpeed > Spawn.Generator.FreeRowsForTurnSpeedStep * baseFreeSpaceIter)
        {
            Spawn.Generator.FreeRowsForTurnCount++;
            if (Spawn.Generator.barrierMinGap < Spawn.Generator.FreeRowsForTurnCount)
            {
                Spawn.Generator.barrierMinGap = Spawn.Generator.FreeRowsForTurnCount;
            }
            baseFreeSpaceIter++;
        }
    }

    public void ResetDifficulty()
    {
        // Level values are used only when positive. A zero falls back to the skin controller's
        // speeds.
        if (Spawn.CurrentLevel && Spawn.CurrentLevel.PlayerStartSpeed > 0f)
        {
            startPlayerSpeed = Spawn.CurrentLevel.PlayerStartSpeed;
        }
        else
        {
            startPlayerSpeed = skinsController.StartSpeed;
        }

        if (Spawn.CurrentLevel && Spawn.CurrentLevel.PlayerMaxSpeed > 0f)
        {
            maxPlayerSpeed = Spawn.CurrentLevel.PlayerMaxSpeed;
        }
        else
        {
            maxPlayerSpeed = skinsController.MaxSpeed;
        }

        player.Speed = startPlayerSpeed;
        // The spawn values go back to the snapshot taken by initSettingsManager in Awake, so each
        // run starts from the same odds.
        Spawn.Generator.BarrierProbability = (float)SettingsStorage._["spawn_prob"];
        Spawn.Generator.FreeRowsForTurnCount = (int)SettingsStorage._["spawn_min_trurn_space"];
        Spawn.Generator.barrierMinGap = Spawn.Generator.FreeRowsForTurnCount;
        baseFreeSpaceIter = 1;
        // The difficulty timer runs on this component, so StopAllCoroutines in GameOver and
        // RestartGame ends it.
        StartCoroutine(Timer.Start(diffIncreaseDelay, true, IncreaseDifficulty));
    }

    public void ChangeSkin(int skinID, bool DoRestart = true)
    {
        skinsController.LoadPlayerPrefabsFromFolder();
        // Prefabs are reloaded before the lookup, so a skin ID can be resolved even after pools
        // were cleaned.
        ChangeSkin(skinsController.FindSkinByID(skinID), null, DoRestart);
    }

    public void ChangeSkin(Player skinPrefab, Level lvl = null, bool DoRestart = true, string overrideLevelPath = "")
    {
        // A null prefab changes nothing. If the IDs match, only the environment is refreshed, and
        // the level restarts when DoRestart is set.
        if (skinPrefab)
        {
            if (player.ID == skinPrefab.ID)
            {
                envController.SwitchEnvironment();
                if (DoRestart)
                {
                    RestartGame();
                }
            }
            else
            {
                // Teardown comes before the new player is spawned: level objects and pools are
                // cleared, gravity is reset, weather is removed and the old player's assets are
                // unloaded and destroyed.
                CleanUpObjects();
                ObjectsPool.CleanUpPools();
                Physics.gravity = deafultGravity;
                Player oldPlayer = player;
                envController.RemoveWeather();
                if (player.level && player.level.MusicClip)
                {
                    SfxController.Instance.StopMusic();
                }
                player.UnloadAssets();
                Destroy(player.gameObject);

                var skinPrefabForGame = skinsController.GetPrefabForGame(skinPrefab);
                player = Instantiate(skinPrefabForGame, playerPos, Quaternion.identity);
                if (overrideLevelPath != string.Empty)
                {
                    player.LevelPath = overrideLevelPath;
                }
                player.gameObject.SetActive(true);
                player.LoadAssets();
                player.Immmortal = skinsController.Immortal;
                player.SwipeLen = skinsController.SwipeLength;
                mainPlayerInstance = player;
                envController.SwitchEnvironment();
                mainCamera.target = player.transform;

                // The old player's swipe length overrides the value just taken from the skin
                // controller, so the setting carries across skin changes.
                player.SwipeLen = oldPlayer.SwipeLen;
                CleanResources();
                // With a level given, as PlayAsSkin does, the new skin plays that level and the
                // session's current skin is left as it was. Otherwise the prefab becomes the
                // session's current skin.
                if (lvl)
                {
                    player.level = lvl;
                }
                else
                {
                    GameSession.Instance.CurrentSkinPrefab = skinPrefab;
                    IsPlayingAsSkin = false;
                }
                Title.ApplyLevelPos();
                // RestartGame runs here after the new player and environment exist. Quality is
                // reapplied because the new player needs its visual settings.
                RestartGame();
                Title.SwitchVisual(EnvironmentController.NightMode);
                SwitchQualityMode();
                SfxController.Instance.ChangeMusicTrack(false, true);
                objFader.target = player.transform;
                DailyMissionController.Instance.IsPlayingDailyMission = false;
                BonusesController.Instance.ResetBonusesActivation();
            }
        }
    }
    public void StartGameFromMenu(bool withEffect = false)
    {
        AdsController.Instance.UnPauseStuff();
        SfxController.Instance.ChangeMusicTrack(true, true);
        GameStartTime = 0;
        SessionSeconds = 0;
        BonusesController.Instance.OnGameStarted();
        mainCamera.enabled = true;
        SwipeCounter.Reset();
        ResetDifficulty();

        // With the effect, the player appears at 0.3 s and starts moving at 0.6 s. Without it,
        // both happen at once. Either way the game stays paused until StartMoving runs.
        if (withEffect)
        {
            psPlayerRestart.Play();
            StartCoroutine(Timer.Start(0.3f, false, () =>
            {
                psPlayerRestartEnd.Play();

                Instance.player.gameObject.SetActive(true);
            }));
            StartCoroutine(Timer.Start(0.6f, false,
                () =>
                {
                    StartMoving();
                }));
        }
        else
        {
            Instance.player.gameObject.SetActive(true);
            StartMoving();
        }

        if (IsEveryPlayRecordingEnabled)
        {
            Everyplay.StartRecording();
            StartCoroutine(TakeThumbnail());
        }
        // "Standart" marks the main skin loop and "Freeplay" everything else, as in LevelComplete.
        AnalyticsController.LogEvent(AnalyticsEvents.GAME_STARTED, new Dictionary<string, string> {
            {AnalyticsParams.LEVEL_NAME, Spawn.CurrentLevel != null ? Spawn.CurrentLevel.name : string.Empty },
            {AnalyticsParams.GAME_MODE, GameSession.IsPlayingMainSkinLoop ? "Standart" : "Freeplay" }
        }, false);
        objFader.enabled = true;
    }

    void StartMoving()
    {
        player.StartMoving();
        SfxController.PlaySound(SfxController.Instance.StartSound, null, true, false);
        if (envController.IsSkyEnabled)
        {
            envController.EnableSkyMovement();
        }
        // Clearing the pause flag here is what lets LateUpdate's timer and the progress updates
        // run.
        isGamePaused = false;
        if (player.WeatherEffect)
        {
            player.WeatherEffect.OnGameStarts();
        }	
    }

    IEnumerator TakeThumbnail()
    {
        // The thumbnail is taken one second into the recording started in StartGameFromMenu.
        yield return new WaitForSeconds(1);
        Everyplay.TakeThumbnail();
    }

    public void HideAllGameobjects()
    {
        // The flag makes repeated calls harmless. ShowGameobjects clears it again.
        if (!isGameobjectsHidden)
        {
            isGameobjectsHidden = true;
            player.Hide();
            if (Spawn.CurrentContainer)
            {
                Spawn.CurrentContainer.SetActive(false);
            }
            if (skinsContainer)
            {
                skinsContainer.SetActive(false);
            }
            envController.HideGameEnv();

            if (envController.IsSkyEnabled)
            {
                envController.Sky.SetActive(false);
            }
            Title.gameObject.SetActive(false);
            Spawn.BackgroundsContainer.gameObject.SetActive(false);
            foreach(var clone in playerClones)
            {
                clone.gameObject.SetActive(false);
            }
            foreach (var clone in deadClones)
            {
                clone.gameObject.SetActive(false);
            }
        }
    }

    public void ShowGameobjects()
    {
        if (isGameobjectsHidden)
        {
            isGameobjectsHidden = false;
            player.Show();
            if (Spawn.CurrentContainer)
            {
                Spawn.CurrentContainer.SetActive(true);
            }
            if (skinsContainer)
            {
                skinsContainer.SetActive(true);
            }
            envController.ShowGameEnv();
            Title.gameObject.SetActive(true);
            Spawn.BackgroundsContainer.gameObject.SetActive(true);
            foreach(var clone in playerClones)
            {
                clone.gameObject.SetActive(true);
            }
        }
    }

    public void SwitchQualityMode(bool forceHigh = false)
    {
        // Shadows follow the quality flag. Quality level 1 is used only when forced, or in day
        // mode with shadows, so night mode with high quality still gets level 0.
        if (lowGraphicsQuality)
        {
            ShadowsEnabled = false;
        }
        else
        {
            ShadowsEnabled = true;
        }
        var level = forceHigh || (!EnvironmentController.NightMode && ShadowsEnabled) ? 1 : 0;
        QualitySettings.SetQualityLevel(level);
        if (player)
        {
            player.ApplyVisualQualitySettings();
        }
        envController.ApplyGraphicsQuality();
    }

    void initSettingsManager()
    {
        // Snapshots the generator's inspector values. ResetDifficulty reads back "spawn_prob" and
        // "spawn_min_trurn_space", and the cast there must match the types stored here.
        SettingsStorage._ ["spawn_min_gap"] = Spawn.Generator.barrierMinGap;
        SettingsStorage._["spawn_prob"] = Spawn.Generator.BarrierProbability;
        SettingsStorage._["spawn_min_trurn_space"] = Spawn.Generator.FreeRowsForTurnCount;
    }

    public void PlayAsSkin(Player currentSkinPrefab)
    {
        // Choosing the skin and level already in play just clears the flag. Otherwise the skin is
        // loaded onto the current level and the run restarts.
        if (player.level == currentSkinPrefab.level && player.ID == currentSkinPrefab.ID)
        {
            IsPlayingAsSkin = false;
        }
        else
        {
            Instance.ChangeSkin(currentSkinPrefab, player.level, true);
            IsPlayingAsSkin = true;
        }
    }

    public void CancelPlayAsSkin()
    {
        // Returns to the session's current skin, which PlayAsSkin leaves unchanged, and restarts.
        if (IsPlayingAsSkin)
        {
            Instance.ChangeSkin(GameSession.Instance.CurrentSkinPrefab, null, true);
            IsPlayingAsSkin = false;
        }
    }
    void OnEveryplayWindowClosed()
    {
        // The orientation is set back to portrait when the Everyplay window closes.
        Screen.orientation = ScreenOrientation.Portrait;
    }
}
