/*
 * Links a pooled instance back to its PrefabPool; UID is the GameObject's instance ID.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public int PoolInitialCount;
    public bool DontDestroyPoolOnCleanup;

    public PrefabPool Pool { get; set; }

    public int UID
    {
        get { return gameObject.GetInstanceID(); }
    }
}
