/*
 * Moves a pooled platform between a lowered spawn height and its place in the row. OnSpawned
 * resets its state and drops it RiseDepth below, Rise starts a countdown, and Update lifts it in a
 * straight line each frame until the countdown ends and it snaps to height zero. Only the local y
 * is set, so the platform moves relative to its row.
 */
using System;
using UnityEngine;

public class PlatformBase : MonoBehaviour
{
    [NonSerialized]
    public PlatformsRow parentRow;

    [NonSerialized]
    public bool TriggerPlayerChangeDir;
    [NonSerialized]
    public Quaternion PlayerChangeRot;
    [NonSerialized]
    public Vector3 PlayerChangeDir;

    [NonSerialized]
    public bool RestictPlayerMove;

    public bool IsBarrier;

    public Collider PlatfromCollider;

    public DistanceMarker distanceMarker;

    [Space(5)]
    public float RiseDepth = 3f;

    [NonSerialized]
    public bool IsRisen;

    /// <summary>
    /// The collider's isTrigger as first set up, put back on each spawn.
    /// </summary>
    private bool colliderIsTrigger;
    private float riseDuration;
    private float riseLeft = -1f;

    protected virtual void Awake()
    {
        if (PlatfromCollider)
        {
            colliderIsTrigger = PlatfromCollider.isTrigger;
        }
    }

    // The spawner takes the platform from the pool into a row: it starts lowered, as a fresh one.
    public virtual void OnSpawned(PlatformsRow row)
    {
        parentRow = row;
        TriggerPlayerChangeDir = false;
        RestictPlayerMove = false;
        IsRisen = false;
        riseLeft = -1f;

        if (PlatfromCollider)
        {
            PlatfromCollider.isTrigger = colliderIsTrigger;
            PlatfromCollider.enabled = true;
        }

        SetHeight(-RiseDepth);
    }

    // Rise into place in this many seconds (0: at once).
    public void Rise(float duration)
    {
        if (IsRisen)
        {
            return;
        }

        if (duration <= 0f)
        {
            riseLeft = -1f;
            SetHeight(0f);
            IsRisen = true;
            return;
        }

        // A new rise starts only if none is running or the new one is shorter, so a longer request
        // never stretches one already in progress.
        if (riseLeft < 0f || duration < riseLeft)
        {
            riseDuration = duration;
            riseLeft = duration;
        }
    }

    protected virtual void Update()
    {
        if (riseLeft < 0f)
        {
            return;
        }

        riseLeft -= Time.deltaTime;
        if (riseLeft <= 0f)
        {
            // Rise(0) snaps the platform to height 0, marks it risen and sets riseLeft to -1,
            // which stops these updates.
            Rise(0f);
        }
        else
        {
            // Height scales with the time left: RiseDepth 3, duration 0.25 and 0.125 s left give y
            // = -1.5.
            SetHeight(-RiseDepth * riseLeft / riseDuration);
        }
    }

    private void SetHeight(float y)
    {
        Vector3 pos = transform.localPosition;
        pos.y = y;
        transform.localPosition = pos;
    }
}
