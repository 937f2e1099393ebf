/*
 * Reuses copies of one prefab. The first GetObjectFromPool lazily creates InitialCount inactive
 * copies. Each call then pops a free copy, or makes a new one when none is free, activates it and
 * tracks it as in use. ReturnToPool deactivates an object and moves it under the pool, and CleanUp
 * returns every tracked object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabPool : MonoBehaviour
{
    public int InitialCount;
    public PooledObject prefab;

    private readonly Stack<GameObject> free = new Stack<GameObject>();
    private readonly List<GameObject> inUse = new List<GameObject>();
    private bool filled;

    public GameObject GetObjectFromPool()
    {
        if (!filled)
        {
            filled = true;
            for (int i = 0; i < InitialCount; i++)
            {
                var created = Create();
                created.SetActive(false);
                free.Push(created);
            }
        }

        GameObject obj = free.Count > 0 ? free.Pop() : Create();
        inUse.Add(obj);
        obj.SetActive(true);
        return obj;
    }

    public void ReturnToPool(GameObject obj)
    {
        inUse.Remove(obj);
        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        free.Push(obj);
    }

    public void CleanUp()
    {
        // Iterates over a copy because ReturnToPool removes items from inUse during the loop.
        foreach (var obj in inUse.ToArray())
        {
            ReturnToPool(obj);
        }
    }

    private GameObject Create()
    {
        var obj = Instantiate(prefab.gameObject, transform);
        // The prefab's copies must carry a PooledObject, otherwise this line throws.
        obj.GetComponent<PooledObject>().Pool = this;
        return obj;
    }
}
