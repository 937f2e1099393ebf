/*
 * Holds authored platform layouts for a block. platforms has one entry per width variant, each
 * entry holds a list of rows, and each row holds a list of BlockPlatformDescriptor. Init creates
 * three empty entries only when none were serialized. When IsUsingSingleWidth is true, the indexer
 * sends every key to the last entry, while GetHeight and GetWidth read platforms directly and
 * ignore that flag. SetDisabled either clears an entry or gives it as many rows as another entry
 * has, and it reshapes every row through ResizeAlloc, passing width as the column count. All these
 * members index platforms directly and do not check bounds, so Init or serialized data must supply
 * enough entries first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BlockConfig : MonoBehaviour
{
    public float Probability;
    public BlockPlatformsArray[] platforms;
    public int StartScore;
    public int EndScore;
    public bool IgnoreDirChange;
    public BlockPlatformDescriptor blockDirChange  = new BlockPlatformDescriptor();
    public bool IsUsingSingleWidth = true;

    /// <summary>
    /// Leaves serialized data untouched; it allocates only when platforms is null.
    /// </summary>
    public void Init()
    {
        if (platforms == null)
        {
            platforms = new BlockPlatformsArray[3];
            for (int i = 0; i < platforms.Length; i++)
            {
                platforms[i] = new BlockPlatformsArray();
            }
        }
    }

	/// <summary>
	/// Returns the number of rows in the chosen entry.
	/// </summary>
	public int GetHeight(int widthIndex = 0)
    {
        return platforms[widthIndex].Count; 
    }
	/// <summary>
	/// Returns the number of columns in the first row, or 0 when there are no rows; it assumes
	/// every row has the same length.
	/// </summary>
	public int GetWidth(int widthIndex = 0)
	{
        if (GetHeight(widthIndex) == 0)
            return 0;
        return platforms[widthIndex][0].Count;
    }

    /// <summary>
    /// When IsUsingSingleWidth is true, every key is redirected to the last entry; with three
    /// entries, this[0] and this[1] both return platforms[2]. The setter redirects in the same way,
    /// so it overwrites that last entry.
    /// </summary>
    public BlockPlatformsArray this[int key]
    {
        get
        {
            if (IsUsingSingleWidth)
                key = platforms.Length - 1;
            return platforms[key];
        }

        set
        {
            if (IsUsingSingleWidth)
                key = platforms.Length - 1;
            platforms[key] = value;
        }
    }

    /// <summary>
    /// Returns early when the entry is already in the requested state, unless force is set. width
    /// is used both as the index into platforms and as the column count given to each row.
    /// </summary>
    public void SetDisabled(bool disable, int width, bool force = false)
    {
        if (platforms[width].isDisabled == disable && force == false)
            return;

        platforms[width].isDisabled = disable;
        if (disable == true)
        {
            platforms[width].lst.Clear();
        }
        else
        {
            //--размер колонок в строке 
            //--каждый кол-во элементов в колонке
            //--ресайз буфера каждой колонки
            int newColCount = 0;
            if (IsUsingSingleWidth == false)
            {
                for (int i = 0; i < platforms.Length; i++)
                {
                    // Each enabled entry other than width overwrites newColCount, so the last
                    // matching index wins. For example, with entries 0 and 2 enabled and width 1,
                    // the count comes from entry 2. If no other entry is enabled, the count stays
                    // 0.
                    if (platforms[i].isDisabled == false && i != width)
                        newColCount = platforms[i].lst.Count;
                }
            }
            else
            {
                // In single-width mode the count comes from the last entry, even when width is
                // that same entry.
                newColCount = platforms[platforms.Length - 1].lst.Count;
            }
            platforms[width].lst.ResizeAlloc(newColCount);

            foreach (var row in platforms[width].lst)
            {
                row.lst.ResizeAlloc(width);
            }
        }
    }
}

/// <summary>
/// One row of descriptors. The indexer passes straight through to the list, so an out-of-range key
/// throws ArgumentOutOfRangeException.
/// </summary>
[System.Serializable]
public class BlockPlatformsRow
{
    public List<BlockPlatformDescriptor> lst = new List<BlockPlatformDescriptor>();

    public int Count
    {
        get
        {
            return lst.Count;
        }
    }

    public BlockPlatformDescriptor this[int key]
    {
        get
        {
            return lst[key];
        }

        set
        {
            lst[key] = value;
        }
    }
}
/// <summary>
/// One width variant: a list of rows plus an isDisabled flag, which SetDisabled reads and writes.
/// </summary>
[System.Serializable]
public class BlockPlatformsArray
{
    public bool isDisabled = false;
    public List<BlockPlatformsRow> lst = new List<BlockPlatformsRow>();

    public int Count
    {
        get
        {
            return lst.Count;
        }
    }

    public BlockPlatformsRow this[int key]
    {
        get
        {
            return lst[key];
        }

        set
        {
            lst[key] = value;
        }
    }
}
[System.Serializable]
public class BlockPlatformDescriptor
{
    public PlatformBase prefab;
    public bool SpawnCrystal;
    public int BarrierHeight;
    public bool LightEnabled;
    public float Acceleration;
    public float SlowmoDuration;
    public int DirChangeNewColsCount;
    public Directions DirChangerCurrentDir;
    public Directions DirChangerNewDir;
    public Vector2 posInBlock = Vector2.zero;
    /// <summary>
    /// Defaults to (-1, -1) rather than the zero vector.
    /// </summary>
    public Vector2 pairPos = -Vector2.one;

    //---Wave
    public float WaveBaseSpeed;
    public float WaveUpPosDuration;
    public float WaveDownPosDuration;
    public float WaveDownPosFirstTimeDuration;
    public float WaveDelay;

    //---moving
    public float MovingPlatformSpeed;
    public float ActivationDelay;
    //---turn up
    public bool TurnUp;
    public float TurnUpSpeed;
    public bool RestictPlayerMove;

    public bool EmptyPlatformAutoLight = true;
    /// <summary>
    /// Defaults to -1 rather than 0.
    /// </summary>
    public int CrossDirTpExitCol = -1;

    public Vector3 TurnUpVector = Vector3.zero;

    /// <summary>
    /// MemberwiseClone copies every field. The Vector2 and Vector3 fields are copied as values, but
    /// prefab stays a shared reference to the same object.
    /// </summary>
    public BlockPlatformDescriptor ShallowCopy()
    {
        return (BlockPlatformDescriptor)this.MemberwiseClone();
    }
}
