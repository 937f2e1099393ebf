using UnityEngine;
using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif


[Serializable]
public class BlockDescriptor
{
    public BlockConfig block;
    public SkinRating difficulty;
    public int length;
    public Directions direction;
    public Directions nextDirection;
    public int cols;
    public int nextCols;
    public bool isTpExit;
    public string exit;
    public bool isTpEnter;
    public string enter;
    public bool isGoodToBeFirst = false;
}

[Serializable]
public class BlocksPerLevel
{
    [HideInInspector]
    public string name;
    public Level level;
    public List<BlockDescriptor> blocks = new List<BlockDescriptor>();
}

[ExecuteInEditMode]
public class LevelMaker : MonoBehaviour {
	
	[Space(10)]
	public BlocksPerLevel[] perLevel;
	[Space(10)]
	public BlockConfig finishBlock;
	public BlockConfig emptyBlock;	
	public int MaxLevelLength;
	public Level levelPrefab;

    private List<BlockDescriptor> blocks = new List<BlockDescriptor>();

	public SkinRating targetDifficulty;

	public int GenerateLevelsCount = 10;

	public string storePath = "Assets/Prefabs/Levels/_GeneratedLevels/";
	
	[Space(10)]
	public int LevelBlocksLength = 3;
	public int maxColsInRow = 4;
	public bool ignoreDifficulty = true;
}
