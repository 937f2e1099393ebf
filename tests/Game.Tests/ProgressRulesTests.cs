using System.Collections.Generic;
using UnityEngine;
using Xunit;

// What a player's progress rests on across starts and days: the rows total, the daily levels' turn.
[Collection("Engine")]
public class ProgressRulesTests
{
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
            daily.ResetDaily();
            daily.StartDailyLevel();
            levels.Add(GameController.Instance.skinsController.FindSkinByID(daily.DailySkinID).LevelPath);
        }
        Assert.Equal(new[] { Skins.DailyLevels[0], Skins.DailyLevels[1], Skins.DailyLevels[0] }, levels);
    }
}
