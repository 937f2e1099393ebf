/*
 * Starts and stops coroutines through static methods that all run on one shared instance, which
 * must exist before any call.
 */
using System.Collections;

using UnityEngine;

public class CoroutineManager : MonoBehaviour
{
    static CoroutineManager _instance;

    /// <summary>
    /// Unity runs this constructor when it creates the component, which is how _instance gets set;
    /// the most recently created one wins.
    /// </summary>
    private CoroutineManager()
    {
        _instance = this;
    }

    public static CoroutineManager Instance
    {
        get { return _instance; }
    }

    public static Coroutine Create(IEnumerator routine)
    {
        return _instance.StartCoroutine(routine);
    }

    public static void StopAll()
    {
        _instance.StopAllCoroutines();
    }

    public static void Stop(Coroutine coroutine)
    {
        if(coroutine == null) return;
        
        _instance.StopCoroutine(coroutine);
    }
}
