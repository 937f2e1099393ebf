/*
 * A gap platform. Each spawn resets IsActive to its Awake value and clears the NextPlatform link.
 */
using System;
using UnityEngine;

public class PlatformEmpty : PlatformBase
{
    public bool IsActive = true;

    public bool DontCheckDirection;

    [NonSerialized]
    public PlatformBase NextPlatform;

    private bool defaultActive;

    protected override void Awake()
    {
        base.Awake();
        defaultActive = IsActive;
    }

    public override void OnSpawned(PlatformsRow row)
    {
        base.OnSpawned(row);
        IsActive = defaultActive;
        NextPlatform = null;
    }
}
