/*
 * Builds the obstacle layout one row at a time for a grid of `ColsInARow` columns, keeping the
 * last ten rows in `lastRows`, where row 0 is the newest. `Awake` sizes the per-column arrays and
 * builds weighted randomizers, and `Init` must run before generation to reset per-run state. Each
 * `BarriersGenerate` call first runs `prepare`, which shifts the history and continues any running
 * barrier sequence, old-style `Block` or `BlockConfig` into the new row. It then may start a new
 * block and finally places random barrier sequences in free columns, subject to gap, dead-end and
 * turn-space checks. `DirectionChanged`, `ClearCurrentBarriers` and `OnScoreChange` are called
 * from outside to cut running sequences or refilter configs by score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Generator : MonoBehaviour
{
    /// <summary>
    /// `checkFreeSpaceForTurn` reads rows 1 to `FreeRowsForTurnCount`, so that setting must stay
    /// below this depth.
    /// </summary>
    private const int nLastRows = 10;

    /// <summary>
    /// This value is written into `lastRows` for every cell covered by a `BlockConfig` row. It is
    /// nonzero, so `isPassable` treats it as blocked, and it is negative, so the `&gt; 0` checks in
    /// `BarriersGenerate` do not match it.
    /// </summary>
    public static int PLATFORM_BLOCK_INDEX = -228;

    public Spawner spawner;

    [NonSerialized]
    public int ColsInARow;

    [NonSerialized]
    public int directionChangeDistance;

    public int NoBarriersZoneBeforeDirectionChange = 6;

    public int NoBarriersZoneAfterDirectionChange = 1;

    public int barrierMinGap;

    /// <summary>
    /// Each entry is a comma-separated sequence of barrier codes. A new sequence starts at its last
    /// element and counts down one element per row. For example, "1,2,3,2,1" emits indices 4, 3, 2,
    /// 1 and 0 over five rows, then ends.
    /// </summary>
    public string[] barriersConfig = new string[]{
        "1",
        "1,1",
        "1,2",
        "1,2,2,1",
        "1,2,1",
        "1,2,3,2,1",
        "1,3,2,2,1",
        "1,2,2,3,2,2,1"
    };

    [Space(5)]
    public bool EnableOldBlocks = true;
    public bool EnableNewBlocks = true;
    public bool EnabledStandartGeneration = true;

    public float FreeRowsForTurnSpeedStep;

    public int FreeRowsForTurnCount;

    public float BarrierProbability;

    public int BarrierCheckDepthInc;

    public int BeforeBlockEmptyGap;

    public int AfterBlockEmptyGap;

    public int BlockUpdateRate = 5;

    [NonSerialized]
    public Block[] Blocks;
    public BlockConfig[] BlockConfigs;
    public BlockConfig[] BeginningBlockConfigs;

    private int[][] barriers;
    /// <summary>
    /// Per column, this is the position in the running sequence; `currentBarriers` holds that
    /// sequence's index in `barriers`, or -1 when none is running.
    /// </summary>
    private int[] currentBarriersIndex;
    private int[] currentBarriers;

    private Block[] currentBlocks;

    /// <summary>
    /// Per column, this is the next row of `currentBlocks[i]` to emit, so `prepare` continues a
    /// block from row 1 after `tryGenerateBlock` writes row 0.
    /// </summary>
    private int[] currentBlocksIndex;

    /// <summary>
    /// Incremented each time the placement loop visits a column. Once it exceeds
    /// `directionChangeDistance` / 4, the column is forced to receive a barrier.
    /// </summary>
    private int[] rowsSinceLastBarrier;

    private int generatedInTheSameCol;
    private int lastGeneratedColIndex;

    private bool canGenerateBlock;

    /// <summary>
    /// `sum[i]` counts blocked cells of column i in rows 1 to `barrierMinGap`, and any nonzero
    /// value bars a new barrier there. `sumRow` counts blocked cells in the newest row.
    /// </summary>
    private int[] sum;
    private int sumRow;

    private BlockConfig currentBlockConfig;

    [NonSerialized]
    public BlockConfig NextBlockConfig;
    
    [Space(5)]
    public float OldBlocksWeight;
    public float NewBlocksWeight;
    public float StandartGenWeight;
    public float BeginningGenWeight;
    
    [Space(5)]
    public BlockConfig ForceGenerateBlock;

    public BlockConfig CurrentBlockConfig 
    {
        get
        {
            return currentBlockConfig;
        }
    }

    [NonSerialized]
    public BlockPlatformsRow CurrentBlockPlatformRow;

    [NonSerialized]
    public int[][] lastRows;

    [NonSerialized]
    public string[][] debugMessages;

    private int EmptyRowsLeft;

    private int EmptyRowsGeneratedInARow;

    public bool BecnchmarkMode;

    /// <summary>
    /// Keys are generation modes: 1 is standard barriers, 2 is old-style `Block`, 3 is
    /// `BlockConfigs`, and 4 is `BeginningBlockConfigs`, which is added only on a direction change.
    /// </summary>
    private WeightedRandomizer<int> genRandomizer;
    /// <summary>
    /// Indexed by `ColsInARow` - 2, so entry 0 serves a width of two columns.
    /// </summary>
    private WeightedRandomizer<BlockConfig>[] blockConfigRandomizers;
    private WeightedRandomizer<Block> blocksRandomizer;
    private WeightedRandomizer<BlockConfig>[] beginningBlocksRandomizer;

    private bool _isAwake;

    private bool beginningBlockFlag;

    private bool isDirBeginning;

    private int blockConfigRowIndex;


    private Level lvl;
    private int curLvlBlockIndex;

    public bool IsPrelastBlock;

    [NonSerialized]
    public bool IsLastBlockRow;

    /// <summary>
    /// Keys are collected here first because removing from a Dictionary while enumerating its
    /// `Keys` throws an `InvalidOperationException`.
    /// </summary>
    List<BlockConfig> keysToRemove = new List<BlockConfig>(10);

    void Awake()
    {
        // `Init` calls `Awake` directly, so this flag keeps the setup from running twice whichever
        // call comes first.
        if (_isAwake)
            return;

        _isAwake = true;

        initBlocks();
        initBarriers();

        // Every per-column array is sized for the widest row; only the first `ColsInARow` slots
        // are used in a given row.
        int l = spawner.MaxColsInARow;

        currentBarriersIndex = new int[l];
        currentBarriers = new int[l];
        currentBlocks = new Block[l];
        currentBlocksIndex = new int[l];
        sum = new int[l];
        rowsSinceLastBarrier = new int[l];

        lastRows = new int[nLastRows][];
        debugMessages = new string[nLastRows][];
        for (int i = 0; i < nLastRows; ++i)
        {
            lastRows[i] = new int[l];
            debugMessages[i] = new string[l];
        }

        // Only enabled modes get a key, so disabled modes can never be drawn.
        Dictionary<int, float> genW = new Dictionary<int, float>();

        if (EnabledStandartGeneration)
            genW.Add(1, StandartGenWeight);
        if (EnableOldBlocks)
            genW.Add(2, OldBlocksWeight);
        if (EnableNewBlocks)
            genW.Add(3, NewBlocksWeight);


        genRandomizer = WeightedRandomizer.From(genW);

    }



    /// <summary>
    /// For each width index i, where the width is i + 2 columns, this keeps configs that have a
    /// platform set for that width and no positive `StartScore`. Entries with a later start are
    /// added by `UpdateBlockConfigsToScore`.
    /// </summary>
    private void fillBlockConfigRandomizer(WeightedRandomizer<BlockConfig>[] randomizer, BlockConfig[] blocks)
    {
        for (int i = 0; i <= GameController.Instance.Spawn.MaxColsInARow - 2; i++)
        {
            Dictionary<BlockConfig, float> result = new Dictionary<BlockConfig, float>();

            foreach (var bl in blocks)
            {
                if (bl != null && !bl.platforms[i].isDisabled && bl.StartScore <= 0)
                {
                    result.Add(bl, bl.Probability);
                }
            }

            randomizer[i] = WeightedRandomizer.From(result);
        }
    }


    private void initBlocks()
    {
        // These arrays hold three entries, so the loops indexing them by width stay in range only
        // while `MaxColsInARow` is at most 4.
        blockConfigRandomizers = new WeightedRandomizer<BlockConfig>[3];
        beginningBlocksRandomizer = new WeightedRandomizer<BlockConfig>[3];

        fillBlockConfigRandomizer(blockConfigRandomizers, BlockConfigs);
        fillBlockConfigRandomizer(beginningBlocksRandomizer, BeginningBlockConfigs);

        Blocks = transform.parent.GetComponentsInChildren<Block>();

        Dictionary<Block, float> bl = new Dictionary<Block, float>();

        foreach (var block in Blocks)
        {
            bl.Add(block, block.Probability);
        }

        blocksRandomizer = WeightedRandomizer.From(bl);
    }

    private void initBarriers()
    {
        barriers = new int[barriersConfig.Length][];

        string[] segments;
        for (int i = 0; i < barriersConfig.Length; ++i)
        {
            segments = barriersConfig[i].Split(',');
            barriers[i] = new int[segments.Length];
            for (int j = 0; j < segments.Length; ++j)
            {
                // A segment that fails to parse is stored as 0, which `isPassable` treats as an
                // empty cell.
                int.TryParse(segments[j], out barriers[i][j]);
            }
        }
    }



    /// <summary>
    /// Resets all per-run state. `OnScoreChange(0)` leaves only configs whose window includes score
    /// 0, and mode 4 is removed so that beginning blocks appear only after `DirectionChanged`.
    /// </summary>
    public void Init()
    {
        Awake();

        for (int i = 0; i < currentBarriersIndex.Length; ++i)
        {
            currentBarriersIndex[i] = 0;
            currentBarriers[i] = 0;
            currentBlocks[i] = null;
            currentBlocksIndex[i] = 0;
            sum[i] = 0;
            rowsSinceLastBarrier[i] = 0;
        }

        for (int i = 0; i < nLastRows; ++i)
        {
            for (int j = 0; j < currentBarriersIndex.Length; j++)
            {
                lastRows[i][j] = 0;
                debugMessages[i][j] = string.Empty;
            }
        }

        OnScoreChange(0);

        // The inspector value of `barrierMinGap` is replaced on every `Init` by the stored
        // "spawn_min_gap" entry, cast to int.
        barrierMinGap = (int)SettingsStorage._["spawn_min_gap"];
        generatedInTheSameCol = 0;
        lastGeneratedColIndex = -1;

        CurrentBlockPlatformRow = null;
        currentBlockConfig = null;
        blockConfigRowIndex = -1;
        EmptyRowsGeneratedInARow = 0;
        EmptyRowsLeft = 0;
        sumRow = 0;
        beginningBlockFlag = false;
        isDirBeginning = false;

        if (genRandomizer._weights.ContainsKey(4))
        {
            genRandomizer._weights.Remove(4);
        }

        lvl = spawner.CurrentLevel;
        curLvlBlockIndex = 0;
        
    }

    /// <summary>
    /// Ends every column's block and barrier sequence. Mode 4 is offered only when the previous
    /// change did not already produce a beginning block and the next direction is not dangerous;
    /// otherwise the flag is reset. As a result, two direction changes in a row never both get a
    /// beginning block.
    /// </summary>
    public void DirectionChanged()
    {
        for (int i = 0; i < currentBlocks.Length; i++)
        {
            currentBlocks[i] = null;
            currentBarriers[i] = -1;
        }
        isDirBeginning = true;
        if (!beginningBlockFlag && !spawner.dirChanger.IsNextDirDangerous)
        {
            if (!genRandomizer._weights.ContainsKey(4))
            {
                genRandomizer._weights.Add(4, BeginningGenWeight);
            }
        }
        else
            beginningBlockFlag = false;
    }

    /// <summary>
    /// Empties the newest row and ends all barrier sequences. `IsLastBlockRow` is also cleared, and
    /// the empty-row streak restarts.
    /// </summary>
    public void ClearCurrentBarriers()
    {
        for (int i = 0; i < lastRows[0].Length; ++i)
        {
            lastRows[0][i] = 0;
            currentBarriers[i] = -1;
        }

        EmptyRowsGeneratedInARow = 0;

        IsLastBlockRow = false;
    }

    public bool CanBeBarriersGeneratedAfter()
    {
        if (spawner.CurrentLevel)
        {
            return true;
        }
        else
            return spawner.SpawnedRowsInADirection > spawner.ColsCountChangeOffset;
    }

    /// <summary>
    /// For example, with `ColsInARow` 4, `directionChangeDistance` 30, an incline next, a
    /// before-zone of 6, no danger and height 1, the limit is 30 - (4 + 6) = 20. Without an
    /// incline, the column terms reduce to 1, so the limit is 29.
    /// </summary>
    public bool CanBeBarriersGeneratedBefore(int blockHeight = 1)
    {
        if (spawner.CurrentLevel)
        {
            return true;
        }
        else
            return spawner.SpawnedRowsInADirection < directionChangeDistance - (ColsInARow + (spawner.dirChanger.IsNextDirIncline ? NoBarriersZoneBeforeDirectionChange : -ColsInARow + 1) + (spawner.dirChanger.IsNextDirDangerous ? 2 : 0) + blockHeight - 1);
    }

    private void tryGenerateBlock()
    {
        // The mode is drawn before the early returns, and mode 4 is removed right after the first
        // draw, so a beginning block gets a single chance per direction change.
        int blockMod = genRandomizer.TakeOne();

        if (isDirBeginning)
        {
            genRandomizer._weights.Remove(4);
            isDirBeginning = false;
        }


        Block bl = null;

        // Only one block runs at a time. `prepare` clears `canGenerateBlock` while an old-style
        // block is still emitting rows.
        if (!canGenerateBlock || currentBlockConfig != null)
            return;

        if (blockMod == 2 && EnableOldBlocks)
        {
            bl = getBlock();
        }

        if (bl != null)
        {
            if (!CanBeBarriersGeneratedAfter() || !CanBeBarriersGeneratedBefore(bl.Height))
                return;

            // Row 0 of the block goes into the newest row, and `currentBlocksIndex` of 1 lets
            // `prepare` emit the remaining rows.
            for (int i = 0; i < ColsInARow; i++)
            {
                lastRows[0][i] = bl[0][i];
                debugMessages[0][i] = bl.ToString();

                if (!isPassable(lastRows[0][i]))
                    sumRow++;

                if (lastRows[0][i] > 0)
                    currentBarriersIndex[i] = -1;

                currentBlocksIndex[i] = 1;
                currentBlocks[i] = bl;
            }
        }
        else if (currentBlockConfig == null)
        {
            BlockConfig bc = null;

            if (EnableNewBlocks)
            {
                if (blockMod == 3)
                    bc = getBlockConfig(blockConfigRandomizers);
                else if (blockMod == 4)
                    bc = getBlockConfig(beginningBlocksRandomizer);
            }

            if (bc != null)
            {
                // A config without platforms for the current width is never started.
                if (bc.platforms[ColsInARow - 2].isDisabled)
                    return;

                // The empty gap before the block is reduced by the empty rows already produced.
                // For example, a gap of 3 after 1 empty row gives 2: this row and one more stay
                // empty, and the config starts on the third row.
                int curEmptyGap = BeforeBlockEmptyGap - EmptyRowsGeneratedInARow;
                if (curEmptyGap < 0)
                    curEmptyGap = 0;

                // The config's height plus its gap must fit before the direction change.
                if (!CanBeBarriersGeneratedAfter() || !CanBeBarriersGeneratedBefore(bc.GetHeight(ColsInARow - 2) + curEmptyGap) )
                    return;

                if (blockMod == 4)
                    beginningBlockFlag = true;

                currentBlockConfig = bc;

                

                // With a level, this reads the entry after the current one before
                // `curLvlBlockIndex` is advanced.
                if (lvl && curLvlBlockIndex < lvl.Blocks.Length - 1)
                {
                    NextBlockConfig = lvl.Blocks[curLvlBlockIndex + 1];
                }
                else
                    NextBlockConfig = null;

                // A previous config that finished in `prepare` leaves this index at -1; any other
                // value is logged.
                if (blockConfigRowIndex != -1)
                    Debug.LogError("Block " + currentBlockConfig + " not ended " + blockConfigRowIndex);

                blockConfigRowIndex = 0;

                // With no gap, the config's first row is emitted in this same call.
                if (curEmptyGap <= 0)
                {
                    CurrentBlockPlatformRow = currentBlockConfig[ColsInARow - 2][blockConfigRowIndex];
                    blockConfigRowIndex++;
                }
                else
                    EmptyRowsLeft = curEmptyGap - 1;

                for (int i = 0; i < ColsInARow; i++)
                {
                    // Adding a full row to `sumRow` keeps the standard barrier loop from placing
                    // anything in this row.
                    lastRows[0][i] = curEmptyGap > 0 ? 0 : PLATFORM_BLOCK_INDEX;

                    debugMessages[0][i] = currentBlockConfig.name;
                    sum[i]++;
                    sumRow++;
                    currentBarriersIndex[i] = -1;
                }

                if (lvl)
                {
                    ++curLvlBlockIndex;
                }
            }
        }
    }

    /// <summary>
    /// `ForceGenerateBlock` overrides everything. With a level, configs are taken in order from
    /// `lvl.Blocks`, skipping one null entry that is not last, and null is returned past the end.
    /// `IsPrelastBlock` is true once the index reaches `Length` - 2.
    /// </summary>
    private BlockConfig getBlockConfig(WeightedRandomizer<BlockConfig>[] randomizer)
    {

        if (ForceGenerateBlock != null)
            return ForceGenerateBlock;

        if (lvl)
        {
            IsPrelastBlock = curLvlBlockIndex >= lvl.Blocks.Length - 2;
            if (curLvlBlockIndex >= lvl.Blocks.Length)
                return null;
            else if (lvl.Blocks[curLvlBlockIndex] == null && curLvlBlockIndex < lvl.Blocks.Length - 1)
                curLvlBlockIndex++;
            return lvl.Blocks[curLvlBlockIndex];
        }
        else
        {
            IsPrelastBlock = false;
        }

        // This guards the randomizer index; a width outside the table yields no config.
        if (ColsInARow -2 < 0 || ColsInARow - 2 >= randomizer.Length)
        {
            Debug.LogError(ColsInARow);
            return null;
        }

        return randomizer[ColsInARow - 2].TakeOne();
    }

    /// <summary>
    /// `Generate` runs before the width check, and a block needing more than `ColsInARow` columns
    /// is rejected with null.
    /// </summary>
    private Block getBlock()
    {
        Block bl = blocksRandomizer.TakeOne();

        bl.Generate(ColsInARow, FreeRowsForTurnCount);

        if (bl.MinColsWidth > ColsInARow)
            return null;

        return bl;
    }

    /// <summary>
    /// Advances any running config by one row, or ends it and schedules the after-gap. It then
    /// shifts the history down one row and fills the newest row, column by column. It also
    /// recomputes `sum` and `sumRow` for the placement checks.
    /// </summary>
    private void prepare()
    {
        sumRow = 0;
        canGenerateBlock = true;
        IsLastBlockRow = false;

        if (currentBlockConfig != null && EmptyRowsLeft <= 0)
        {
            if (blockConfigRowIndex < currentBlockConfig.GetHeight(ColsInARow - 2))
            {
                // `IsLastBlockRow` is true for the config's final row; for example, height 3 gives
                // the last index 2.
                IsLastBlockRow = blockConfigRowIndex == currentBlockConfig.GetHeight(ColsInARow - 2) - 1;
                CurrentBlockPlatformRow = currentBlockConfig[ColsInARow - 2][blockConfigRowIndex];
                blockConfigRowIndex++;
            }
            else
            {
                CurrentBlockPlatformRow = null;
                currentBlockConfig = null;
                blockConfigRowIndex = -1;
                // The after-gap is reduced by the empty rows already produced, and it applies only
                // when `AfterBlockEmptyGap` is positive.
                if (AfterBlockEmptyGap > 0)
                    EmptyRowsLeft = AfterBlockEmptyGap - EmptyRowsGeneratedInARow;
            }
        }

        for (int i = 0; i < ColsInARow; i++)
        {
            sum[i] = 0;

            // Rows are copied from the oldest slot downward, so row 0 is overwritten only after it
            // has been copied into row 1.
            for (int j = lastRows.GetLength(0) - 1; j > 0; --j)
            {
                lastRows[j][i] = lastRows[j - 1][i];

                if (j == 1)
                {
                    // Precedence for the new cell: an empty gap or nothing running gives 0, then
                    // an old-style block, then a config, then a barrier sequence.
                    if ((currentBarriers[i] == -1 && currentBlocks[i] == null && currentBlockConfig == null) || EmptyRowsLeft > 0)
                    {
                        lastRows[0][i] = 0;
                    }
                    else if (currentBlocks[i] != null)
                    {
                        if (currentBlocksIndex[i] < currentBlocks[i].Height)
                        {
                            canGenerateBlock = false;
                            int[] blockRow = currentBlocks[i][currentBlocksIndex[i]];
                            // Each column reads its own cell of the block row.
                            lastRows[0][i] = blockRow[i];
                            currentBlocksIndex[i]++;
                        }
                        else
                        {
                            lastRows[0][i] = 0;
                            currentBlocks[i] = null;
                        }
                    }
                    else if (currentBlockConfig != null)
                    {
                           if (blockConfigRowIndex <= currentBlockConfig.GetHeight(ColsInARow - 2))
                           { 
                               lastRows[0][i] = PLATFORM_BLOCK_INDEX;
                               if (CurrentBlockPlatformRow[i].prefab)
                               {
                                   debugMessages[0][i] = CurrentBlockPlatformRow[i].prefab.name;
                               }
                               else
                                   debugMessages[0][i] = "b";
                           }
                           else
                           {
                               lastRows[0][i] = 0;   
                           }
                    }
                    else
                    {
                        // The sequence counts down, and passing index 0 ends it with an empty
                        // cell.
                        currentBarriersIndex[i]--;
                        if (currentBarriersIndex[i] < 0)
                        {
                            currentBarriers[i] = -1;
                            lastRows[0][i] = 0;
                        }
                        else
                            lastRows[0][i] = barriers[currentBarriers[i]][currentBarriersIndex[i]];
                    }
                }

                // Only rows 1 to `barrierMinGap` count; for example, a gap of 2 checks rows 1 and
                // 2 of this column.
                if (j <= barrierMinGap && (!isPassable(lastRows[j][i])))
                    sum[i]++;
            }

            if (!isPassable(lastRows[0][i]))
                sumRow++;
        }
    }

    /// <summary>
    /// If some column has gone more than `directionChangeDistance` / 4 visits without a barrier,
    /// the start is set one column before it. The loop increments before use, so that column is
    /// visited first; for example, with 4 columns, column 0 gives a start of 3. Otherwise the start
    /// is random.
    /// </summary>
    private int getStartColIndex()
    {
        int startColIndex = -1;

        for (int i = 0; i < ColsInARow; ++i)
        {
            if (rowsSinceLastBarrier[i] > directionChangeDistance / 4)
            {
                startColIndex = i == 0 ? ColsInARow - 1 : i - 1;
                break;
            }
        }

        if (startColIndex == -1)
        {
            startColIndex = Randomizer.Range(0, ColsInARow);
        }

        return startColIndex;
    }

    public void BarriersGenerate(bool noBlocks = false)
    {
        for (int k = 0; k < ColsInARow; ++k)
            debugMessages[0][k] = string.Empty;

        // `prepare` must run first, because every check below reads the shifted history and the
        // recomputed `sum`.
        prepare();

        // In a gap row, `prepare` has already written zeros, and clearing `sum` together with the
        // early return keeps blocks and barriers out.
        if (EmptyRowsLeft > 0)
        {
            EmptyRowsLeft--;
            for(int k = 0; k < ColsInARow; k++)
                sum[k] = 0;
            EmptyRowsGeneratedInARow++;
            return;
        }

        // Benchmark mode only sets column 1 of the newest row to code 1.
        if (BecnchmarkMode)
        {
            lastRows[0][1] = 1;
            return;
        }

        if (!noBlocks)
            tryGenerateBlock();

        // The empty streak is measured after block placement. A placed barrier resets it again
        // below.
        if (sumRow == 0)
            EmptyRowsGeneratedInARow++;
        else
            EmptyRowsGeneratedInARow = 0;

        int col = getStartColIndex();

        // This is the most blocked cells allowed in a row: 4 columns allow 2, 3 columns allow 2,
        // and 5 columns allow 3.
        int l = ColsInARow > 3 ? ColsInARow - 2 : ColsInARow - 1;
        int i = 0;

        if (!EnabledStandartGeneration)
            return;

        // Each column is visited at most once, wrapping from the last column to 0. The loop stops
        // once the row holds the allowed number of blocked cells.
        while (i++ < ColsInARow && sumRow < l)
        {
            if ((col = col + 1) == ColsInARow)
            {
                col = 0;
            }

            rowsSinceLastBarrier[col]++;

            // Cells already holding a positive code are left as they are.
            if (lastRows[0][col] > 0)
                continue;

            float rnd = Randomizer.value;

            // A barrier within the last `barrierMinGap` rows bars the column. Otherwise a failed
            // random roll skips it, unless the column has waited too long.
            if (sum[col] > 0 || (rnd > BarrierProbability && (rowsSinceLastBarrier[col] < directionChangeDistance / 4)))
            {
                debugMessages[0][col] = sum[col] > 0 ? "1a " + sum[col] : "1b";
                continue;
            }

            generatedInTheSameCol = lastGeneratedColIndex == col ? generatedInTheSameCol + 1 : 0;

            // `i` has already been incremented, so a repeat of the last column used is allowed
            // only on the final visit.
            if (generatedInTheSameCol >= 1 && i < ColsInARow)
            {
                debugMessages[0][col] = generatedInTheSameCol >= 1 ? "2a" : "2b";
                continue;
            }

            // Checks whether row 1 around this column lacks any opening into the newest row.
            bool deadend = checkDeadend(1, col);

            if (deadend)
            {
                debugMessages[0][col] = "DE";
                continue;
            }

            bool isFreeSpaceForTurn = checkFreeSpaceForTurn(0, col);

            if (isFreeSpaceForTurn)
                continue;

            lastGeneratedColIndex = col;
            // A random sequence starts at its last element, and `prepare` counts it down in later
            // rows.
            int barrierIndex = Randomizer.Range(0, barriers.Length);
            currentBarriers[col] = barrierIndex;
            currentBarriersIndex[col] = barriers[barrierIndex].Length - 1;                              
            lastRows[0][col] = barriers[barrierIndex][currentBarriersIndex[col]];
            sumRow++;
            EmptyRowsGeneratedInARow = 0;
            sum[col]++;
            rowsSinceLastBarrier[col] = 0;

            debugMessages[0][col] = "_" + sumRow;

            if (sumRow == ColsInARow)
                Debug.LogError("sumrow == cols " + sumRow);
        }

    }

    private bool isPassable(int value)
    {
        // Empty cells are 0 or `Block.EMPTY_CODE`; every other code, including
        // `PLATFORM_BLOCK_INDEX`, counts as blocked.
        return value == 0 || value == Block.EMPTY_CODE;
    }

    /// <summary>
    /// Walks left, then right, from `colIndex` along `rowIndex` through passable cells, stopping at
    /// the first blocked one. It returns false as soon as such a cell has a passable cell in the
    /// newer row `rowIndex` - 1. The column itself is not examined.
    /// </summary>
    private bool checkDeadend(int rowIndex, int colIndex)
    {
        bool isDeadEnd = true;
        for (int i = colIndex - 1; i >= 0; --i)
        {
            if (!isPassable(lastRows[rowIndex][i])) 
                break;

            if (isPassable(lastRows[rowIndex - 1][i]))
            {
                isDeadEnd = false;
                break;
            }
        }

        if (isDeadEnd)
        {
            for (int i = colIndex + 1; i < ColsInARow; ++i)
            {
                if (!isPassable(lastRows[rowIndex][i])) 
                    break;

                if (isPassable(lastRows[rowIndex - 1][i]))
                {
                    isDeadEnd = false;
                    break;
                }
            }
        }

        return isDeadEnd;
    }

    /// <summary>
    /// In the default mode, both neighbours must be blocked or lie outside the grid. In strict
    /// mode, at least one in-range neighbour must be blocked. With `useRandom`, the call passes
    /// only with a 5% chance.
    /// </summary>
    private bool checkSpawnOpportunity(int rowIndex, int colIndex, bool useRandom = false, bool strict = false)
    {
        if (!strict)
        {
            return (!useRandom || Randomizer.value <= 0.05f) && (colIndex >= ColsInARow - 1 || !isPassable(lastRows[rowIndex][colIndex + 1])) && (colIndex == 0 || !isPassable(lastRows[rowIndex][colIndex - 1]));
        }
        else
        {
            return (!useRandom || Randomizer.value <= 0.05f) && ((colIndex < ColsInARow - 1 && !isPassable(lastRows[rowIndex][colIndex + 1])) || (colIndex > 0 && !isPassable(lastRows[rowIndex][colIndex - 1])));
        }
    }

    /// <summary>
    /// Returns true when a passable neighbour cell in `rowIndex` becomes blocked within the next
    /// `FreeRowsForTurnCount` older rows of that neighbour's column. For example, a count of 3
    /// checks rows 1 to 3. The left side is tried first.
    /// </summary>
    private bool checkFreeSpaceForTurn(int rowIndex, int colIndex)
    {
        bool isFreeSpace = false;
        int finalCount = rowIndex + FreeRowsForTurnCount;

        if (colIndex >= 1 && isPassable(lastRows[rowIndex][colIndex - 1]))
        {
            for (int i = rowIndex + 1; i <= finalCount; ++i)
            {
                if (!isPassable(lastRows[i][colIndex - 1]))
                {
                    debugMessages[rowIndex][colIndex] = "TL" + i;
                    isFreeSpace = true;
                    break;
                }
            }
        }

        if (!isFreeSpace && colIndex < ColsInARow - 1 && isPassable(lastRows[rowIndex][colIndex + 1]))
        {
            for (int i = rowIndex + 1; i <= finalCount; ++i)
            {
                if (!isPassable(lastRows[i][colIndex + 1]))
                {
                    debugMessages[rowIndex][colIndex] = "TR" + i;
                    isFreeSpace = true;
                    break;
                }
            }
        }

        return isFreeSpace;
    }


    /// <summary>
    /// For each width, this removes configs outside their window from `StartScore` to `EndScore`,
    /// where an `EndScore` of 0 or less has no upper limit. It then adds any in-window config that
    /// is missing. For example, a window of 0 to 50 keeps the config at score 50 and removes it at
    /// 51.
    /// </summary>
    private void UpdateBlockConfigsToScore(int score, BlockConfig[] blocks, WeightedRandomizer<BlockConfig>[] randomizer)
    {
        for (int i = 0; i <= GameController.Instance.Spawn.MaxColsInARow - 2; i++)
        {
            keysToRemove.Clear();
            foreach (var key in randomizer[i]._weights.Keys)
            {
                if ((key.EndScore > 0 && score > key.EndScore) || score < key.StartScore)
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (var k in keysToRemove)
            {
                randomizer[i]._weights.Remove(k);
            }

            foreach (var bl in blocks)
            {
                if (bl != null && !bl.platforms[i].isDisabled && score >= bl.StartScore)
                {
                    if (score <= bl.EndScore || bl.EndScore <= 0)
                    {
                        if (!randomizer[i]._weights.ContainsKey(bl))
                            randomizer[i]._weights.Add(bl, bl.Probability);
                    }
                }
            }

        }
    }


    public void OnScoreChange(int score)
    {
        UpdateBlockConfigsToScore(score, BlockConfigs, blockConfigRandomizers);
        UpdateBlockConfigsToScore(score, BeginningBlockConfigs, beginningBlocksRandomizer);
    }

}
