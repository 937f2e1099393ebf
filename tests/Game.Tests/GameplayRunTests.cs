using System;
using UnityEngine;
using Xunit;

// A run: the host's scene with its Spawner, Generator and DirectionChanger builds the road ahead,
// the player runs it, the score rises every five rows, and a crash ends on GAME_OVER.
[Collection("Engine")]
public class GameplayRunTests
{
    [Fact]
    public void ARunPassesRowsRaisesTheScoreAndEndsOnGameOverAfterACrash()
    {
        // The seed is set before the scene loads, so the first rows built at the start follow it
        // the same way on every run.
        var gc = Road.Boot(seed: 3);
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal("Level1", gc.player.level.name);

        UIController.Instance.OnPlayClick();
        // RunUntil counts 60 frames to a second, so ten seconds is at most 600 frames.
        Assert.True(Road.RunUntil(() => gc.player.currentRow.ID >= 12, 10f));
        Assert.Equal(UIController.SCREEN_GAME, UIController.Instance.Screen);
        // With RowsAhead rows kept ahead, the last built row is at least the current row plus
        // RowsAhead minus one. At row 12 with RowsAhead 10, that is row 21.
        Assert.True(Road.LastRow(gc).ID >= 12 + gc.Spawn.RowsAhead - 1, "rows are built ahead");
        // Integer division gives one point per five rows: row 12 and row 14 both score 2.
        Assert.Equal(gc.player.currentRow.ID / 5, gc.Score);
        // At row 12 the progress is 12/60 = 0.20, compared to two decimals.
        Assert.Equal(12f / 60f, gc.Progress, 2);

        // the player never steers: Level1's first block has a hole in the middle lane
        Assert.True(Road.RunUntil(() => gc.IsGameOvered, 60f));
        Assert.True(gc.player.IsDead);
        // The game-over screen comes a little after the crash, so up to 180 more frames are
        // allowed.
        Assert.True(Road.RunUntil(() => UIController.Instance.Screen == UIController.SCREEN_GAMEOVER, 3f));
        Assert.Null(Engine.LastException);
    }
}

// Starts runs for the gameplay tests: the host's scene with Cube (its level Level1) as the main skin.
public static class Road
{
    public static GameController Boot(int seed, int skin = Skins.ScenePlayerID)
    {
        // The scene is not loaded yet, so the prefs below are in place before the game reads them
        // at its start.
        Fresh.Engine(loadScene: false);
        PlayerPrefs.SetInt("LastMainSkinID", skin);
        // Thirty minutes are left on the main skin.
        PlayerPrefs.SetString("SkinExpireTime", DateTime.UtcNow.AddMinutes(30).ToString());
        PlayerPrefs.Save();
        Randomizer.seed = seed; // the first rows are built at the start
        Scene.Load();
        Engine.Run(1f);
        return GameController.Instance;
    }

    // A run on a level of the given blocks, with no random barriers around them (and none coming with the speed).
    public static GameController Play(int length, params BlockConfig[] blocks)
    {
        var gc = GameController.Instance;
        var level = new GameObject("TestLevel").AddComponent<Level>();
        level.Length = length;
        level.Blocks = blocks;
        gc.player.level = level;
        // Random barriers come from three places: the generator's probability, the spawn_prob
        // setting and its increase over the run. All three are zeroed.
        gc.Spawn.Generator.BarrierProbability = 0f;
        SettingsStorage._["spawn_prob"] = 0f;
        gc.incSpawnProb = 0f;
        // The restart comes after the level is set, so the rows are rebuilt from the test blocks.
        gc.RestartGame();
        UIController.Instance.OnPlayClick();
        return gc;
    }

    public static bool RunUntil(Func<bool> done, float seconds)
    {
        // The condition is checked before each frame and once more after the last one, so a
        // condition met on the final frame still counts.
        for (int i = 0; i < seconds * 60f; i++)
        {
            if (done()) return true;
            Engine.Frame();
        }
        return done();
    }

    public static PlatformsRow LastRow(GameController gc)
    {
        // The container must have at least one child. The walk starts at its first row and follows
        // nextRow to the last one.
        var row = gc.Spawn.Container.transform.GetChild(0).GetComponent<PlatformsRow>();
        while (row.nextRow) row = row.nextRow;
        return row;
    }

    public static bool Blocks(PlatformBase platform)
    {
        // A platform blocks the lane when it is a barrier or an empty tile.
        return platform.IsBarrier || platform is PlatformEmpty;
    }
}
