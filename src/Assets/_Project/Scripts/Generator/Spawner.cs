/*
 * Builds and recycles the road of platform rows the player runs on. Prespawn resets all state and
 * lays out the first rows. Update then keeps rows spawned up to RowsAhead past the player's row,
 * and destroys rows more than RowsBehind behind it. Each SpawnRow takes the next row's cell codes
 * from Generator and turns them into platforms, barriers, crystals, jump pads or holes. It then
 * links the row to the previous one, and may add a finish, a parallel second-side row or a turn.
 * ChangeDirection works with DirectionChanger to start a new road and arms AssignSideRows for the
 * rows that follow it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    /// <summary>
    /// Height from the row surface to the player's position. Crystals and the finish are also
    /// placed this high above a row.
    /// </summary>
    private const float PlayerHeight = 0.6f;

    public GameObject Container;
    public GameObject BonusContainer;
    public Transform BackgroundsContainer;

    public Generator Generator;
    public DirectionChanger dirChanger;

    [Space(10)]
    public PlatformsRow RowPrefab;
    public PlatformBase PlatformPrefab;
    public PlatformBase BarrierPrefab;
    public PlatformBase EmptyPrefab;
    public PlatformBase JumpPrefab;
    public Crystal CrystalPrefab;
    public LevelFinish FinishPrefab;

    [Space(10)]
    public float platformWidth = 2f;
    public float platformHeight = 0.5f;
    public float platformsGap = 0.2f;
    public float platformTop = 0.2f;
    public float barrierUnitHeight = 1f;
    [NonSerialized]
    public float platformsDistance;

    [Space(10)]
    public int StartColsInARow = 3;
    public int MaxColsInARow = 4;
    /// <summary>
    /// Second-side rows appear only once more than this many rows have been spawned in the current
    /// direction.
    /// </summary>
    public int ColsCountChangeOffset = 3;
    /// <summary>
    /// Rows whose ID is below this are spawned free of barriers.
    /// </summary>
    public int FreeRowsAtStart = 8;
    public int RowsAhead = 30;
    public int RowsBehind = 6;
    public int RowsAfterLevelEnd = 8;

    [Space(10)]
    public int SkipToLevelDirection;
    public bool PauseEditorAfterRestore;
    /// <summary>
    /// When set and the level has a length, Prespawn spawns the whole level plus RowsAfterLevelEnd
    /// in one go instead of RowsAhead rows.
    /// </summary>
    public bool SpawnWholeLevel;
    public bool dev_disablecolliders;

    [NonSerialized]
    public int ColsInARow;
    [NonSerialized]
    public int SpawnedRowsInADirection;

    /// <summary>
    /// Every live row in spawn order, including dead-end and second-side rows. Update trims it from
    /// the front.
    /// </summary>
    private readonly List<PlatformsRow> rows = new List<PlatformsRow>();
    /// <summary>
    /// The last rows before a turn, oldest first, at most ColsInARow of them. AssignSideRows reuses
    /// them while sideRowsLeft is above zero.
    /// </summary>
    private readonly List<PlatformsRow> turnRows = new List<PlatformsRow>();
    private PlatformsRow lastRow;
    /// <summary>
    /// The previous second-side row, kept so that consecutive second-side rows can be chained. A
    /// turn clears it.
    /// </summary>
    private PlatformsRow lastSecondRow;
    /// <summary>
    /// World position of the next main row. It advances by platformsDistance per row and jumps to
    /// the new road's start on a turn.
    /// </summary>
    private Vector3 nextPos;
    private Vector3 cameraOffset;
    private int nextID;
    /// <summary>
    /// Index of the next crystal, which selects that crystal's bit in Crystal.Position.
    /// </summary>
    private int crystalsSpawned;
    private AssignSideRowsType sideRowsType;
    /// <summary>
    /// How many of the next rows still get a side link to the old road after a turn.
    /// </summary>
    private int sideRowsLeft;
    private bool sideRowsOnLeft;

    /// <summary>
    /// Parallel to eulersTable: entry i of eulersTable is the row rotation of entry i here, which
    /// DirectionOf relies on.
    /// </summary>
    private static readonly Directions[] directionsTable = {
        Directions.ForwardHorizontal, Directions.ForwardVertical, Directions.RightHorizontal, Directions.RightVertical,
        Directions.LeftHorizontal, Directions.LeftVertical, Directions.UpForward, Directions.UpLeft
    };
    private static readonly Vector3[] eulersTable = {
        new Vector3(0, 0, 0), new Vector3(-90, 0, 0), new Vector3(0, 90, 0), new Vector3(-90, 90, 0),
        new Vector3(0, -90, 0), new Vector3(90, -90, 0), new Vector3(0, 0, 90), new Vector3(0, -90, 90)
    };

    public Level CurrentLevel
    {
        get
        {
            var gc = GameController.Instance;
            // Null when there is no GameController instance or no player.
            return gc && gc.player ? gc.player.level : null;
        }
    }

    public GameObject CurrentContainer
    {
        get
        {
            return Container;
        }
    }

    // The first rows of a run: the player (column 1) stands on the first one, at GameController.playerPos.
    public void Prespawn(bool initialSpawn)
    {
        // Rows left over from a previous run are destroyed before the state is reset.
        foreach (var row in rows)
        {
            if (row)
            {
                row.DestroyRow(false);
            }
        }
        rows.Clear();
        turnRows.Clear();
        lastRow = null;
        lastSecondRow = null;
        sideRowsLeft = 0;
        nextID = 0;
        crystalsSpawned = 0;

        platformsDistance = platformWidth + platformsGap;
        // Keeps the start width between 2 and MaxColsInARow. For example, 3 stays 3, 5 becomes 4
        // and 1 becomes 2 with the default maximum of 4.
        ColsInARow = Mathf.Clamp(StartColsInARow, 2, MaxColsInARow);
        Generator.ColsInARow = ColsInARow;

        // dirChanger.Init must run before its directionChangeDistance is copied, and
        // Generator.Init runs only after receiving it.
        dirChanger.Init();
        Generator.directionChangeDistance = dirChanger.directionChangeDistance;
        Generator.Init();
        dirChanger.SetNewDirection(ColsInARow);
        dirChanger.GenerateSecondSide(ColsInARow);
        SpawnedRowsInADirection = 0;

        cameraOffset = GameController.Instance.mainCamera.offset;
        nextPos = GameController.Instance.playerPos - new Vector3(0f, PlayerHeight, 0f);
        // Shifts the row centre by minus column 1's offset ColZ(1, cols) so that column 1 lies at
        // the player's z. With 3 columns the shift is 0; with 4 columns and a spacing of 2.2 it is
        // +1.1.
        nextPos.z -= (1 - (ColsInARow - 1) / 2f) * platformsDistance;

        Level level = CurrentLevel;
        // A whole-level spawn needs a level of positive length; otherwise RowsAhead rows are
        // spawned. CanSpawnMore still stops the loop at the level's end.
        int count = SpawnWholeLevel && level && level.Length > 0 ? level.Length + RowsAfterLevelEnd : RowsAhead;
        for (int i = 0; i < count && CanSpawnMore(); i++)
        {
            SpawnRow();
        }

        PlatformsRow first = rows.Count > 0 ? rows[0] : null;
        // Starts the rise of the first row and the RiseRowsAhead rows after it, following the
        // nextRow chain.
        for (int i = 0; first && i <= first.RiseRowsAhead; i++)
        {
            first.StartRisePlatforms(0);
            first = first.nextRow;
        }
    }

    void Update()
    {
        // Nothing is spawned until Prespawn has produced a row.
        if (!lastRow)
        {
            return;
        }

        Player player = GameController.Instance.player;
        // Row 0 stands in when there is no player or the player is on no row.
        int playerRowID = player && player.currentRow ? player.currentRow.ID : 0;

        // Keeps the newest main row RowsAhead IDs ahead. For example, with 30 and the player on
        // row 10, rows are added until lastRow.ID reaches 40.
        while (lastRow.ID - playerRowID < RowsAhead && CanSpawnMore())
        {
            SpawnRow();
        }

        // Destroyed rows count as behind as well. Trimming stops at the first live row that is
        // near enough, so the list relies on IDs growing from front to back.
        while (rows.Count > 0 && (!rows[0] || rows[0].ID < playerRowID - RowsBehind))
        {
            PlatformsRow row = rows[0];
            rows.RemoveAt(0);
            if (row)
            {
                row.DestroyRow(true);
            }
        }
    }

    bool CanSpawnMore()
    {
        Level level = CurrentLevel;
        // No level, or a length of 0 or less, means an endless road. Otherwise row IDs stop at
        // Length + RowsAfterLevelEnd - 1; for example, 100 and 8 give rows 0 to 107.
        return !level || level.Length <= 0 || nextID < level.Length + RowsAfterLevelEnd;
    }

    void SpawnRow()
    {
        Level level = CurrentLevel;
        bool levelEnded = level && level.Length > 0 && nextID >= level.Length;
        // A row is free of barriers after the level's end, in the start zone, in the zone just
        // after a turn, or when Generator refuses barriers before or after it.
        bool free = levelEnded || nextID < FreeRowsAtStart
            || SpawnedRowsInADirection < Generator.NoBarriersZoneAfterDirectionChange
            || !Generator.CanBeBarriersGeneratedAfter() || !Generator.CanBeBarriersGeneratedBefore();

        // Generator is advanced for every row, free or not. For a free row its current barriers
        // are then cleared.
        Generator.BarriersGenerate(free);
        if (free)
        {
            Generator.ClearCurrentBarriers();
        }

        // the tutorial's player cannot steer but where the tutorial shows it: only the level's own blocks stand in its way
        bool noRandomBarriers = level && level.IsTutorialLevel && GameController.Instance.CanTutorialBeShown;

        PlatformsRow row = NewRow(nextPos, dirChanger.DirRotation, nextID, ColsInARow, dirChanger.CurrentDirection);
        // The newest generated row, one cell code per column. It must have at least ColsInARow
        // entries.
        int[] cells = Generator.lastRows[0];
        BlockPlatformsRow blockRow = Generator.CurrentBlockPlatformRow;
        for (int col = 0; col < ColsInARow; col++)
        {
            BlockPlatformDescriptor descriptor = null;
            // Block-platform cells take the current block row's descriptor for the same column,
            // when the block row is that wide.
            if (cells[col] == Generator.PLATFORM_BLOCK_INDEX && blockRow != null && col < blockRow.Count)
            {
                descriptor = blockRow[col];
            }
            // In the tutorial, codes 1 to 3 (barrier heights) become 0, which gives a plain
            // platform; every other code is kept.
            int cell = noRandomBarriers && cells[col] > 0 && cells[col] <= 3 ? 0 : cells[col];
            row.Platforms[col] = SpawnPlatform(row, col, cell, descriptor);
        }

        if (lastRow)
        {
            lastRow.nextRow = row;
            row.prevRow = lastRow;
            // The previous row is flagged NoTiledMove whenever the column count or rotation
            // changes between it and this row.
            if (lastRow.ColsCount != row.ColsCount || lastRow.transform.rotation != row.transform.rotation)
            {
                lastRow.NoTiledMove = true;
            }
            LinkHoles(lastRow, row);
        }

        rows.Add(row);
        lastRow = row;
        nextID++;
        SpawnedRowsInADirection++;
        // Advances one spacing along the current direction; a turn later overwrites this position.
        nextPos += dirChanger.Direction * platformsDistance;

        // Right after a turn, the new road's first rows are linked to the old road's last rows.
        if (sideRowsLeft > 0)
        {
            AssignSideRows(row);
        }

        if (dirChanger.HasSecondSide && !free && SpawnedRowsInADirection > ColsCountChangeOffset)
        {
            SpawnSecondSideRow(row);
        }

        // The finish goes on the level's last row, ID Length - 1.
        if (level && level.Length > 0 && row.ID == level.Length - 1 && FinishPrefab)
        {
            SpawnFinish(row);
        }

        BlockConfig block = Generator.CurrentBlockConfig;
        // A turn named by the level block takes priority when its last row has just been spawned.
        // A new column count of 0 keeps the current width, and any count is clamped, for example 6
        // becomes 4.
        if (level && !levelEnded && Generator.IsLastBlockRow && block && !block.IgnoreDirChange
            && block.blockDirChange != null && block.blockDirChange.DirChangerNewDir != Directions.None)
        {
            int cols = block.blockDirChange.DirChangeNewColsCount > 0 ? block.blockDirChange.DirChangeNewColsCount : ColsInARow;
            ChangeDirection(block.blockDirChange.DirChangerNewDir, Mathf.Clamp(cols, 2, MaxColsInARow));
        }
        else if (Generator.directionChangeDistance < DirectionChanger.MaxDirChangeDist && SpawnedRowsInADirection >= Generator.directionChangeDistance)
        {
            // Otherwise the road turns once SpawnedRowsInADirection reaches
            // directionChangeDistance, if that distance is below MaxDirChangeDist. None keeps the
            // direction already picked by the last SetNewDirection.
            ChangeDirection(Directions.None, ColsInARow);
        }
    }

    /// <summary>
    /// Takes a pooled row and resets every link and flag, since a reused row may carry old values.
    /// The collider spans one spacing along the road and cols spacings across, with its top at the
    /// row origin; for example, 3 columns × 2.2 give a width of 6.6.
    /// </summary>
    PlatformsRow NewRow(Vector3 pos, Quaternion rot, int id, int cols, Directions rowDirection)
    {
        PlatformsRow row = ObjectsPool.Spawn(RowPrefab.gameObject, pos, rot).GetComponent<PlatformsRow>();
        row.transform.SetParent(Container.transform, true);
        row.transform.localScale = Vector3.one;
        row.ID = id;
        // A row's local x axis is its forward direction; columns lie along its local z.
        row.Direction = rot * Vector3.right;
        row.RowDirection = rowDirection;
        row.ColsCount = cols;
        row.CameraOffset = cameraOffset;
        row.Platforms = new PlatformBase[cols];
        row.nextRow = row.prevRow = row.LeftRow = row.RightRow = null;
        row.ChangeRowCol = 0;
        row.NoTiledMove = false;
        row.collide.enabled = true;
        row.collide.center = new Vector3(0f, -platformHeight / 2f, 0f);
        row.collide.size = new Vector3(platformsDistance, platformHeight, cols * platformsDistance);
        return row;
    }

    /// <summary>
    /// Chooses the prefab and extras from the descriptor if one is given, otherwise from the cell
    /// code. A barrier that would use the plain prefab is switched to BarrierPrefab, while a prefab
    /// named by a descriptor is kept.
    /// </summary>
    PlatformBase SpawnPlatform(PlatformsRow row, int col, int cell, BlockPlatformDescriptor descriptor)
    {
        PlatformBase prefab = PlatformPrefab;
        int barrier = 0;
        bool crystal = false;

        if (descriptor != null)
        {
            if (descriptor.prefab)
            {
                prefab = descriptor.prefab;
            }
            barrier = descriptor.BarrierHeight;
            crystal = descriptor.SpawnCrystal;
        }
        else if (cell >= 1 && cell <= 3)
        {
            barrier = cell;
        }
        else if (cell == MovingBarrierBlock.MOVING_LEFTRIGHT_CODE || cell == MovingForwardBlock.MOVING_FORWARD_CODE)
        {
            // Moving-barrier codes get a one-unit barrier.
            barrier = 1;
        }
        else if (cell == Block.COIN_CODE || (cell > BounceBlock.BOUNCE_COIN && cell < BounceBlock.BOUNCE_COIN + 100))
        {
            crystal = true;
        }
        else if (cell == BounceBlock.BOUNCE_ENTRANCE_CODE && JumpPrefab)
        {
            prefab = JumpPrefab;
        }

        if (barrier > 0 && prefab == PlatformPrefab)
        {
            prefab = BarrierPrefab;
        }

        PlatformBase platform = PlacePlatform(row, col, prefab);
        if (platform.IsBarrier)
        {
            var box = platform.PlatfromCollider as BoxCollider;
            if (box)
            {
                // The barrier collider reaches from the platform bottom up to barrier units above
                // the top. With height 2 and the defaults: top 2.2, bottom -0.3, centre 0.95, size
                // 2.5.
                float top = platformTop + Mathf.Max(barrier, 1) * barrierUnitHeight;
                float bottom = platformTop - platformHeight;
                box.center = new Vector3(0f, (top + bottom) / 2f, 0f);
                box.size = new Vector3(box.size.x, top - bottom, box.size.z);
            }
        }

        if (descriptor != null)
        {
            platform.RestictPlayerMove = descriptor.RestictPlayerMove;
            var accelerator = platform as PlatformAccelerator;
            // An acceleration of 0 leaves the prefab's own value.
            if (accelerator && descriptor.Acceleration != 0f)
            {
                accelerator.Acceleration = descriptor.Acceleration;
            }
        }

        if (crystal && CrystalPrefab)
        {
            // The crystal floats PlayerHeight above its column's centre and is parented to the
            // row, so it goes away with the row.
            Vector3 at = new Vector3(0f, PlayerHeight, ColZ(col, row.ColsCount));
            Crystal item = ObjectsPool.Spawn(CrystalPrefab.gameObject, row.transform.TransformPoint(at), row.transform.rotation).GetComponent<Crystal>();
            item.transform.SetParent(row.transform, true);
            // The first CrystalsCountPerLevel crystals get bits 1, 2, 4 and so on; later crystals
            // get 0.
            item.Position = crystalsSpawned < SkinsManager.CrystalsCountPerLevel ? 1u << crystalsSpawned : 0u;
            crystalsSpawned++;
            row.Extras.Add(item.gameObject);
        }

        return platform;
    }

    PlatformBase PlacePlatform(PlatformsRow row, int col, PlatformBase prefab)
    {
        Vector3 local = new Vector3(0f, 0f, ColZ(col, row.ColsCount));
        PlatformBase platform = ObjectsPool.Spawn(prefab.gameObject, row.transform.TransformPoint(local), row.transform.rotation).GetComponent<PlatformBase>();
        // Parented without keeping world position, then placed by local position and rotation, so
        // the platform follows the row exactly. OnSpawned runs only after parenting.
        platform.transform.SetParent(row.transform, false);
        platform.transform.localPosition = local;
        platform.transform.localRotation = Quaternion.identity;
        platform.OnSpawned(row);
        if (dev_disablecolliders && platform.PlatfromCollider)
        {
            platform.PlatfromCollider.enabled = false;
        }
        return platform;
    }

    float ColZ(int col, int cols)
    {
        // Centres the columns on the row: with a spacing of 2.2, 3 columns sit at -2.2, 0 and 2.2,
        // and 4 columns at -3.3, -1.1, 1.1 and 3.3.
        return (col - (cols - 1) / 2f) * platformsDistance;
    }

    void LinkHoles(PlatformsRow prev, PlatformsRow row)
    {
        // Each hole in the previous row points to the platform in the same column of the new row,
        // or null if the new row is narrower.
        for (int col = 0; col < prev.ColsCount; col++)
        {
            var hole = prev.Platforms[col] as PlatformEmpty;
            if (hole)
            {
                hole.NextPlatform = col < row.ColsCount ? row.Platforms[col] : null;
            }
        }
    }

    void SpawnFinish(PlatformsRow row)
    {
        // Places the finish half a spacing forward at player height, at the row's far edge. Its
        // collider is widened to cover all columns.
        Vector3 at = new Vector3(platformsDistance / 2f, PlayerHeight, 0f);
        LevelFinish finish = ObjectsPool.Spawn(FinishPrefab.gameObject, row.transform.TransformPoint(at), row.transform.rotation).GetComponent<LevelFinish>();
        finish.transform.SetParent(row.transform, true);
        var box = finish.GetComponent<BoxCollider>();
        if (box)
        {
            box.size = new Vector3(box.size.x, box.size.y, row.ColsCount * platformsDistance);
        }
        row.Extras.Add(finish.gameObject);
    }

    // The road turns after lastRow: DirectionChanger places the next road (and its trigger), this places its rows.
    void ChangeDirection(Directions forceDir, int newCols)
    {
        if (forceDir != Directions.None)
        {
            // Only a block-forced turn picks its direction here; otherwise the direction chosen
            // earlier is used.
            dirChanger.SetNewDirection(newCols, forceDir);
        }

        // Read before GetNewDirection is called.
        bool flatTurn = dirChanger.IsNextDirIncline;
        Vector3 pos = lastRow.transform.position;
        // pos starts at the last row and comes back as the start of the new road, which becomes
        // nextPos below.
        dirChanger.GetNewDirection(ref pos);

        lastRow.NoTiledMove = true;

        turnRows.Clear();
        PlatformsRow row = lastRow;
        // Collects up to ColsInARow rows ending at lastRow, oldest first; for example, rows 40, 41
        // and 42 for 3 columns.
        for (int i = 0; i < ColsInARow && row; i++)
        {
            turnRows.Insert(0, row);
            row = row.prevRow;
        }

        if (flatTurn)
        {
            // a turn on the same plane: the corner is the last rows' square; each lane turns on its diagonal platform
            for (int k = 0; k < turnRows.Count; k++)
            {
                // Row k turns on column k, or on the mirrored column for a left turn. For example,
                // with 3 rows turning left, the rows use columns 2, 1 and 0.
                int col = dirChanger.IsLeft ? turnRows.Count - 1 - k : k;
                PlatformBase platform = col < turnRows[k].ColsCount ? turnRows[k].Platforms[col] : null;
                if (platform)
                {
                    platform.TriggerPlayerChangeDir = true;
                    platform.PlayerChangeRot = dirChanger.DirRotation;
                    platform.PlayerChangeDir = dirChanger.Direction;
                }
            }
        }

        sideRowsType = dirChanger.SideRowsAssignType;
        // The count only applies when a side-row type is set; any count then also causes a dead
        // end to be spawned.
        sideRowsLeft = sideRowsType != AssignSideRowsType.None ? dirChanger.SideRowsAssignCount : 0;
        sideRowsOnLeft = dirChanger.SideRowsAssignSideLeft;
        if (sideRowsLeft > 0)
        {
            SpawnDeadEnd(lastRow);
        }

        // The lamp is moved under BackgroundsContainer and forgotten, so it is not tracked as part
        // of this turn.
        if (dirChanger.lastSpawnedLamp)
        {
            dirChanger.lastSpawnedLamp.transform.SetParent(BackgroundsContainer, true);
            dirChanger.lastSpawnedLamp = null;
        }

        ColsInARow = newCols;
        Generator.ColsInARow = newCols;
        nextPos = pos;
        cameraOffset = dirChanger.CameraOffset;
        SpawnedRowsInADirection = 0;
        lastSecondRow = null;
        Generator.DirectionChanged();

        // The next turn's direction and second side are picked in advance, for the road just
        // started.
        dirChanger.SetNewDirection(ColsInARow);
        dirChanger.GenerateSecondSide(ColsInARow);
    }

    // The old road of a dangerous turn ends in holes: the player had to leave it for the side road.
    void SpawnDeadEnd(PlatformsRow last)
    {
        // Adds one row of holes past the last row, using EmptyPrefab if set. It shares the last
        // row's ID, so Update trims both together, and it stays outside the nextRow chain while
        // lastRow is unchanged.
        PlatformsRow end = NewRow(last.transform.position + last.Direction * platformsDistance, last.transform.rotation, last.ID, last.ColsCount, last.RowDirection);
        end.CameraOffset = last.CameraOffset;
        for (int col = 0; col < end.ColsCount; col++)
        {
            end.Platforms[col] = PlacePlatform(end, col, EmptyPrefab ? EmptyPrefab : PlatformPrefab);
        }
        end.NoTiledMove = true;
        end.StartRisePlatforms(0);
        rows.Add(end);
    }

    // The first rows of the new road lie beside the old one's last rows: swiping past the edge there leads onto them.
    void AssignSideRows(PlatformsRow row)
    {
        // OnlyFirst links every turn row to the first new row and ends the side linking.
        if (sideRowsType == AssignSideRowsType.OnlyFirst)
        {
            foreach (var old in turnRows)
            {
                LinkSide(old, row, sideRowsOnLeft);
            }
            sideRowsLeft = 0;
            return;
        }

        PlatformsRow beside = null;
        // Otherwise the new row is linked to the turn row within half a spacing of it along the
        // old direction, for example closer than 1.1 for a spacing of 2.2. If none matches there
        // is no link, but the count still drops.
        float best = platformsDistance / 2f;
        foreach (var old in turnRows)
        {
            float along = Mathf.Abs(Vector3.Dot(row.transform.position - old.transform.position, old.Direction));
            if (along < best)
            {
                best = along;
                beside = old;
            }
        }
        if (beside)
        {
            LinkSide(beside, row, sideRowsOnLeft);
        }
        sideRowsLeft--;
    }

    void LinkSide(PlatformsRow from, PlatformsRow to, bool left)
    {
        if (left)
        {
            from.LeftRow = to;
        }
        else
        {
            from.RightRow = to;
        }

        // The edge column is the last one for a left link and column 0 for a right link.
        // ChangeRowCol gets the target column nearest to it in world space, and on ties the lower
        // column wins.
        int edge = left ? from.ColsCount - 1 : 0;
        Vector3 edgePos = from.transform.TransformPoint(new Vector3(0f, 0f, ColZ(edge, from.ColsCount)));
        int nearest = 0;
        float best = float.MaxValue;
        for (int col = 0; col < to.ColsCount; col++)
        {
            float dist = (to.transform.TransformPoint(new Vector3(0f, 0f, ColZ(col, to.ColsCount))) - edgePos).sqrMagnitude;
            if (dist < best)
            {
                best = dist;
                nearest = col;
            }
        }
        from.ChangeRowCol = nearest;
    }

    // A second road along this one (DirectionChanger's second side), reached by swiping past the edge.
    void SpawnSecondSideRow(PlatformsRow main)
    {
        // A parallel row of plain platforms with the main row's ID, offset and rotated by
        // DirectionChanger. It is linked sideways both ways and chained only to a second-side row
        // with the preceding ID.
        Quaternion rot = dirChanger.SecondSideRotation;
        Vector3 pos = main.transform.position + rot * dirChanger.SecondSideOffset;
        PlatformsRow side = NewRow(pos, rot, main.ID, main.ColsCount, DirectionOf(rot));
        for (int col = 0; col < side.ColsCount; col++)
        {
            side.Platforms[col] = SpawnPlatform(side, col, 0, null);
        }

        bool left = dirChanger.SecondSideLeft;
        LinkSide(main, side, left);
        LinkSide(side, main, !left);

        if (lastSecondRow && lastSecondRow.ID == main.ID - 1)
        {
            lastSecondRow.nextRow = side;
            side.prevRow = lastSecondRow;
        }
        lastSecondRow = side;
        rows.Add(side);
    }

    static Directions DirectionOf(Quaternion rot)
    {
        // Finds the table rotation that Quaternion == matches; if none does, it returns
        // Directions.None.
        for (int i = 0; i < eulersTable.Length; i++)
        {
            if (Quaternion.Euler(eulersTable[i]) == rot)
            {
                return directionsTable[i];
            }
        }
        return Directions.None;
    }
}
