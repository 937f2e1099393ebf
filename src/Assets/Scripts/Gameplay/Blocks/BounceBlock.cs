/*
 * Generates a bounce sequence in one randomly chosen column. Row 0 gets the visual entrance, row 1
 * the entrance, and rows 2 to len+1 get coin codes that rise and then fall. Row len+3 gets the
 * landing code, and the remaining rows in that column stay EMPTY_CODE. Every other column is set
 * to 0. For len 5 the grid has 10 rows and the coin rows read 511, 512, 513, 512, 511.
 */
using UnityEngine;

public class BounceBlock : Block {

    public int MinBarrierLength = 5;
    public int MaxBarrierLength = 5;


    public const int BOUNCE_ENTRANCE_CODE   = 501;
    public const int BOUNCE_ENTRANCE_VISUAL_CODE  = 502;
    public const int BOUNCE_LANDING_CODE    = 503;
    public const int BOUNCE_COIN    = 510;

    /// <summary>
    /// maxHeight 10 here is replaced in Generate by len + 5.
    /// </summary>
    public BounceBlock() {
        maxHeight = 10;
        Probability = 0.05f;
    }

    public override void Generate(int _maxWidth, int freeGap) {

        int len = Randomizer.Range(MinBarrierLength, MaxBarrierLength + 1);
        // The five extra rows hold the two entrance rows, one empty row, the landing row and one
        // trailing row.
        maxHeight = len + 5;
        base.Generate(_maxWidth, freeGap);

        int pos = Randomizer.Range(0, maxWidth);


        for (int i = 0; i < height; i++) {
            for (int j = 0; j < width; j++) {
                if (j == pos) {
                    if (i == 0) {
                        generatedData[i][j] = BOUNCE_ENTRANCE_VISUAL_CODE;
                    } else if (i == 1) {
                        generatedData[i][j] = BOUNCE_ENTRANCE_CODE;
                    } else if (i > 1 && i <= len + 1) {
                        // Worked example with len 5: the peak test is i - 1 <= 3, so rows 2 to 4
                        // give c = 1, 2, 3, and rows 5 and 6 give c = len - i + 2, that is 2 and
                        // 1.
                        var c = i - 1 <= len / 2 + 1 ? i - 1 : len - i + 2;
                        generatedData[i][j] = BOUNCE_COIN+c;
                    } else if (i == len + 3) {
                        generatedData[i][j] = BOUNCE_LANDING_CODE;
                    } else {
                        generatedData[i][j] = EMPTY_CODE;
                    }
                } else {
                    // Cells outside the bounce column get 0, a code different from the EMPTY_CODE
                    // used for the gaps inside the column.
                    generatedData[i][j] = 0;
                }
            }
        }
    }
}
