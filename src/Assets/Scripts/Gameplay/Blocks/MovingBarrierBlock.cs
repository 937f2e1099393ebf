/*
 * Places between MinBarrierCount and MaxBarrierCount left-right moving barriers, one per row, each
 * followed by freeGap empty rows. Each barrier goes in a random column. When there is more than
 * one barrier, a bounce may also be added with probability bounceProbability; it enters just
 * before the first barrier and lands past the last one.
 */
using UnityEngine;

public class MovingBarrierBlock : Block {

    public const int MOVING_LEFTRIGHT_CODE = 201;

    public int MinBarrierCount = 1;
    public int MaxBarrierCount = 3;
   
	public float bounceProbability;

    public MovingBarrierBlock() {
        maxHeight = height = 4;
        Probability = 0.05f;
        MinColsWidth = 3;
    }

    public override void Generate(int _maxWidth, int freeGap) {
        int count = Randomizer.Range(MinBarrierCount, MaxBarrierCount + 1);

        // Example with freeGap 2 and count 3: maxHeight is 3 × 4 = 12, and the barriers land on
        // rows 3, 6 and 9.
        maxHeight = (freeGap + 1) * (count + 1);
        base.Generate(_maxWidth, freeGap);
        int pos = 0;

        int y = 0;
        for (int i = 0; i < count; i++) {
            y += freeGap + 1;
            pos = Randomizer.Range(0, Width);
            generatedData[y][pos] = MOVING_LEFTRIGHT_CODE;
        }

        // A bounce is added only when there are at least two barriers.
        var b = Randomizer.value < bounceProbability && count > 1;
        if (b) {
            var p = Randomizer.Range(0, width);

            generatedData[freeGap - 1][p] = BounceBlock.BOUNCE_ENTRANCE_VISUAL_CODE;
            generatedData[freeGap][p] = BounceBlock.BOUNCE_ENTRANCE_CODE;

            // Lands two rows after the last barrier, clamped to the last row. In the example
            // above, row 9 + 2 gives row 11, which is height - 1.
            generatedData[Mathf.Min(y + 2, height - 1)][p] = BounceBlock.BOUNCE_LANDING_CODE;
        }
    }
}
