// The road's placeholder prefabs and inspector values, as the scene held them: the row and platform prefabs the Spawner
// builds from, the triggers DirectionChanger places, the blocks of cells the Generator picks (and the levels' own blocks),
// and the object pool. Nothing is drawn: a prefab is its colliders, tags, layers and components.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GameplayPrefabs
{
    const float PlatformWidth = 2f, PlatformHeight = 0.5f, PlatformsGap = 0.2f;
    // the platforms' colliders reach up to the player's box (its pivot stands 0.6 over the row, its box from there up)
    const float PlatformTop = 0.7f;

    static readonly Dictionary<char, PlatformBase> cells = new Dictionary<char, PlatformBase>();

    // Called by Scene.Load between Engine.BeginScene and Engine.EndScene, on the Spawner's GameObject.
    public static void Build(Spawner spawner)
    {
        var go = spawner.gameObject;
        var generator = go.GetComponent<Generator>();
        var dirChanger = go.GetComponent<DirectionChanger>();

        spawner.Generator = generator;
        spawner.dirChanger = dirChanger;
        generator.spawner = spawner;
        dirChanger.spawner = spawner;

        spawner.Container = Scene.Child(spawner.transform, "Container");
        spawner.BonusContainer = Scene.Child(spawner.transform, "BonusContainer", false);
        spawner.BackgroundsContainer = Scene.Child(spawner.transform, "Backgrounds").transform;

        spawner.platformWidth = PlatformWidth;
        spawner.platformHeight = PlatformHeight;
        spawner.platformsGap = PlatformsGap;
        spawner.platformTop = PlatformTop;
        spawner.barrierUnitHeight = 1f;
        spawner.StartColsInARow = 3;
        spawner.MaxColsInARow = 4;
        spawner.ColsCountChangeOffset = 3;
        spawner.FreeRowsAtStart = 8;
        spawner.RowsAhead = 30;
        spawner.RowsBehind = 6;
        spawner.RowsAfterLevelEnd = 8;

        // the prefabs
        var row = Engine.Asset("PlatformsRow", typeof(BoxCollider), typeof(PlatformsRow));
        row.layer = LayerMask.NameToLayer("Rows");
        var rowCollider = row.GetComponent<BoxCollider>();
        rowCollider.isTrigger = true;
        spawner.RowPrefab = row.GetComponent<PlatformsRow>();
        spawner.RowPrefab.collide = rowCollider;

        cells.Clear();
        spawner.PlatformPrefab = cells['.'] = Platform<Platform>("Platform", "Platform", false);
        spawner.BarrierPrefab = cells['#'] = Platform<Platform>("Barrier", "Platform", false);
        spawner.BarrierPrefab.IsBarrier = true;
        spawner.EmptyPrefab = cells['o'] = Platform<PlatformEmpty>("PlatformEmpty", "DeathTrigger", true);
        spawner.JumpPrefab = cells['j'] = Platform<PlatformJumpBonus>("PlatformJumpBonus", "Platform", false);
        cells['f'] = Platform<PlatformFallingFloor>("PlatformFallingFloor", "DeathTrigger", true);
        cells['a'] = Platform<PlatformAccelerator>("PlatformAccelerator", "Platform", false);
        cells['l'] = Platform<PlatformEraser>("PlatformEraser", "Platform", false);
        var tutorialLeft = Platform<PlatformTutorial>("PlatformTutorialLeft", "Platform", false);
        tutorialLeft.Type = TutorialType.SwipeLeft;
        var tutorialRight = Platform<PlatformTutorial>("PlatformTutorialRight", "Platform", false);
        tutorialRight.Type = TutorialType.SwipeRight;
        cells['<'] = tutorialLeft;
        cells['>'] = tutorialRight;

        spawner.CrystalPrefab = Trigger("Crystal", "Untagged", new Vector3(0.6f, 0.6f, 0.6f)).AddComponent<Crystal>();
        spawner.FinishPrefab = Trigger("LevelFinish", "Untagged", new Vector3(0.4f, 3f, 1f)).AddComponent<LevelFinish>();

        dirChanger.triggerPrefab = Trigger("PlayerTrigger", "PlayerTrigger", Vector3.one);
        dirChanger.triggerPrefab.AddComponent<PlayerTrigger>();
        dirChanger.cameraTriggerPrefab = Trigger("CameraTrigger", "CameraTrigger", Vector3.one);
        dirChanger.cameraTriggerPrefab.AddComponent<CameraTrigger>();
        dirChanger.lampPrefab = Engine.Asset("Lamp", typeof(Light));
        dirChanger.directionChangeDistance = 30;
        dirChanger.DangerChangeChance = 0.3f;
        dirChanger.DangerOffset = 0;
        dirChanger.SecondSideProb = 0.3f;

        // the pool the Spawner and DirectionChanger spawn through
        var pool = Scene.Child(spawner.transform.parent, "ObjectsPool").AddComponent<ObjectsPool>();
        pool.poolPrefab = Engine.Asset("PrefabPool", typeof(PrefabPool)).GetComponent<PrefabPool>();
        pool.InitialCount = 0;

        // the generator: standard barrier runs and the designed blocks below (the old procedural blocks are off)
        generator.EnableOldBlocks = false;
        generator.EnableNewBlocks = true;
        generator.EnabledStandartGeneration = true;
        generator.OldBlocksWeight = 0f;
        generator.StandartGenWeight = 1f;
        generator.NewBlocksWeight = 1f;
        generator.BeginningGenWeight = 1f;
        generator.BeforeBlockEmptyGap = 2;
        generator.AfterBlockEmptyGap = 2;
        generator.NoBarriersZoneBeforeDirectionChange = 6;
        generator.NoBarriersZoneAfterDirectionChange = 3;

        var holes = Block("Holes", "o.oo", "....", "....", ".o.o");
        var crystals = Block("Crystals", "c...", ".c..", "..c.", "...c");
        var speed = Block("Speed", "aaaa", "aaaa");
        var jump = Block("Jump", "jjjj", "oooo", "oooo", "oooo", "....");
        var lava = Block("Lava", "l.ll", "l.ll");
        var falling = Block("Falling", "f.ff", "....", "....", "ff.f");
        generator.BlockConfigs = new[] { holes, crystals, speed, jump, lava, falling };
        generator.BeginningBlockConfigs = new[] { crystals };

        // the levels: their blocks in order, the turns at the ends of the turn blocks
        var tutorial = Block("TutorialLeft", "....", "<<<<", "....", "....", "##..", "....", "....", ">>>>", "....", "....", "..##");
        foreach (var level in Skins.Levels)
        {
            switch (level.name)
            {
                case "Tutorial":
                    level.IsTutorialLevel = true;
                    level.Blocks = new[] { tutorial, crystals };
                    break;
                case "Level1":
                    level.Blocks = new[] { holes, crystals, Turn(Directions.LeftHorizontal), speed, Turn(Directions.ForwardHorizontal), holes };
                    break;
                case "Level2":
                    level.Blocks = new[] { holes, Turn(Directions.UpForward), crystals, Turn(Directions.ForwardHorizontal), jump, lava };
                    break;
                case "Level3":
                    level.Blocks = new[] { holes, Turn(Directions.RightHorizontal), falling, jump, Turn(Directions.ForwardHorizontal), lava,
                        Turn(Directions.UpForward), crystals, Turn(Directions.ForwardHorizontal), holes };
                    break;
                default:
                    level.Blocks = new[] { crystals, holes, Turn(Directions.LeftHorizontal), crystals, Turn(Directions.ForwardHorizontal) };
                    break;
            }
        }
    }

    // A spawned platform's letter, as the blocks below write its kind (the start's "show" prints the road with it).
    public static char Letter(PlatformBase platform)
    {
        return cells.FirstOrDefault(c => platform.name == c.Value.name + "(Clone)").Key;
    }

    static T Platform<T>(string name, string tag, bool trigger) where T : PlatformBase
    {
        var go = Engine.Asset(name, typeof(BoxCollider), typeof(T));
        go.tag = tag;
        go.layer = LayerMask.NameToLayer("Ground");
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = trigger;
        // a hole's trigger is its middle: the player falls once it is over the hole, not as it touches its edge
        box.size = trigger ? new Vector3(PlatformWidth * 0.5f, PlatformHeight, PlatformWidth * 0.8f) : new Vector3(PlatformWidth, PlatformHeight, PlatformWidth);
        box.center = new Vector3(0f, PlatformTop - PlatformHeight / 2f, 0f);
        var platform = go.GetComponent<T>();
        platform.PlatfromCollider = box;
        return platform;
    }

    static GameObject Trigger(string name, string tag, Vector3 size)
    {
        var go = Engine.Asset(name, typeof(BoxCollider));
        go.tag = tag;
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return go;
    }

    // A block of cells, four lanes a row (a narrower road takes the first lanes): . platform  # barrier  o hole
    // c crystal  a accelerator  l lava  j jump  f falling floor  < > swipe tutorials. (The tests make their levels with it.)
    public static BlockConfig Block(string name, params string[] rows)
    {
        var block = Engine.Asset(name, typeof(BlockConfig)).GetComponent<BlockConfig>();
        block.Probability = 1f;
        var all = new BlockPlatformsArray();
        foreach (var line in rows)
        {
            var row = new BlockPlatformsRow();
            foreach (var c in line)
            {
                var cell = new BlockPlatformDescriptor();
                if (c == '#') cell.BarrierHeight = 1;
                else if (c == 'c') cell.SpawnCrystal = true;
                else if (c != '.') cell.prefab = cells[c];
                row.lst.Add(cell);
            }
            all.lst.Add(row);
        }
        block.platforms = new[] { all, all, all };
        block.IgnoreDirChange = true;
        return block;
    }

    // Free rows, then the road turns to the given direction (the last rows are the corner of a flat turn).
    public static BlockConfig Turn(Directions to)
    {
        var block = Block("Turn" + to, "....", "....", "....", "....", "....");
        block.IgnoreDirChange = false;
        block.blockDirChange = new BlockPlatformDescriptor { DirChangerNewDir = to };
        return block;
    }
}
