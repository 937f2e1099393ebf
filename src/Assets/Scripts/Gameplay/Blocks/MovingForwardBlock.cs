/*
 * Builds a column of coins ending in a forward-moving platform, in a random main column. A
 * neighbouring "way" column is left untouched. When the main column sits at an edge and a random
 * draw succeeds, a left-right barrier is placed above the coins after a prefix gap, and the other
 * columns below it are set to 0. The grid's height depends on CoinsCount, AfterCoinsGap and that
 * optional prefix.
 */
using UnityEngine;

public class MovingForwardBlock : Block {

    public const int MOVING_FORWARD_CODE = 301;
    public float MovingLeftRightProb;
    public int AfterCoinsGap = 2;
    public int CoinsCount = 3;

    public MovingForwardBlock() {
        maxHeight = 6;
    }

    public override void Generate(int _maxWidth, int freeGap) {

        int mainColPos = Randomizer.Range(0, _maxWidth);
        var sideColPos = _maxWidth > 2 && (mainColPos == 0 || mainColPos == _maxWidth - 1) && Randomizer.value < MovingLeftRightProb ?
            _maxWidth - mainColPos - 1 : -1;
        // The value kept is mainColPos when the width is above 2, the main column is at either
        // edge, and the random draw is below MovingLeftRightProb; otherwise it is -1.
        sideColPos = _maxWidth > 2 && (mainColPos == 0 || mainColPos == _maxWidth - 1) && Randomizer.value < MovingLeftRightProb ?
            mainColPos : -1;
        var prefixGap = sideColPos > -1 ? freeGap + 1 : 0;

        // Example with CoinsCount 3, AfterCoinsGap 2 and no side barrier: maxHeight is 6, coins go
        // on rows 0 to 2, rows 3 and 4 stay empty, and row 5 holds the forward code. With a side
        // barrier and freeGap 2, prefixGap is 3, maxHeight is 9, the barrier goes on row 2 and the
        // coins on rows 3 to 5.
        maxHeight = CoinsCount + prefixGap + AfterCoinsGap + 1;

        base.Generate(_maxWidth, freeGap);

        // Picks the column to the right or left of the main column, and flips it to the other side
        // when it would fall off the grid's left or right edge.
        var wayColPos = mainColPos + (Randomizer.value >= 0.5 ? 1 : -1);
        if (wayColPos < 0) {
            wayColPos = mainColPos + 1;
        } else if (wayColPos >= maxWidth) {
            wayColPos = mainColPos - 1;
        }

        for (int i = 0; i < height; i++) {
            for (int j = 0; j < width; j++) {
                if (j == mainColPos) {
                    if (i == maxHeight - 1) {
                        generatedData[i][j] = MOVING_FORWARD_CODE;
                    } else if (j == sideColPos && i == prefixGap - 1) {
                        generatedData[i][j] = MovingBarrierBlock.MOVING_LEFTRIGHT_CODE;
                    } else if (i >= prefixGap && i < maxHeight - AfterCoinsGap - 1 ) {
                        generatedData[i][j] = COIN_CODE;
                    }
                } else {
                    if (i == prefixGap - 1 && j == sideColPos) {
                        generatedData[i][j] = MovingBarrierBlock.MOVING_LEFTRIGHT_CODE;
                    } else {
                        // When a side barrier exists, every column except the main and way columns
                        // is set to 0 on the rows below prefixGap.
                        if (j != wayColPos) {
                            if (sideColPos > -1) {
                                if (i > prefixGap) {
                                    generatedData[i][j] = 0;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
