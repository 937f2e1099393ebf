/*
 * Base class for procedural level blocks. Generate allocates a grid of maxHeight rows by maxWidth
 * columns, fills it with EMPTY_CODE, and sets height and width to those sizes. Subclasses set
 * maxHeight, either in their constructor or just before calling base.Generate, and then write
 * their own codes into generatedData. The indexer returns one row of the grid.
 */
using System;
using UnityEngine;

[Serializable]
public class Block : MonoBehaviour
{
    public const int EMPTY_CODE  = 100;
    public const int COIN_CODE   = 101;

    /// <summary>
    /// Returns a whole row, which has width entries. An out-of-range index is logged, and the array
    /// access that follows then throws IndexOutOfRangeException.
    /// </summary>
    public int[] this[int index]
    {
        get
        {
            if (index < 0 || index >= maxHeight)
            {
                Debug.Log(index);
            }
            return generatedData[index];
        }
    }

    protected int[][] generatedData;
	protected int height;
	protected int width;
	public int Height
	{
		get { return height; }
	}
	public int Width
	{
		get { return width; }
	}
    public float Probability = 1;


    protected int maxWidth = 1;
    protected int maxHeight = 1;
    public int MinColsWidth = 2;

    /// <summary>
    /// freeGap is not used here. Subclasses may lower height after this call (ChessBlock and
    /// ZigzagBlock do), which leaves the extra rows allocated.
    /// </summary>
    public virtual void Generate(int _maxWidth, int freeGap)
    {
        maxWidth = _maxWidth;
		height = maxHeight;
		width = maxWidth;
        generatedData = new int[maxHeight][];
        for (int i = 0; i < maxHeight; i++) {
            generatedData[i] = new int[maxWidth];
            for (int j = 0; j < maxWidth; j++) {
                generatedData[i] [j]  = EMPTY_CODE;
            }
        }
    }
}
