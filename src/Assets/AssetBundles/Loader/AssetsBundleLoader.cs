/*
 * Loads a configured list of asset paths as objects and collects the Player components found on
 * them. Each path is tried first in Resources and then in the asset bundle named by bundleName,
 * through AssetBundleManager. LoadPlayers disables the button and starts LoadAssets. On the first
 * call, LoadAssets waits for Initialize to load the bundle manifest, then runs one
 * LoadAssetOperation per path in turn. onPlayersLoaded receives the results, fills loadedPlayers,
 * re-enables the button, calls the stored callback and caches the bundle in ab. LoadAssetOperation
 * starts its coroutines on AssetsBundleLoader.Instance, so a loader must already exist before Run
 * is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;

public class AssetsBundleLoader : MonoBehaviour
{
    public const string AssetBundlesOutputPath = "/AssetBundles/";

    /// <summary>
    /// Every bundle lookup in this class uses this name, and it is also passed to
    /// LoadAssetOperation.Run, so it must match a bundle known to AssetBundleManager.
    /// </summary>
    public string bundleName = "update1-bundle";
    /// <summary>
    /// Holds the loader most recently constructed. It stays null until a loader exists, and
    /// LoadAssetOperation depends on it to start coroutines.
    /// </summary>
    public static AssetsBundleLoader Instance
    {
        get
        {
            return _instance;
        }
    }

    static AssetsBundleLoader _instance;
    public Button btn;
    public string[] AssetsToLoad;
    [Space(30)]
    public List<Player> loadedPlayers;
    /// <summary>
    /// Becomes true once Initialize completes, so later LoadAssets calls skip loading the manifest.
    /// </summary>
    bool isInitialized = false;
    public AssetBundle ab;
    Text btnTxt;
    /// <summary>
    /// Set by LoadPlayers and called from onPlayersLoaded. A second LoadPlayers call made before
    /// loading finishes replaces it.
    /// </summary>
    Action playersLoadedCallback;


    public AssetsBundleLoader()
    {
        _instance = this;
    }

    /// <summary>
    /// Sets the button to "..." and disables it; Update then shows progress while the button stays
    /// disabled. The callback passed in runs after loadedPlayers has been filled.
    /// </summary>
    public void LoadPlayers(Action _loadedCallback)
    {
        btn.interactable = false;
        btnTxt = btn.GetComponentInChildren<Text>();
        btnTxt.text = "...";

        playersLoadedCallback = _loadedCallback;
        StartCoroutine(LoadAssets(AssetsToLoad, onPlayersLoaded));
    }

    void Update()
    {
        // btnTxt stays null until LoadPlayers first runs, so no progress text appears before that.
        // Progress is shown with one decimal place, for example 0.5 appears as "0.5".
        if (btnTxt && !btn.interactable)
        {
            btnTxt.text = AssetBundleManager.Progress.ToString("F1");
        }
    }

    /// <summary>
    /// Casts every loaded object to GameObject, so an asset of any other type throws
    /// InvalidCastException. GameObjects that have no Player are skipped. loadedPlayers is only
    /// appended to, so repeated loads add the same players again.
    /// </summary>
    void onPlayersLoaded(List<UnityEngine.Object> objects) {

        foreach (var o in objects)
        {
            var p = ((GameObject)o).GetComponent<Player>();
            if (p)
            {
                loadedPlayers.Add(p);
            }
        }
        btn.GetComponentInChildren<Text>().text = "done";
        btn.interactable = true;

        var strPlayersList = "Loaded: \n";
        foreach (var p in loadedPlayers)
        {
            strPlayersList += p.name+"\n";
        }
        Debug.Log(strPlayersList);

        // The callback runs before ab is assigned below, so on the first load it still sees ab as
        // null.
        if (playersLoadedCallback != null)
        {
            playersLoadedCallback();
        }

        var abError = string.Empty;
        var loadedBundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out abError);
        ab = loadedBundle != null ? loadedBundle.m_AssetBundle : null;
    
    }

        /// <summary>
        /// Loads the paths one after another rather than in parallel. A path that yields no object
        /// is logged and left out, so the list can be shorter than paths and its indices need not
        /// match.
        /// </summary>
        public IEnumerator LoadAssets(string[] paths, Action<List<UnityEngine.Object>> callback)
        {
            if (!isInitialized)
            {
                yield return StartCoroutine(Initialize());
            }

            var assets = new List<UnityEngine.Object>();
            foreach (var path in paths)
            {
                var operation = new LoadAssetOperation();
                // Waits for each operation to finish before the next one starts, which keeps the
                // results in the same order as paths.
                yield return StartCoroutine(operation.Run(bundleName, path));
                if (operation.Result != null)
                {
                    assets.Add(operation.Result);
                }
                else
                {
                    Debug.LogError("Asset at " + path + " was not loaded");
                }


            }
            if (callback != null)
            {
                callback(assets);
            }
        }

     void InitializeSourceURL()
        {
        // The source directory is fixed to "/Android" whatever platform the code runs on.
        AssetBundleManager.SetSourceAssetBundleDirectory("/Android");

    }

        // Initialize the downloading url and AssetBundleManifest object.
        protected IEnumerator Initialize()
        {
            DontDestroyOnLoad(gameObject);
            // Don't destroy this gameObject as we depend on it to run the loading script.
            InitializeSourceURL();

            // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
            var request = AssetBundleManager.Initialize();
            if (request != null)
                yield return StartCoroutine(request);

            // Set even when AssetBundleManager.Initialize returns null, so initialization is never
            // retried.
            isInitialized = true;
        }

    /// <summary>
    /// Works synchronously. It tries Resources with the full path first, then the already loaded
    /// bundle using only the last path segment; for example, "Players/Hero" is looked up in the
    /// bundle as "Hero". It returns null and logs an error if the bundle has not been loaded yet.
    /// </summary>
    public UnityEngine.Object LoadLoadedAsset(string path)
    {
        var asset = Resources.Load<UnityEngine.Object>(path);
        if (!asset)
        {
            Resources.Load<UnityEngine.Object>(path);
        }
        if (asset)
        {
            return asset;
        } else
        {
            var pathParts = path.Split('/');
            if (pathParts.Length == 0)
            {
                Debug.LogError("LoadAsset: wrong path " + path);
                return null;
            }
            string fileName = pathParts[pathParts.Length - 1];
            var abError = string.Empty;
    
            var loadedBundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out abError);
            if (loadedBundle == null)
            {
                Debug.LogError("Bundle was not loaded: " + abError + path);
                return null;
            }

            return loadedBundle.m_AssetBundle.LoadAsset(fileName);
        }
    }

}

/// <summary>
/// Single-use loader for one asset. Run fills Result, which stays null if nothing loads.
/// </summary>
public class LoadAssetOperation
{
    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }
    public UnityEngine.Object Result
    {
        get
        {
            return result;
        }
    }

    /// <summary>
    /// Requests the asset as a GameObject. If AssetBundleManager returns no request, the method
    /// exits with result still null and isDone still false.
    /// </summary>
    IEnumerator loadAsset(string assetBundleName, string assetName)
    {
        float startTime = Time.realtimeSinceStartup;
        
       var request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
       Debug.Log(request);
            if (request == null) { 
            yield break;
        }
            // The coroutine runs on the loader's MonoBehaviour, because this class cannot start
            // coroutines by itself.
            yield return AssetsBundleLoader.Instance.StartCoroutine(request);


       result = request.GetAsset<GameObject>();

        isDone = true;

        // Calculate and display the elapsed time.
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (result == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");
    }

    /// <summary>
    /// Tries Resources with the full path first. Otherwise it loads the last path segment from the
    /// bundle; for example, "Characters/Knight" loads "Knight" from assetBundleName.
    /// </summary>
    public IEnumerator Run(string assetBundleName, string path)
    {
        var fromResources = Resources.Load<UnityEngine.Object>(path);
        if (fromResources)
        {
            Debug.Log(fromResources.name+" was loaded from res folder");
            result = fromResources;
        }
        else
        {
            var pathParts = path.Split('/');
            if (pathParts.Length == 0)
            {
                Debug.LogError("LoadAsset: wrong path " + path);
                result = null;
            }
            else
            {
                yield return AssetsBundleLoader.Instance.StartCoroutine(loadAsset(assetBundleName, pathParts[pathParts.Length - 1]));
            }
        }
      


    }
    UnityEngine.Object result;
    bool isDone;
}
