/*
 * Builds a checkerboard of platform rows. Rows are placed every Distance + 1 rows starting at row
 * 2, and each row fills every second column. The starting column alternates between 0 and 1 from
 * one row to the next. The block's used height is a random value between MinHeight and MaxHeight.
 */
using UnityEngine;

public class ChessBlock: Block {

    public int MinHeight = 6;
    public int MaxHeight = 16;
    public int PlatformHeightIndex = 1;
    public int Distance = 2;

	public ChessBlock() {
        // Field initializers run before the constructor body, so maxHeight takes MaxHeight's
        // initial value of 16.
        maxHeight = MaxHeight;
        Probability = 0.05f;
    }

	public override void Generate(int _maxWidth, int freeGap) {       
        base.Generate(_maxWidth, freeGap);
        height = Randomizer.Range(MinHeight, MaxHeight + 1);
        var d = Distance + 1;

        for (int i = 2; i < height; i += d) {
			// Example with Distance 2 (d = 3): row 2 starts at (1 % 6) / 3 = 0 and fills columns
			// 0, 2, 4; row 5 starts at (4 % 6) / 3 = 1 and fills columns 1, 3; row 8 starts at 0
			// again.
			for (int j = ((i - 1) % (d * 2)) / d; j < width; j += 2) {
                generatedData[i][j] = PlatformHeightIndex;
            }
        }
    }
}
