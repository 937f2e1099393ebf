/*
 * Lays forward-moving platforms as a diagonal staircase with one platform per column, each freeGap
 * rows above the one before it. The first sits on row 2 × freeGap, and the direction (left to
 * right or right to left) is chosen at random.
 */
using UnityEngine;

public class StairsBlock : Block {

	public StairsBlock() {
        maxHeight = 5;
        MinColsWidth = 3;
    }

	public override void Generate(int _maxWidth, int freeGap) {
        // The height fits the last step exactly. With freeGap 2 and width 3, maxHeight is 9, and
        // the steps fall on rows 4, 6 and 8, the last of which is maxHeight - 1.
        maxHeight = (freeGap) * (_maxWidth + 1) + 1;
		
        base.Generate(_maxWidth, freeGap);
        int k = freeGap * 2;

        if (Randomizer.value < 0.5f) {
            for (int i = 0; i < width; i++) {
                generatedData[k][i] = MovingForwardBlock.MOVING_FORWARD_CODE;
                k += freeGap;
            }
        } else {
            for (int i = width-1; i >= 0; i--) {
                generatedData[k][i] = MovingForwardBlock.MOVING_FORWARD_CODE;
                k += freeGap;
            }
        }
    }
}
