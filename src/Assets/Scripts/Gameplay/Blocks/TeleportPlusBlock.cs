/*
 * Builds a teleport block with a full-width row of forward-moving platforms placed between the
 * entrance and the exit. One or two cells, coded 1, are set freeGap rows before the entrance. The
 * block sets no constructor defaults, so Probability stays 1.
 */
using UnityEngine;

public class TeleportPlusBlock : Block
{
    public int DistanceFromTPToBarriers;

    public override void Generate(int _maxWidth, int freeGap)
    {
        var beforeFreeGap = freeGap;
        var afterFreeGap = freeGap + 1;
        // Example with freeGap 2 and DistanceFromTPToBarriers 1: maxHeight is 2 + 3 + 1 + 3 + 2 +
        // 1 = 12, the entrance is on row 5, the barrier row is row 7, the exit is on row 12 - 3 -
        // 1 = 8, and the code-1 cells are on row 2.
        maxHeight = beforeFreeGap + afterFreeGap + DistanceFromTPToBarriers + 3 + freeGap + 1;

        base.Generate(_maxWidth, freeGap);
        var posEnter = Randomizer.Range(0, width);
        var posExit = Randomizer.Range(0, width);

        var yBarrierPos = beforeFreeGap + freeGap + 1 + 1 + DistanceFromTPToBarriers;
        //--barriers
        for (int j = 0; j < width; j++)
        {
            generatedData[yBarrierPos][j] = MovingForwardBlock.MOVING_FORWARD_CODE;
        }

        //--teleport
        generatedData[beforeFreeGap + freeGap + 1][posEnter] = TeleportBlock.TELEPORT_ENTRANCE_CODE;
        generatedData[height - afterFreeGap - 1][posExit] = TeleportBlock.TELEPORT_EXIT_CODE;

        //--empty1
        generatedData[beforeFreeGap][posEnter] = 1;

        // On grids at least 3 wide, a second code-1 cell is placed next to the entrance column: to
        // the right, or to the left when the entrance is in the last column.
        if (_maxWidth >= 3)
        {
            var pos = posEnter + 1;
            if (pos == Width)
            {
                pos = posEnter - 1;
            }

            generatedData[beforeFreeGap][pos] = 1;
        }
    }
}
