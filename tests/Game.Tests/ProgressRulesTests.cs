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
        var dir = Fresh.Engine();
        GameController.Instance.TotalRowsPassedCount = 1234;
        Engine.Reset();
        Engine.DataPath = dir;
        Scene.Load();
        Assert.Equal(1234, GameController.Instance.TotalRowsPassedCount);
    }

    [Fact]
    public void EachDailyLevelComesOnceBeforeTheFirstComesAgain()
    {
        MetaJobsTests.Returning(levelsCompleted: 2);
        var daily = DailyMissionController.Instance;
        var levels = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            daily.StartDailyLevel();
            levels.Add(GameController.Instance.skinsController.FindSkinByID(daily.DailySkinID).LevelPath);
            GameSession.timeCorrection += TimeSpan.FromHours(25); // the daily ends: the game schedules the next one
            Engine.Frame();
        }
        Assert.Equal(new[] { Skins.DailyLevels[0], Skins.DailyLevels[1], Skins.DailyLevels[0] }, levels);
    }
}
