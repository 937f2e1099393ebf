/*
 * Drives the game through the engine harness to check the services' rules: when interstitials
 * show, when a rewarded video pays, what a paid purchase grants, and the distance total brought
 * back from the leaderboard. Helpers from the other test classes set up a returning player and
 * press buttons. Each test ends by asserting that the engine recorded no exception.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the services rest on: the interstitial's delays, a reward only after a whole video, nothing without payment,
// a paid purchase's item, the distance total brought back from the leaderboard.
[Collection("Engine")]
public class ServicesRulesTests
{
    /// <summary>
    /// Opens a log, runs the action and waits one second of game time so a delayed interstitial can
    /// appear, then counts the log lines that report one shown.
    /// </summary>
    static int Interstitials(Action gameOver)
    {
        using (var log = new ServicesJobsTests.Log())
        {
            gameOver();
            Program.Wait(1f);
            return log.Lines.Count(l => l == "Supersonic: interstitial shown");
        }
    }

    /// <summary>
    /// Starts a run from the main screen or the game-over screen, whichever is up, and ends it at
    /// once.
    /// </summary>
    static void PlayAndLose()
    {
        ServicesJobsTests.Press(UIController.Instance.Screen == UIController.SCREEN_MAIN ? "btn_play" : "btn_replay", 1f);
        GameController.Instance.GameOver();
    }

    [Fact]
    public void NoInterstitialInTheFirstSessionNorWithinItsDelayOfTheLast()
    {
        MetaJobsTests.Returning();
        AdsController.Instance.IntersticialDelay = 30f; // the dev panel's ads delay, for a shorter wait than the scene's 185 s
        // Waiting past the 30 s delay leaves only the first-session rule to block the first ad.
        // The next game over falls inside the fresh delay.
        Program.Wait(31f);
        Assert.Equal(0, Interstitials(PlayAndLose));
        ServicesJobsTests.EndFirstSession();
        Assert.Equal(1, Interstitials(PlayAndLose));
        Assert.Equal(0, Interstitials(PlayAndLose));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AVideoPaysItsRewardOnlyOnceBothItsRewardedAndClosedEventsCame()
    {
        MetaJobsTests.Returning();
        ServicesJobsTests.Press("btn_shop");
        // The first video closes early, so that press pays nothing.
        Supersonic.TestCloseNextVideoEarly();
        ServicesJobsTests.Press("btn_ads_snail");
        Assert.Equal(0, BonusesController.Instance.Snails);

        bool rewarded = false;
        Action<SupersonicPlacement> onRewarded = p => rewarded = true;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += onRewarded;
        try
        {
            // Right after the rewarded event the count is still 0. It reaches 1 a tenth of a
            // second later, once the closed event has come too.
            Assert.True(Program.Press("btn_ads_snail"));
            while (!rewarded) Engine.Frame();
        }
        finally { SupersonicEvents.onRewardedVideoAdRewardedEvent -= onRewarded; }
        Assert.Equal(0, BonusesController.Instance.Snails);
        Program.Wait(0.1f);
        Assert.Equal(1, BonusesController.Instance.Snails);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void APurchaseATestMakesPaidGrantsItsItemAndDisablesInterstitials()
    {
        MetaJobsTests.Returning();
        ServicesJobsTests.Press("btn_shop");
        Assert.True(ServicesJobsTests.Shown("noads_block"));
        AndroidInAppPurchaseManager.TestMakeNextPurchaseSucceed();
        ServicesJobsTests.Press("btn_buy_snails_big");
        // The big pack's 45 snails show both in the count and on the label.
        Assert.Equal(45, BonusesController.Instance.Snails);
        Assert.Equal("45", MetaJobsTests.Label("lbl_current_snails_cty").text);
        Assert.True(AdsController.Instance.DisableInterstitials);
        Assert.False(ServicesJobsTests.Shown("noads_block"));

        AndroidInAppPurchaseManager.TestMakeNextPurchaseSucceed();
        // Buying skin 2 directly unlocks it and its achievement within 1.5 s, and leaves no native
        // dialog open.
        PurchaseController.Instance.BuyItem(GameController.Instance.skinsController.FindSkinByID(2).PurchaseIds, "Shark");
        Program.Wait(1.5f);
        Assert.True(GameController.Instance.skinsController.FindSkinByID(2).IsUnlocked);
        Assert.Contains(GooglePlayManager.Instance.Achievements, a => a.Id == "achievement_skin_2");
        Assert.Null(NativeDialogs.Open);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheLeaderboardsDistanceScoreBringsBackAHigherTotal()
    {
        Fresh.Engine(loadScene: false);
        // Prefs are written before the scene loads so the stored 300 is read at start. The higher
        // board score of 1200 then replaces it.
        PlayerPrefs.SetInt("LastMainSkinID", Skins.ScenePlayerID);
        PlayerPrefs.SetString("SkinExpireTime", DateTime.UtcNow.AddSeconds(150).ToString());
        PlayerPrefsX.SetLong("TotalRowsPassedCount", 300);
        Scene.Load();
        GooglePlayManager.Instance.SubmitScore(ServicesScene.DistanceBoard, 1200);
        Program.Wait(0.5f);
        Assert.Equal(1200, GameController.Instance.TotalRowsPassedCount);
        Assert.Equal(1200, PlayerPrefsX.GetLong("TotalRowsPassedCount", 0));
        Assert.Null(Engine.LastException);
    }
}
