/*
 * Plays the game's road through helpers: Road.Boot gives the GameController, and settings on it,
 * its Spawn and its generator are changed before RestartGame or Road.Play builds the road. Time
 * then moves only through Engine.Run or Road.RunUntil, each capped in seconds. Waits also stop on
 * a death or game over where that is not their goal, so a failure lands on the next assertion
 * instead of running out the cap, and after play Engine.LastException is expected to be null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules a run rests on: the rows the generator gives, a lane change and its edges, the turns, the level's end,
// the shield's crash.
[Collection("Engine")]
public class GameplayRulesTests
{
    [Fact]
    public void GeneratedRowsLeaveALaneKeepTheBarrierGapAndAreFreeBeforeATurn()
    {
        var gc = Road.Boot(1);
        var generator = gc.Spawn.Generator;
        gc.player.level = null;                 // no level: the endless road, a turn every 30 rows
        generator.EnableNewBlocks = false;      // standard barrier runs only
        generator.BarrierProbability = 0.6f;
        gc.Spawn.RowsAhead = 400;
        // The settings above only take effect here, since RestartGame builds the road from them;
        // 400 rows ahead is what the count below expects.
        gc.RestartGame();

        var road = new List<PlatformsRow>();
        // Walks the rows in road order through nextRow, from the container's first child until a
        // link is null.
        for (var row = gc.Spawn.Container.transform.GetChild(0).GetComponent<PlatformsRow>(); row; row = row.nextRow) road.Add(row);
        Assert.Equal(400, road.Count);

        // the straight stretches between the turns
        var stretches = new List<List<PlatformsRow>> { new List<PlatformsRow>() };
        for (int i = 0; i < road.Count; i++)
        {
            stretches.Last().Add(road[i]);
            // A new stretch begins wherever the next row's rotation differs; with a turn every 30
            // rows, 400 rows give about 13 turns, which leaves slack under the bound of 12 below.
            if (i + 1 < road.Count && road[i + 1].transform.rotation != road[i].transform.rotation) stretches.Add(new List<PlatformsRow>());
        }
        Assert.True(stretches.Count >= 12);
        Assert.Contains(road, r => r.Platforms.Any(p => p.IsBarrier));

        foreach (var stretch in stretches)
        {
            // Every row of a stretch keeps at least one lane that Road.Blocks does not count as
            // blocking.
            foreach (var row in stretch) Assert.Contains(row.Platforms, p => !Road.Blocks(p));

            for (int col = 0; col < stretch[0].ColsCount; col++)
            {
                // Index of the last barrier row seen in this column, -1 before the first.
                int lastBarrier = -1;
                for (int i = 0; i < stretch.Count; i++)
                {
                    if (!stretch[i].Platforms[col].IsBarrier) continue;
                    // Only gaps with a free row in between are measured, so barriers in
                    // consecutive rows pass as one run; barriers at rows 3 and 7 leave a gap of 3,
                    // which must reach barrierMinGap.
                    if (lastBarrier >= 0 && lastBarrier < i - 1) Assert.True(i - lastBarrier - 1 >= generator.barrierMinGap, "gap " + (i - lastBarrier - 1));
                    lastBarrier = i;
                }
            }

            // The last stretch ends where the 400 rows end, not at a turn, so it has no approach
            // to check.
            if (stretch == stretches.Last()) continue;
            // a turn on the same plane is taken on the diagonal of its last rows: these and the rows before are free
            bool flat = stretch.Last().Platforms.Any(p => p.TriggerPlayerChangeDir);
            // A flat turn needs its last ColsCount rows plus the no-barrier zone free, so 3
            // columns and a zone of 2 would free the last 5 rows; any other turn needs only its
            // last row free.
            int free = flat ? stretch[0].ColsCount + generator.NoBarriersZoneBeforeDirectionChange : 1;
            foreach (var row in stretch.Skip(stretch.Count - free)) Assert.DoesNotContain(row.Platforms, p => Road.Blocks(p));
            // The first ColsCountChangeOffset + 1 rows of each stretch, just after the previous
            // turn, must be free as well.
            foreach (var row in stretch.Take(gc.Spawn.ColsCountChangeOffset + 1)) Assert.DoesNotContain(row.Platforms, p => Road.Blocks(p));
        }
    }

    [Fact]
    public void AnEndlessRoadFromTheFirstStartHasSecondSides()
    {
        var gc = Road.Boot(1, skin: 5); // Dragon runs endless: no level before this road
        Assert.Null(gc.player.level);
        gc.Spawn.RowsAhead = 400;
        gc.RestartGame();

        var rows = gc.Spawn.Container.GetComponentsInChildren<PlatformsRow>();
        // A side row carries the ID of the row it flanks, so a match shows the endless road got at
        // least one second side.
        Assert.Contains(rows, r => (r.LeftRow && r.LeftRow.ID == r.ID) || (r.RightRow && r.RightRow.ID == r.ID));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ABlockKeepsItsRowsWhenAWidthComesBackAndABounceLandsInsideIt()
    {
        Fresh.Engine(loadScene: false);
        var config = new GameObject("Config").AddComponent<BlockConfig>();
        config.IsUsingSingleWidth = false;
        config.Init();
        // Three rows for every width; the height read after width 2 is disabled and enabled again
        // must still be 3.
        foreach (var width in config.platforms) width.lst.ResizeAlloc(3);
        config.SetDisabled(true, 2);
        config.SetDisabled(false, 2);
        Assert.Equal(3, config.GetHeight(2));

        // the bounce over moving barriers one free row apart
        var block = new GameObject("Moving").AddComponent<MovingBarrierBlock>();
        block.MinBarrierCount = 2;
        block.bounceProbability = 1f;
        block.Generate(4, 1);
        // The landing code must sit in the block's last row.
        Assert.Contains(BounceBlock.BOUNCE_LANDING_CODE, block[block.Height - 1]);
    }

    [Fact]
    public void ASwipeMovesOneLaneAndStopsAtTheRoadsEdges()
    {
        var gc = Road.Boot(1);
        Road.Play(0);
        Engine.Run(1f);
        var player = gc.player;
        Assert.Equal(1, player.CurrentCol);

        // Column numbers grow to the left: from 1, left gives 2 and a second left stays at the
        // edge 2; right steps down to 1 and 0, and a further right stays at 0.
        foreach (var (swipe, col) in new[] { ("left", 2), ("left", 2), ("right", 1), ("right", 0), ("right", 0) })
        {
            Program.Swipe(swipe);
            // The 0.2 s lets each lane change finish before the column and position are read.
            Engine.Run(0.2f);
            Assert.Equal(col, player.CurrentCol);
            var row = player.currentRow;
            // Read in the row's local space, so z is the sideways offset however the row faces; it
            // must match the lane platform's z to two decimals.
            float lane = row.transform.InverseTransformPoint(player.transform.position).z;
            Assert.Equal(row.Platforms[col].transform.localPosition.z, lane, 2);
        }
        Assert.False(player.IsDead);
        Assert.Null(Engine.LastException);
    }

    [Theory]
    [InlineData(Directions.UpForward, 0f, 1f, 0f)]       // onto the wall ahead: the PlayerTrigger turns the player
    [InlineData(Directions.LeftHorizontal, 0f, 0f, 1f)]  // on the floor: the lane's corner platform turns it
    public void AtTheEndOfATurnBlockThePlayerTurnsAndRunsOnTheNewRoad(Directions to, float x, float y, float z)
    {
        var gc = Road.Boot(1);
        Road.Play(0, GameplayPrefabs.Turn(to));
        var player = gc.player;
        var dir = new Vector3(x, y, z);

        // Stopping on a death too means a crash fails on the next line instead of using up the 20
        // s cap.
        Assert.True(Road.RunUntil(() => player.MovingDirection == dir || player.IsDead, 20f));
        Assert.False(player.IsDead);
        int turnedAt = player.currentRow.ID;
        // Eight more rows past the row of the turn show the player keeps running on the new road.
        Assert.True(Road.RunUntil(() => player.currentRow.ID >= turnedAt + 8 || player.IsDead, 5f));
        Assert.False(player.IsDead);
        // Vector3's == accepts a squared distance under 1e-10, so float error in the row's
        // direction does not fail here, as the exact Equals used by Assert.Equal could.
        Assert.True(dir == player.currentRow.Direction);
        Assert.Equal(player.currentRow.transform.rotation, player.transform.rotation);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void PassingTheLevelsLastRowCompletesTheLevel()
    {
        var gc = Road.Boot(1);
        // The check below expects game over on row 19, the last of rows 0 to 19, with the player
        // alive, progress full and the tutorial flag saved.
        Road.Play(20);
        Assert.True(Road.RunUntil(() => gc.IsGameOvered, 15f));
        Assert.False(gc.player.IsDead);
        Assert.Equal(19, gc.player.currentRow.ID);
        Assert.Equal(1f, gc.Progress);
        Assert.True(PlayerPrefsX.GetBool("IsTutorialCompleted", false));
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ASkinWithoutAnimatorOrLavaEffectHidesBehindAScreenAndCrossesLava()
    {
        var gc = Road.Boot(1);
        var comet = Resources.Load<Player>("Skins/Comet");
        // Both parts are removed from the loaded prefab before ChangeSkin, so the skin it gets has
        // neither.
        Object.DestroyImmediate(comet.GetComponent<Animator>());
        Object.DestroyImmediate(comet.transform.Find("LavaEffect").gameObject);
        gc.ChangeSkin(comet);
        // The settings screen must hide the player's visual and going back must show it again,
        // each checked after half a second.
        Assert.True(Program.Press("btn_settings"));
        Engine.Run(0.5f);
        Assert.False(gc.player.Visual.gameObject.activeInHierarchy);
        Assert.True(Program.Press("btn_settings_back"));
        Engine.Run(0.5f);
        Assert.True(gc.player.Visual.gameObject.activeInHierarchy);
        Assert.Null(Engine.LastException);

        // Played after the screen checks on the same skin, so the lava is crossed without an
        // Animator or LavaEffect.
        Road.Play(0, GameplayPrefabs.Block("Lava", "llll"));
        Assert.True(Road.RunUntil(() => gc.player.currentRow.ID >= 16 || gc.IsGameOvered, 10f)); // the block comes after the level's first free rows
        Assert.False(gc.player.IsDead);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void TheShieldTakesOneCrashThenTheNextBarrierKills()
    {
        var gc = Road.Boot(1);
        var bonuses = BonusesController.Instance;
        bonuses.ShieldPrefab = new GameObject("Shield");
        bonuses.ShieldDeathPrefab = new GameObject("ShieldDeath");
        bonuses.ShieldPulsePrefab = new GameObject("ShieldPulse");
        bonuses.AddShield(1, BonusesController.BonusesSource.Other);
        // The shield is added and switched on before the road starts, so it is active when the
        // first wall comes.
        bonuses.UseShieldClick();

        // a wall of barriers across the road, and another one a second after the shield is gone
        var walls = GameplayPrefabs.Block("Walls", new[] { "####" }.Concat(Enumerable.Repeat("....", 12)).Concat(new[] { "####" }).ToArray());
        Road.Play(0, walls);
        var player = gc.player;
        Engine.Run(1f);
        Assert.True(player.ShieldActivated);

        Assert.True(Road.RunUntil(() => bonuses.WasShieldCrashed || gc.IsGameOvered, 20f));
        Assert.False(player.IsDead);
        // Row of the first crash, the base for where the second wall must kill.
        int crashedAt = player.currentRow.ID;

        Assert.True(Road.RunUntil(() => gc.IsGameOvered, 10f));
        Assert.True(player.IsDead);
        // With the second wall 13 rows on, death is expected near crashedAt + 13; the range 10 to
        // 14 allows a few rows either side of that.
        Assert.InRange(player.currentRow.ID, crashedAt + 10, crashedAt + 14);
        Assert.Null(Engine.LastException);
    }
}
