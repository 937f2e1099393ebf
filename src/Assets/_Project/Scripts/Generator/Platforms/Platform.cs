using UnityEngine;

// A plain floor platform; a barrier is a Platform with IsBarrier set.
public class Platform : PlatformBase
{
}
