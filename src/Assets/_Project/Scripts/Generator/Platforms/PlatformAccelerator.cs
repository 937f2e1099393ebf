/*
 * Speeds up any Player entering its trigger. Acceleration goes back to its Awake value on each
 * spawn, so a change made during one use does not carry into the next.
 */
using UnityEngine;

public class PlatformAccelerator : PlatformBase
{
    public float Acceleration = 3f;

    private float defaultAcceleration;

    protected override void Awake()
    {
        base.Awake();
        defaultAcceleration = Acceleration;
    }

    public override void OnSpawned(PlatformsRow row)
    {
        base.OnSpawned(row);
        Acceleration = defaultAcceleration;
    }

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (player)
        {
            player.Accelerate(Acceleration);
        }
    }
}
