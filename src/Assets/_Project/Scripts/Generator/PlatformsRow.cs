/*
 * Drives one row of pooled platforms through its life. When the player lands on it,
 * handleCollision raises the row at once and starts timed rises on the rows linked ahead through
 * nextRow. DestroyRow later sinks its platforms over SinkTime, unlinks the row from its neighbours
 * and returns the platforms, the extras and the row itself to ObjectsPool. A null Platforms marks
 * a row that is already gone, and StartRisePlatforms and DestroyRow return early then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformsRow : MonoBehaviour
{
    public BoxCollider collide;

    public int RiseRowsAhead = 8;
    public float RiseTime = 0.25f;
    public float SinkTime = 0.4f;
    public float SinkDepth = 4f;

    [NonSerialized]
    public int ID;
    [NonSerialized]
    public Vector3 Direction;
    [NonSerialized]
    public Directions RowDirection;
    [NonSerialized]
    public int ColsCount;
    [NonSerialized]
    public PlatformBase[] Platforms;
    [NonSerialized]
    public Vector3 CameraOffset;

    [NonSerialized]
    public PlatformsRow nextRow;
    [NonSerialized]
    public PlatformsRow prevRow;
    [NonSerialized]
    public PlatformsRow LeftRow;
    [NonSerialized]
    public PlatformsRow RightRow;
    [NonSerialized]
    public int ChangeRowCol;
    [NonSerialized]
    public bool NoTiledMove;

    // pooled objects the spawner put on this row besides its platforms (crystals, the level's finish)
    [NonSerialized]
    public List<GameObject> Extras = new List<GameObject>();

    /// <summary>
    /// Lets handleCollision skip rows whose rise has already been started; cleared in Remove so a
    /// reused row can rise again.
    /// </summary>
    private bool rising;

    // The player came onto this row: it stands up at once, and the rows ahead start to rise.
    public void handleCollision(GameObject player)
    {
        StartRisePlatforms(0);

        PlatformsRow row = nextRow;
        // With RiseRowsAhead 8, up to eight following rows each get a one-step (RiseTime) rise;
        // the walk stops early at a missing link.
        for (int i = 0; i < RiseRowsAhead && row; i++)
        {
            if (!row.rising)
            {
                row.StartRisePlatforms(1);
            }
            row = row.nextRow;
        }
    }

    // Platforms rise into place in steps * RiseTime seconds (0: at once).
    public void StartRisePlatforms(int steps)
    {
        if (Platforms == null)
        {
            return;
        }

        rising = true;
        foreach (var platform in Platforms)
        {
            if (platform)
            {
                platform.Rise(steps * RiseTime);
            }
        }
    }

    // Back to the pool with its platforms; animated: the platforms sink first.
    public void DestroyRow(bool animated)
    {
        if (Platforms == null)
        {
            return;
        }

        // Stops a Sink that is already running, so two sinks never both reach Remove.
        StopAllCoroutines();
        // Coroutines can't start on an inactive object, so in that case the row is removed at once
        // instead.
        if (animated && gameObject.activeInHierarchy)
        {
            StartCoroutine(Sink());
        }
        else
        {
            Remove();
        }
    }

    IEnumerator Sink()
    {
        float left = SinkTime;
        while (left > 0f)
        {
            // Clamping the last step to the time left makes the platforms drop exactly SinkDepth
            // in all: SinkTime 0.4, SinkDepth 4 and 0.1 s frames move them 1 unit a frame for four
            // frames.
            float step = Mathf.Min(Time.deltaTime, left);
            left -= step;
            foreach (var platform in Platforms)
            {
                if (platform)
                {
                    platform.transform.localPosition += Vector3.down * (SinkDepth * step / SinkTime);
                }
            }
            yield return null;
        }
        Remove();
    }

    void Remove()
    {
        foreach (var platform in Platforms)
        {
            if (platform)
            {
                ObjectsPool.Remove(platform.gameObject);
            }
        }
        foreach (var extra in Extras)
        {
            if (extra)
            {
                ObjectsPool.Remove(extra);
            }
        }
        Extras.Clear();
        Platforms = null;

        // A neighbour's link is cleared only while it still points here, so a link it has since
        // been given to another row stays intact.
        if (nextRow && nextRow.prevRow == this)
        {
            nextRow.prevRow = null;
        }
        if (prevRow && prevRow.nextRow == this)
        {
            prevRow.nextRow = null;
        }
        nextRow = prevRow = LeftRow = RightRow = null;
        rising = false;

        ObjectsPool.Remove(gameObject);
    }
}
