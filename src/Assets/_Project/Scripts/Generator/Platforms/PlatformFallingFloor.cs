/*
 * A gap platform that spawns inactive. It turns active and falling once the player's current row
 * is at most FallRowsAhead rows before its own. For example, a platform in row 20 with
 * FallRowsAhead 3 triggers for player rows 17 to 20.
 */
using System;
using UnityEngine;

public class PlatformFallingFloor : PlatformEmpty
{
    public int FallRowsAhead = 3;

    [NonSerialized]
    public bool IsFalling;

    public override void OnSpawned(PlatformsRow row)
    {
        base.OnSpawned(row);
        IsFalling = false;
        IsActive = false;
    }

    protected override void Update()
    {
        base.Update();

        if (IsFalling || !parentRow)
        {
            return;
        }

        Player player = GameController.Instance.player;
        if (player && player.currentRow && player.currentRow.ID >= parentRow.ID - FallRowsAhead && player.currentRow.ID <= parentRow.ID)
        {
            IsFalling = true;
            IsActive = true;
        }
    }
}
