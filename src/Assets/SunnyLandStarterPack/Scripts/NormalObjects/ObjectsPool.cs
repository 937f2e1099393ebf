/*
 * Spawns and recycles prefab instances through one PrefabPool per prefab, each created from
 * poolPrefab and parented under a single ObjectsPool. Spawn links the prefab's PooledObject to its
 * pool, creating the pool on first use and registering it by UID in a static dictionary. Remove
 * hands objects back to their pool or destroys them. CleanUpPools empties pools and drops the
 * unflagged ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsPool : MonoBehaviour
{
    public PrefabPool poolPrefab;
    private static ObjectsPool _instance;
    /// <summary>
    /// Keyed by PooledObject.UID; static, so it is shared by every ObjectsPool component.
    /// </summary>
    private static Dictionary<int, PrefabPool> pools = new Dictionary<int, PrefabPool>();
    public int InitialCount;

    public static ObjectsPool Instance
    {
        get
        {
            // Lazily resolves the singleton: an existing scene component first, otherwise a new
            // GameObject named after this type.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ObjectsPool)) as ObjectsPool;

                if (_instance == null)
                {
                    _instance = new GameObject().AddComponent<ObjectsPool>();
                    _instance.gameObject.name = _instance.GetType().FullName;
                }
            }

            return _instance;
        }
    }

    public static GameObject Spawn(GameObject prefab, Vector3 pos)
    {
        return Spawn(prefab, pos, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        var component = prefab.GetComponent<PooledObject>();
        // The pool must be resolved when the prefab has no PooledObject or when CleanUpPools has
        // cleared its Pool.
        if (component == null || component.Pool == null)
        {
            if (component == null)
            {
                component = prefab.AddComponent<PooledObject>();
            }
            if (!pools.ContainsKey(component.UID))
            {
                var pool = Instantiate(Instance.poolPrefab);
                // A positive per-prefab count wins; for example, PoolInitialCount 0 falls back to
                // Instance.InitialCount.
                pool.InitialCount = component.PoolInitialCount > 0 ? component.PoolInitialCount : Instance.InitialCount;
                pool.prefab = component;
                pool.transform.SetParent(Instance.transform);
                component.Pool = pool;
                pools[component.UID] = pool;
            }
            else
            {
                component.Pool = pools[component.UID];
            }
        }
        return GetFromPool(component.Pool, pos, rot);
    }

    public static void Remove(GameObject obj)
    {
        var component = obj.GetComponent<PooledObject>();
        // Unity's bool conversion treats missing or destroyed components and pools as false, so
        // such objects are destroyed instead.
        if (component && component.Pool)
        {
            component.Pool.ReturnToPool(obj);
        }
        else
        {
            Destroy(obj);
        }
    }

    private static GameObject GetFromPool(PrefabPool pool, Vector3 pos, Quaternion rot)
    {
        var fromPool = pool.GetObjectFromPool();
        fromPool.transform.position = pos;
        fromPool.transform.rotation = rot;
        return fromPool;
    }

    public static void CleanUpPools()
    {
        // Keys are removed after the loop because changing a Dictionary while enumerating it
        // throws.
        var keysToRemove = new List<int>();
        foreach (var key in pools.Keys)
        {
            var pool = pools[key];
            pool.CleanUp();
            if (!pool.prefab.DontDestroyPoolOnCleanup)
            {
                Destroy(pool.gameObject);
                // Clearing Pool makes the next Spawn of this prefab build a new pool.
                pool.prefab.Pool = null;
                keysToRemove.Add(key);
            }
        }
        foreach (var key in keysToRemove)
        {
            pools.Remove(key);
        }
    }
}
