using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// What a player's progress rests on across starts and days: the rows total, the daily levels' turn.
[Collection("Engine")]
public class ProgressRulesTests : IDisposable
{
    // the game clock's correction is static: what a test moved is put back
    public void Dispose() { GameSession.timeCorrection = TimeSpan.Zero; }

    [Fact]
    public void TheRowsTotalIsKeptAcrossAStart()
    {
        MetaJobsTests.Returning();
        var gc = GameController.Instance;
        Assert.True(Program.Press("btn_play")); // Level1's first block has a hole in the middle lane: the run ends there
        Assert.True(Road.RunUntil(() => gc.IsGameOvered, 60f));
        // The total is read after the run has ended and been counted.
        long total = gc.TotalRowsPassedCount;
        Assert.True(total > 0);
        Engine.Reset();
        Scene.Load();
        // The same total after reset and reload shows that it is kept in the stored prefs.
        Assert.Equal(total, GameController.Instance.TotalRowsPassedCount);
    }

    [Fact]
    public void EachDailyLevelComesOnceBeforeTheFirstComesAgain()
    {
        MetaJobsTests.Returning(levelsCompleted: 2);
        var daily = DailyMissionController.Instance;
        var levels = new List<string>();
        // Three days in a row, each with one daily started.
        for (int i = 0; i < 3; i++)
        {
            daily.StartDailyLevel();
            levels.Add(GameController.Instance.skinsController.FindSkinByID(daily.DailySkinID).LevelPath);
            GameSession.timeCorrection += TimeSpan.FromHours(25); // the daily ends: the game schedules the next one
            Engine.Frame();
        }
        // The first daily level comes back on the third day, only after the second has had its
        // turn.
        Assert.Equal(new[] { Skins.DailyLevels[0], Skins.DailyLevels[1], Skins.DailyLevels[0] }, levels);
    }
}
