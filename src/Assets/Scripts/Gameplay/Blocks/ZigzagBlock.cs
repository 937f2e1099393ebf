/*
 * Builds zigzag rows of platforms. Each row covers every column except one edge, and the open edge
 * alternates between right and left. Rows start at row freeGap and repeat every d + 1 rows, up to
 * a random height between MinHeight and MaxHeight.
 */
using UnityEngine;

public class ZigzagBlock : Block {
	
    
    public int MinHeight = 8;
    public int MaxHeight = 16;
    public int PlatformHeightIndex = 1;

	public ZigzagBlock() {
        maxHeight = MaxHeight;
        Probability = 0.05f;
    }

	public override void Generate(int _maxWidth, int freeGap) {
        base.Generate(_maxWidth, freeGap);
        height = Randomizer.Range(MinHeight, MaxHeight + 1);
        // Example with freeGap 2 and width 4: d is 5, so rows 2, 8 and 14 are filled. The first
        // row, if dir is true, fills columns 0 to 2 and leaves column 3 open.
        int d = freeGap + (_maxWidth > 3 ? 3 : 1);

        var dir = Randomizer.value < 0.5;
        int i = freeGap;
        while (i < height) {
            if (dir) {
                for (int j = 0; j < width - 1; j++) {
                    generatedData[i][j] = PlatformHeightIndex;
                }
            } else {
                for (int j = width - 1; j > 0; j--) {
                    generatedData[i][j] = PlatformHeightIndex;
                }
            }
            dir = !dir;
            i += d + 1;
        }
    }
}
