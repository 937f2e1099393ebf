/*
 * Exercises the ads, purchases, leaderboards, analytics, notifications, sharing, rating and asset
 * loading through the game's own buttons and controllers. Results are read from what the services
 * leave behind: Debug lines caught by Log, native dialogs answered by Message, an analytics text
 * file in the persistent data path, pending notifications, and files written for sharing. Several
 * tests start from Returning with a negative time so that the time-up screens can be reached. The
 * tests that change a static hook, the no-video flag or the URL handler, restore it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The services, each through the game's controllers and the SDK stand-ins.
[Collection("Engine")]
public class ServicesJobsTests
{
    // The Debug lines logged while it is open.
    internal sealed class Log : IDisposable
    {
        /// <summary>
        /// Lines are collected only between construction and Dispose, so a using block limits what
        /// an assertion sees to the actions inside it.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public Log() { Debug.Logged += Lines.Add; }
        public void Dispose() { Debug.Logged -= Lines.Add; }
    }

    internal static void Press(string name, float wait = 0.5f)
    {
        Assert.True(Program.Press(name), name);
        Program.Wait(wait);
    }

    internal static bool Shown(string name)
    {
        return Program.AllObjects().Any(g => g && g.activeInHierarchy && g.name == name);
    }

    // The app goes to the background and comes back: the ads' first session ends.
    internal static void EndFirstSession()
    {
        // Sent to every object, first true and then false, as a pause and a resume would be.
        Engine.SendToAll("OnApplicationPause", true);
        Engine.SendToAll("OnApplicationPause", false);
    }

    internal static bool TimerPaused()
    {
        // The private field is read by reflection; if the field is renamed, GetField returns null
        // and the call throws.
        return (bool)typeof(GameSession).GetField("isTimerPaused", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameSession.Instance);
    }

    // The native message box the game opened, answered.
    internal static string Message()
    {
        // The dialog is captured before it is answered; the result reads title, colon, message, so
        // a dialog with an empty title starts with ': '.
        var open = NativeDialogs.Open;
        Assert.NotNull(open);
        Assert.True(NativeDialogs.Answer("positive"));
        return open.Title + ": " + open.Message;
    }

    static string AnalyticsLog()
    {
        // The whole file is read as one string, which the tests search for whole expected lines.
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "analytics.log"));
    }

    [Fact]
    public void AGameOverShowsAnInterstitialOnceItsDelayHasPassedWithTimerAndSoundPausedTillItCloses()
    {
        MetaJobsTests.Returning();
        EndFirstSession();
        AdsController.Instance.IntersticialDelay = 30f; // the dev panel's ads delay, for a shorter wait than the scene's 185 s
        // Thirty-one seconds pass the 30-second delay before the run starts, so the game over is
        // allowed to show an ad.
        Program.Wait(31f);
        Press("btn_play", 1f);
        using (var log = new Log())
        {
            // The pause of audio and timer is checked right after GameOver, before any frame, and
            // both must be lifted once the ad closes.
            GameController.Instance.GameOver();
            Assert.True(AudioListener.pause && TimerPaused());
            Program.Wait(0.1f);
            Assert.Contains("Supersonic: interstitial shown", log.Lines);
        }
        Assert.False(AudioListener.pause || TimerPaused());
        Assert.Equal(UIController.SCREEN_GAMEOVER, Program.Screen());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void RewardedVideosGiveTheShopsFreeSnailAndShieldAndSkipToANewSkin()
    {
        // A negative time left means the main skin has already expired when the scene starts.
        MetaJobsTests.Returning(secondsLeft: -10);
        Press("btn_shop");
        // Each video button grants one item, which shows both in the shop labels and in the bonus
        // counts.
        Press("btn_ads_snail");
        Press("btn_ads_shield");
        Assert.Equal(("1", "1"), (MetaJobsTests.Label("lbl_current_snails_cty").text, MetaJobsTests.Label("lbl_current_shields_cty").text));
        Assert.Equal((1, 1), (BonusesController.Instance.Snails, BonusesController.Instance.Shields));
        Press("btn_shop_back");

        // With the time up the roll button is shown; it opens the skip popup, whose video leads to
        // the claw machine.
        Press("btn_skinRoll");
        Assert.True(Shown("popup_skinSkip"));
        Press("btn_skip_ads", 1f);
        Assert.Equal(UIController.SCREEN_MACHINE, Program.Screen());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void WithNoVideoTheAddTimeButtonTellsSoAndTheShopsVideoButtonsAreOff()
    {
        // The flag is static, so it is reset in finally even if an assertion throws, leaving
        // videos available for the other tests.
        Supersonic.NoVideo = true;
        try
        {
            MetaJobsTests.Returning(secondsLeft: -10);
            Press("btn_addTime_main");
            Assert.Equal("Video loading: The video is not ready yet. Try again soon.", Message());
            // Without a video no time is added, so the time stays up.
            Assert.True(GameSession.IsTimeLeft);

            Press("btn_shop");
            // Press returns false for a button that cannot be pressed, so both video buttons are
            // off.
            Assert.False(Program.Press("btn_ads_snail") || Program.Press("btn_ads_shield"));
        }
        finally { Supersonic.NoVideo = false; }
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheShopShowsCountsAndStorePricesAndEveryPurchaseIsAnsweredUnpaidGrantingNothing()
    {
        MetaJobsTests.Returning(secondsLeft: -10);
        Press("btn_shop");
        var store = AndroidInAppPurchaseManager.Client.Inventory.Products;
        // Each shop row shows the pack size and the price that the store inventory reports for the
        // SKU built from the store prefix and the product key.
        foreach (var (p, count) in new[] { ("snails", "10"), ("shields", "10"), ("snails_big", "45"), ("shields_big", "45") })
        {
            Assert.Equal(count, MetaJobsTests.Label("lbl_buy_" + p + "_count").text);
            Assert.Equal(store.Single(s => s.SKU == ServicesScene.Store + p).LocalizedPrice, MetaJobsTests.Label("lbl_buy_" + p + "_price").text);
        }

        foreach (var buy in new[] { "btn_buy_snails", "btn_buy_shields", "btn_buy_snails_big", "btn_buy_shields_big", "btn_noads" })
        {
            Press(buy);
            // Every purchase is answered unpaid with response code 6, and each dialog is answered
            // before the next press.
            Assert.StartsWith("Product Purchase Failed: 6 Payment not made: com.bundle.name.", Message());
        }
        Press("btn_shop_back"); // each main screen with the time up counts (SkipExpireCounter): at four the special offer shows
        Press("btn_show_special");
        Press("btn_special_buy");
        Assert.Equal("Product Purchase Failed: 6 Payment not made: com.bundle.name.special_offer is unpaid", Message());
        Press("btn_collection");
        // The skin page is opened by calling the collection's click handler directly rather than
        // by tapping the model.
        UIController.Instance.uiCollection.OnSkinClick(GameController.Instance.skinsController.FindSkinByID(2));
        Press("btn_skinpage_buy", 1f);
        Assert.Equal("Product Purchase Failed: 6 Payment not made: com.bundle.name.skin_2 is unpaid", Message());

        // Nothing was granted: no bonuses, no special offer, interstitials still on, and skin 2
        // still locked.
        Assert.Equal((0, 0), (BonusesController.Instance.Snails, BonusesController.Instance.Shields));
        Assert.False(GameSession.Instance.SpecialOfferEnabled || AdsController.Instance.DisableInterstitials);
        Assert.False(GameController.Instance.skinsController.FindSkinByID(2).IsUnlocked);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AGameOverAndALevelCompleteReachTheLeaderboardsAndAchievementsWhichTheirButtonsShow()
    {
        MetaJobsTests.Returning();
        // Five seconds of running pass some rows, so the game over has a non-zero total to report.
        Press("btn_play", 5f);
        GameController.Instance.GameOver();
        Program.Wait(0.5f);
        long total = GameController.Instance.TotalRowsPassedCount;
        Assert.True(total > 0);
        var games = GooglePlayManager.Instance;
        // The all-time global score on the distance board equals the total of rows passed.
        Assert.Equal(total, games.GetLeaderBoard(ServicesScene.DistanceBoard).GetCurrentPlayerScore(GPBoardTimeSpan.TIME_SPAN_ALL_TIME, GPCollectionType.GLOBAL).LongScore);
        using (var log = new Log())
        {
            Press("btn_leaderboards");
            // The board's button logs each board with today's best; the line is matched together
            // with its leading newline and indent.
            Assert.Contains(log.Lines, l => l.Contains("\n  " + ServicesScene.DistanceBoard + ": best today " + total));
        }

        Press("btn_replay", 2f);
        GameController.Instance.LevelComplete();
        Program.Wait(12f); // the level-complete screen, then the collection's unlock
        // Completing a level with the scene's skin unlocks that skin's achievement, and the
        // crystals board exists by then.
        Assert.Contains(games.Achievements, a => a.Id == "achievement_skin_" + Skins.ScenePlayerID);
        Assert.NotNull(games.GetLeaderBoard(ServicesScene.CrystalsBoard));
        Press("btn_collection_gacha"); // from the collection to the claw, and back to the main screen
        Press("btn_machine_back");
        using (var log = new Log())
        {
            Press("btn_achievements");
            Assert.Contains(log.Lines, l => l.Contains("\n  achievement_skin_" + Skins.ScenePlayerID));
        }
        // Button presses are tracked as well: the leaderboards press is logged as an event with no
        // parameters.
        Assert.Contains("event Btnleaderboards {}", AnalyticsLog());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheGamesEventsAndTheirParametersReachTheAnalyticsLog()
    {
        MetaJobsTests.Returning();
        Press("btn_play", 1f);
        // The log is read once, after a run has started; each expected line is one service's
        // record of the session start, the login or the game start.
        var log = AnalyticsLog();
        foreach (var line in new[] {
            "flurry session start key=YOUR_FLURRY_ANDROID_KEY", "flurry event Applictation started",
            "firebase user id " + GooglePlayUtils.LocalAdvertisingId, "firebase event login {}",
            "flurry event Game started {Level=Level1, Game mode=Standart}",
            "firebase event Gamestarted {Level=Level1, Gamemode=Standart}", "fabric event Gamestarted {Level=Level1, Gamemode=Standart}" })
            Assert.Contains(line, log);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheDailyMissionSchedulesItsNotificationAndANewDailyReplacesIt()
    {
        MetaJobsTests.Returning();
        var pending = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
        // Returning leaves exactly one pending notification for the daily, set to fire about a day
        // later.
        var first = Assert.Single(pending);
        Assert.Equal(("LaneRunner", "Your daily mission is waiting!"), (first.title, first.message));
        Assert.InRange((first.fireDate - DateTime.Now).TotalHours, 23.9, 24);

        // Moving the daily's end a second into the past lets the next frames schedule a new daily,
        // whose notification replaces the first under a new id.
        DailyMissionController.Instance.DailyEndTime = GameSession.NowTime().AddSeconds(-1);
        Program.Wait(0.1f);
        var next = Assert.Single(AndroidNotificationManager.Instance.LoadPendingNotifications(true));
        Assert.NotEqual(first.id, next.id);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheCollectionsAndASkinsShareHandTheShotAndTheirTextToTheShareIntent()
    {
        MetaJobsTests.Returning(unlocked: 3);
        // The recording and sharing buttons for gameplay video are not shown on the main screen.
        Assert.False(Shown("btn_everyplay_recording") || Shown("btn_everyplay_share"));
        var shared = Path.Combine(Application.persistentDataPath, "Share");
        Press("btn_collection");
        Press("btn_collection_share");
        var popup = UIController.Instance.uiCollection.popupShare;
        Assert.True(popup.gameObject.activeSelf);
        // The collection's share image is 1024 by 3300 pixels.
        Assert.Equal((1024, 3300), (popup.img_share_preview_raw.texture.width, popup.img_share_preview_raw.texture.height));
        Press("btn_popupshare_share");
        // Sharing writes one text file and one image to the Share folder under the persistent data
        // path.
        Assert.Equal("Share\nMy collection! #UpTheWall https://app.example/collection", File.ReadAllText(Directory.GetFiles(shared, "*.txt").Single()).Trim());
        Assert.Single(Directory.GetFiles(shared, "*.png"));
        Press("btn_collection_share"); // Back closes the popup, not the app
        Input.PressKey(KeyCode.Escape);
        Program.Wait(0.5f);
        Assert.False(Engine.QuitRequested || popup.gameObject.activeSelf);

        UIController.Instance.uiCollection.OnSkinClick(GameController.Instance.skinsController.FindSkinByID(3));
        Program.Wait(1f);
        Press("btn_skinpage_share");
        // The skin page's share adds a second image and text, so the texts are searched for the
        // one that starts with the skin's name.
        var texts = Directory.GetFiles(shared, "*.txt").Select(File.ReadAllText).ToList();
        Assert.Contains(texts, t => t.StartsWith("Share\nComet! #UpTheWall https://app.example/skin"));
        Assert.Equal(2, Directory.GetFiles(shared, "*.png").Length);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheRateDialogAfterTheThirdLevelOpensTheStorePageAndRemembersIt()
    {
        var opened = new List<string>();
        // The URL hook is static; it is removed in finally so that later tests do not record into
        // this list.
        Application.UrlOpened += opened.Add;
        try
        {
            MetaJobsTests.Returning(levelsCompleted: 2);
            Press("btn_play", 2f);
            // After two completed levels this is the third, which brings the rate dialog.
            GameController.Instance.LevelComplete();
            Program.Wait(8f);
            // Two dialogs come in order, each answered yes: the fun question, then the rating
            // request, whose yes opens the store page.
            Assert.Equal(": Are you having fun?", Message());
            Assert.Equal(": Would you rate the game?", Message());
            Assert.Equal(new[] { "market://details?id=com.bundle.name" }, opened);
        }
        finally { Application.UrlOpened -= opened.Add; }
        Assert.True(RateTool.Instance.WasRateClicked);
        Assert.Contains("event Asktorate {Answer=Yes}", AnalyticsLog());
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void BundledSkinsLoadFromResourcesWhenThereIsNoBundle()
    {
        MetaJobsTests.Returning(devBuild: true); // the loader's button is on the dev panel
        Press("btn_devSettings");
        Press("btn_dev_load_bundle");
        var loader = AssetsBundleLoader.Instance;
        // With no bundle present the loader takes the skins from resources; only the Daily skin is
        // loaded, and the button then reads done.
        Assert.Equal(new[] { "Daily" }, loader.loadedPlayers.Select(p => p.name));
        Assert.Equal("done", loader.btn.GetComponentInChildren<Text>().text);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheBenchSceneButtonsSwitchMaterialsAndLights()
    {
        Fresh.Engine(loadScene: false);
        // The bench scene is loaded on its own, without the game's scene.
        BenchScene.Load();
        Program.Wait(1f);
        var bench = UnityEngine.Object.FindObjectOfType<BenchCOntroller>();
        // No wait follows these presses, so the material and light changes are checked straight
        // after each press.
        Press("btn_mobile_diff", 0f);
        Assert.All(bench.container.GetComponentsInChildren<Renderer>(), r => Assert.Same(bench.matMobileDiffuse, r.sharedMaterial));
        Press("btn_light2", 0f);
        Press("btn_important", 0f);
        // The light buttons turn the second light off and force the first to vertex lighting.
        Assert.False(bench.Light2.enabled);
        Assert.Equal(LightRenderMode.ForceVertex, bench.Light1.renderMode);
        Assert.Null(Engine.LastException);
    }
}
