/*
 * While a Player stays in the trigger, it is erased a little each frame, at EraseSpeed per second.
 * Only one Player is tracked: a newcomer replaces it, and only the tracked one's exit or a respawn
 * clears it.
 */
using UnityEngine;

public class PlatformEraser : PlatformBase
{
    public static float MaxEraseValue = 0.5f;

    public float EraseSpeed = 1f;

    private Player erasing;

    public override void OnSpawned(PlatformsRow row)
    {
        base.OnSpawned(row);
        erasing = null;
    }

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (player)
        {
            erasing = player;
        }
    }

    void OnTriggerExit(Collider coll)
    {
        if (erasing && coll.gameObject == erasing.gameObject)
        {
            erasing = null;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (erasing)
        {
            erasing.Erase(EraseSpeed * Time.deltaTime);
        }
    }
}
