/*
 * Drives the meta screens the way a player would. Each test starts the engine, either fresh or
 * through Returning, which writes the player prefs before the scene loads. It then presses buttons
 * by object name, waits simulated seconds, and checks the active screen, label texts and saved
 * prefs. Label and Shown search only active objects, so a hidden screen's labels are not found.
 * Each test ends by asserting that the engine recorded no exception, and Dispose zeroes the static
 * clock correction so a moved clock does not carry into the next test.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The meta screens played through the host's commands.
[Collection("Engine")]
public class MetaJobsTests : IDisposable
{
    // the game clock's correction is static: what a test moved is put back
    public void Dispose() { GameSession.timeCorrection = TimeSpan.Zero; }

    // A player who already has a main skin with time left (and, when asked, levels completed and unlocked skins, or a DEV_MODE build).
    internal static void Returning(int secondsLeft = 150, int levelsCompleted = 0, bool devBuild = false, params int[] unlocked)
    {
        // Prefs are written after a fresh engine without a scene and before the scene loads, so
        // the scene's start reads them; a negative secondsLeft gives an expire time that has
        // already passed.
        Fresh.Engine(loadScene: false);
        // Zeroed before the scene loads so the expire time written below counts from the real
        // clock, not from a clock a caller shifted.
        GameSession.timeCorrection = TimeSpan.Zero;
        PlayerPrefs.SetInt("LastMainSkinID", Skins.ScenePlayerID);
        PlayerPrefs.SetString("SkinExpireTime", DateTime.UtcNow.AddSeconds(secondsLeft).ToString());
        // A returning player has passed the first level; the fresh-engine tests, which skip these
        // prefs, start from btn_first_play instead.
        PlayerPrefs.SetInt("PlayerCompletedFirstLevel", 1);
        PlayerPrefs.SetInt("LevelsCompletedCount", levelsCompleted);
        // The tutorial counts as done only when at least one level is completed, so the default of
        // 0 leaves it pending.
        PlayerPrefsX.SetBool("IsTutorialCompleted", levelsCompleted > 0);
        // With no ids passed, params gives an empty array, which is stored as an empty unlocked
        // list.
        PlayerPrefsX.SetIntArray("UnlockedSkins", unlocked);
        Scene.Load();
        if (devBuild) GameController.Instance.DEV_MODE = true; // the scene's value, before the first frame (the UI reads it at its start)
        // Half a second of frames lets the scene's start run and the main screen settle before the
        // caller presses anything.
        Program.Wait(0.5f);
    }

    internal static Text Label(string name)
    {
        // Objects without a Text component are skipped, so the result is null when the label is
        // hidden or absent.
        return Program.AllObjects().Where(g => g && g.activeInHierarchy && g.name == name).Select(g => g.GetComponent<Text>()).FirstOrDefault(t => t);
    }

    static bool Shown(string name)
    {
        return Program.AllObjects().Any(g => g && g.activeInHierarchy && g.name == name);
    }

    static void Press(string name, float wait = 0.5f)
    {
        // The name is the assertion message, so a failed press reports which button could not be
        // pressed.
        Assert.True(Program.Press(name), name);
        Program.Wait(wait);
    }

    [Fact]
    public void TheClawGivesTheRandomizersSkinWhichThenPlaysAsTheMainSkin()
    {
        Fresh.Engine();
        Program.Wait(0.5f);
        // With the scene loaded by a fresh engine the player is new: the first play opens the claw
        // machine, and the ten-second wait covers its whole draw.
        Press("btn_first_play", 1f);
        Assert.Equal(UIController.SCREEN_MACHINE, Program.Screen());
        Press("btn_go", 10f);

        Assert.Equal(UIController.SCREEN_NEWSKIN, Program.Screen());
        var main = GameSession.Instance.MainSkinPrefab;
        // The prefs list of dropped skins holds exactly one id, the skin the claw gave, which is
        // also the session's main skin.
        Assert.Equal(new[] { main.ID }, PlayerPrefsX.GetIntArray("SkinRandomizerDropped"));
        Assert.Equal(main.Label, Label("lbl_newskin_name").text);
        Press("btn_newskin_play_first", 1f);
        Assert.Equal(UIController.SCREEN_GAME, Program.Screen());
        Assert.Equal(main.ID, GameController.Instance.player.ID);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheCollectionTurnsPagesByASwipeAndATapOpensTheSkinPageThatPlaysTheSkin()
    {
        // One unlocked skin, id 3, out of six; the collection's counts are zero-padded to two
        // digits.
        Returning(unlocked: 3);
        Press("btn_collection");
        Assert.Equal("06", Label("lbl_totalCount").text);
        Assert.Equal("01", Label("lbl_unlockedCount").text);
        var swipe = UIController.Instance.uiCollection.swipeCtrl;
        // A left swipe moves to page 1; after a second of frames the smoothed value has settled
        // within 0.02 of the target page.
        Assert.True(Program.Swipe("left"));
        Program.Wait(1f);
        Assert.Equal(1, swipe.currentValue);
        Assert.InRange(swipe.smoothValue, 0.98f, 1.02f);
        Assert.Equal("12", Label("lbl_crystalsTotal").text);
        Assert.True(Program.Swipe("right"));
        Program.Wait(1f);
        Assert.Equal(0, swipe.currentValue);

        // The tap point is the centre of the skin's box collider projected through the main
        // camera, so it lands on the model and not merely on its transform origin.
        var comet = UIController.Instance.uiCollection.Container.GetComponentsInChildren<Player>().First(p => p.ID == 3);
        var at = Camera.main.WorldToScreenPoint(comet.transform.TransformPoint(comet.GetComponent<BoxCollider>().center));
        Program.Tap(at);
        Program.Wait(0.5f);
        // Tapping a skin opens its page; for skin 3 the title, rating and rarity read Comet,
        // Normal and Rare.
        Assert.Equal(UIController.SCREEN_SKINPAGE, Program.Screen());
        Assert.Equal(new[] { "Comet", "Normal", "Rare" }, new[] { "lbl_skinpage_title", "lbl_skinpage_rating", "lbl_skinpage_rarity" }.Select(n => Label(n).text));

        // Playing from the skin page returns to the main screen with skin 3 as the player, not
        // straight into a run.
        Press("btn_skinpage_play");
        Assert.Equal(UIController.SCREEN_MAIN, Program.Screen());
        Assert.Equal(3, GameController.Instance.player.ID);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheTimerExpiresThenARewardedVideoAddsTime()
    {
        Returning(secondsLeft: 150);
        // 150 seconds shows as 02:30, and after the half-second wait in Returning as 02:29, so the
        // pattern allows 02:20 to 02:39.
        Assert.Matches(@"^02:[23]\d$", Label("lbl_title_time").text);
        Assert.False(Shown("btn_skinRoll"));

        // Moving the clock 200 seconds ahead passes the 150 that were left; IsTimeLeft then reads
        // true, with the times-up label and the roll button shown.
        GameSession.timeCorrection = TimeSpan.FromSeconds(200);
        Program.Wait(0.1f);
        Assert.True(GameSession.IsTimeLeft);
        Assert.True(Shown("lbl_timesup") && Shown("btn_skinRoll"));
        Assert.Equal("00:00", Label("lbl_title_time").text);

        // The rewarded video adds time: after two seconds the remainder lies between 170 and 180
        // seconds and the time is no longer up.
        Press("btn_addTime_main", 2f);
        Assert.False(GameSession.IsTimeLeft);
        Assert.InRange(GameSession.TimeLeft.TotalSeconds, 170, 180);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheDailyMissionPlaysTheDailySkinAndItsCompletionGivesBonuses()
    {
        // Two completed levels open the daily mission; before holds the bonus total so that the
        // reward can be checked as a difference.
        Returning(levelsCompleted: 2);
        var bonuses = BonusesController.Instance;
        int before = bonuses.Snails + bonuses.Shields;
        Press("btn_daily");
        Press("btn_daily_play");
        // The daily's play button makes skin 1015 the player before the run starts.
        Assert.Equal(1015, GameController.Instance.player.ID);
        Press("btn_play", 1f);
        Assert.Equal(UIController.SCREEN_GAME, Program.Screen());

        // LevelComplete is called directly instead of playing the level; three seconds let the
        // daily's completion grant its reward.
        GameController.Instance.LevelComplete();
        Program.Wait(3f);
        var daily = DailyMissionController.Instance;
        int reward = daily.LastSnailsReward + daily.LastShieldsReward;
        Assert.InRange(reward, 1, daily.TotalMaxCount);
        Assert.Equal(before + reward, bonuses.Snails + bonuses.Shields);
        Assert.True(Shown("uiDailyComplete"));
        // The completion screen shows the shields count when both kinds were given and the single
        // total otherwise, so the check follows whichever split the reward took.
        if (daily.LastSnailsReward > 0 && daily.LastShieldsReward > 0)
            Assert.Equal(daily.LastShieldsReward.ToString(), Label("lbl_daily_shields").text);
        else
            Assert.Equal(reward.ToString(), Label("lbl_daily_single").text);
        // Once completed, the daily mission is no longer available.
        Assert.False(daily.IsDailyAvaible);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void SettingsPersistAndTheLanguageChangesTheTexts()
    {
        Returning();
        Press("btn_settings");
        Press("btn_sound");
        Press("btn_music");
        Press("btn_languages");
        // The title is in English until the Russian button loads that culture.
        Assert.Equal("SETTINGS", Label("lbl_settings_title").text);
        Press("btn_ru");
        Assert.Equal("НАСТРОЙКИ", Label("lbl_settings_title").text);
        Assert.False(SfxController.Instance.SoundOn);
        Assert.True(SfxController.Instance.MusicPlayer.mute);

        // A reset and a scene load without Fresh.Engine keep the prefs, so the sound, music and
        // language choices must come back from them.
        Engine.Reset();
        Scene.Load();
        Program.Wait(0.5f);
        Assert.False(SfxController.Instance.SoundOn || SfxController.Instance.MusicOn);
        Assert.Equal("ru", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

        // The pause menu's sound toggle starts off to match the saved setting, and pressing it
        // turns sound on again.
        Press("btn_play", 1f); // the pause menu's toggle shows the setting, and turns it back on
        Press("btn_pause");
        var sound = UIController.Instance.btn_pause_sound;
        Assert.False(sound.IsON);
        Press("btn_pause_sound");
        Assert.True(SfxController.Instance.SoundOn && sound.IsON);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void OnlyADevBuildHasTheDevPanelWhichAppliesItsFields()
    {
        Returning();
        // Without DEV_MODE the dev button cannot be pressed, so Press returns false.
        Assert.False(Program.Press("btn_devSettings"));
        // A second Returning restarts from a fresh engine, this time with DEV_MODE set before the
        // first frame.
        Returning(devBuild: true);
        Press("btn_devSettings");
        // Each typed value is sent as the field name followed by the value, and the checkbox is
        // flipped by name; nothing takes effect until the apply button is pressed.
        Assert.True(Program.Press("FieldInput.Type", "ed_snail_qty 5"));
        Assert.True(Program.Press("FieldInput.Type", "ed_shields_qty 3"));
        Assert.True(Program.Press("FieldInput.Flip", "cb_winbutton"));
        Press("btn_dev_apply");
        Assert.Equal((5, 3), (BonusesController.Instance.Snails, BonusesController.Instance.Shields));
        Assert.True(Shown("dev_btnwin"));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheFirstSkinsLevelCompleteUnlocksItWithItsCrystalsInACollectionThatLeadsOn()
    {
        Fresh.Engine();
        Program.Wait(0.5f);
        Press("btn_first_play", 1f);
        Press("btn_go", 10f);
        Press("btn_newskin_play_first", 2f); // the camera follows the run
        var skin = GameSession.Instance.MainSkinPrefab;
        // Picking up 1 and then 2 gives 3 crystals for the skin, which is saved below as the id:3
        // entry.
        GameController.Instance.AddCoin(1); // two crystals picked up, as Crystal does
        GameController.Instance.AddCoin(2);
        GameController.Instance.LevelComplete(); // as LevelFinish does
        Program.Wait(12f); // level-complete screen, its crystals, then the collection's unlock animation
        Assert.Equal(UIController.SCREEN_SKINS, Program.Screen());
        Assert.Equal("01", Label("lbl_unlockedCount").text);
        Assert.Contains(skin.ID, PlayerPrefsX.GetIntArray("UnlockedSkins"));
        Assert.Contains(skin.ID + ":3", PlayerPrefsX.GetStringArray("SkinsCrystals"));
        // the collection's skins stand before the camera that followed the run: a tap opens the skin's page
        var unlocked = UIController.Instance.uiCollection.Container.GetComponentsInChildren<Player>().First(p => p.ID == skin.ID);
        var at = Camera.main.WorldToScreenPoint(unlocked.transform.TransformPoint(unlocked.GetComponent<BoxCollider>().center));
        // The projected point must lie in front of the camera and inside the screen, or the tap
        // would miss; the point is printed if the check fails.
        Assert.True(at.z > 0f && at.x >= 0f && at.x <= Screen.width && at.y >= 0f && at.y <= Screen.height, at.ToString());
        Program.Tap(at);
        Program.Wait(0.5f);
        Assert.Equal(skin.Label, Label("lbl_skinpage_title").text);
        Press("btn_skinpage_back", 1f);
        // The collection's gacha button leads back to the claw machine.
        Press("btn_collection_gacha");
        Assert.Equal(UIController.SCREEN_MACHINE, Program.Screen());
        Assert.Null(Engine.LastException);
    }
}
