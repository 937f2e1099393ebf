/*
 * Builds a teleport block. Rows are laid out in this order: freeGap free rows, an entrance
 * teleport in a random column, barrierHeight rows of random-height barriers across the full width,
 * an exit teleport in another random column, and then freeGap + 1 free rows.
 */
using UnityEngine;

public class TeleportBlock : Block {
	public const int TELEPORT_ENTRANCE_CODE  = 401;
	public const int TELEPORT_EXIT_CODE  	 = 402;

    public int PlatformHeightIndex = 1;
    public int BeforeFree = 2;
    public int BarriersLengthMin = 1;
    public int BarriersLengthMax = 3;
    public int AfterFree = 2;


	public TeleportBlock() {
        Probability = 0.05f;
    }

	public override void Generate(int _maxWidth, int freeGap) {
        int barrierHeight = Randomizer.Range(BarriersLengthMin, BarriersLengthMax + 1);
       

        // Any Inspector values for BeforeFree and AfterFree are replaced on every call.
        BeforeFree = freeGap;
        AfterFree = freeGap + 1;

        // Example with freeGap 2 and barrierHeight 2: maxHeight is 2 + 3 + 2 + 2 = 9. The entrance
        // is on row 2, the barriers on rows 3 and 4, the exit on row 5, and rows 6 to 8 are free.
        maxHeight = BeforeFree + AfterFree + barrierHeight + 2; //--2 for both tp's

        base.Generate(_maxWidth, freeGap);
        //--barriers
        for (int i = BeforeFree + 1; i < BeforeFree + 1 + barrierHeight; i++) {
            for (int j = 0; j < width; j++) {
                // Each barrier cell gets PlatformHeightIndex plus a random offset from
                // Randomizer.Range(0, 2).
                generatedData[i][j] = PlatformHeightIndex + Randomizer.Range(0, 2);
            }
        }

        var posEnter = Randomizer.Range(0, width);
        var posExit = Randomizer.Range(0, width);

        //--teleport
        generatedData[BeforeFree][posEnter] = TELEPORT_ENTRANCE_CODE;
        generatedData[height - AfterFree - 1][posExit] = TELEPORT_EXIT_CODE;
    }
}
