/*
 * Keeps stripped, inactive copies of the skin prefabs and tracks which skins are unlocked and how
 * many crystals each holds, both saved in PlayerPrefs. Init must load the saved unlocked IDs
 * before LoadPlayerPrefabsFromFolder or LoadBundledSkins, because processPlayerPrefabs applies
 * that list to every copy; finishPlayerLoading then reads crystals and rebuilds the page lists.
 * Skins fall into pages of SkinsPerPage by sorted position. A page opens when total crystals reach
 * its PageUnlockCrystalsCount threshold or when it already holds an unlocked skin.
 */
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class SkinsManager : MonoBehaviour
{
	public const int CrystalsCountPerLevel = 3;

    /// <summary>
    /// Visible skin copies, sorted by SortingOrder then Label; stays null until the first load.
    /// </summary>
    [NonSerialized]
    public List<Player> playerPrefabs;
    [NonSerialized]
    public List<Player> availablePrefabs = new List<Player>();
    /// <summary>
    /// Skins flagged IsHidden are kept out of paging, but FindSkinByID still finds them.
    /// </summary>
    [NonSerialized]
    public List<Player> hiddenSkins = new List<Player>();

    [Space(10)]  // GAMEPLAY
	public float StartSpeed = 6;
	public float MaxSpeed = 9;
	public bool Immortal = false;

	public float SwipeLength = 0.035f;

    [Space(5)]

    [SerializeField]
    private ColorSchema[] ColorSchemasDay; // designer using this

    [SerializeField]
    private ColorSchema[] ColorSchemasNight; // designer using this

    /*
     * For playerprefs and hack
     */
    public bool IgnoreSkinLock = false;
    /// <summary>
    /// Sum of CollectedCrystalsMax over playerPrefabs, recomputed whenever crystals are saved or
    /// loaded.
    /// </summary>
    private int totalCollectedCrystals = 0;
    /// <summary>
    /// Persisted under the UnlockedSkins key; this class never adds hidden skins to it.
    /// </summary>
    private List<int> unlockedSkinIDs = new List<int>();

    public ColorSchema[] ColorSchemas
    {
        get
        {
            return (EnvironmentController.NightMode) ? ColorSchemasNight : ColorSchemasDay;
        }
    }

    public int CollectedCrystalsCount
    {
        get
        {
            return totalCollectedCrystals;
        }
    }


    /// <summary>
    /// Crystal threshold per page; updateAvailableSkinsList sorts it ascending in place and pads it
    /// when there are more pages than entries.
    /// </summary>
    public int[] PageUnlockCrystalsCount;
    public int SkinsPerPage = 12;
    [NonSerialized]
    public List<int> UnlockedPages = new List<int> { 0 };

    /// <summary>
    /// Lowest page index that is not unlocked, or 0 when every page is unlocked.
    /// </summary>
    int _firstLockedPageIndex = 1;
    public int FirstLockedPageIndex
    {
        get { return _firstLockedPageIndex; }
    }

    /// <summary>
    /// Dev-mode override: pages below this index open regardless of crystals; values of 0 or less
    /// open none.
    /// </summary>
    int forcedLastPage = -1;

    /// <summary>
    /// Static; -1 unless the last crystal-driven rebuild opened new pages, in which case it holds
    /// the highest of them.
    /// </summary>
    public static int LastUnlockedPageIndex;
    /// <summary>
    /// Locked, non-hidden skins on open pages; recomputed by each page rebuild and decremented by
    /// UnlockSkin.
    /// </summary>
    private int availableLockedSkinsCount;

    public SkinsManager()
    {
    }

    public void Init()
    {
        LoadUnlockedSkinsIDs();
    }

    /// <summary>
    /// Once copies exist, repeat calls return at once, so the folder is read a single time.
    /// </summary>
    public void LoadPlayerPrefabsFromFolder()
	{
        if (playerPrefabs != null && playerPrefabs.Count > 0) {
            return;
        }
        processPlayerPrefabs(Resources.LoadAll<Player>("Skins"));
        finishPlayerLoading();
	}

    /// <summary>
    /// Instantiates a copy of each given prefab and appends it to playerPrefabs or hiddenSkins, so
    /// later changes affect the copies. IDs already held are collected first, which lets a later
    /// bundle load detect clashes with the folder skins.
    /// </summary>
    private void processPlayerPrefabs(Player[] loadedPlayerPrefabs)
    {
        var ids = new List<int>(loadedPlayerPrefabs.Length);
        if (playerPrefabs == null)
        {
            playerPrefabs = new List<Player>(loadedPlayerPrefabs.Length);
        }
        else
        {
            for (int i = 0; i < playerPrefabs.Count; i++)
            {
                ids.Add(playerPrefabs[i].ID);
            }
        }


        // With IgnoreSkinLock the saved list is discarded and rebuilt from each copy's own
        // IsUnlocked flag; otherwise the saved list decides each flag.
        if (IgnoreSkinLock)
        {
            unlockedSkinIDs.Clear();
        }

        for (int i = 0; i < loadedPlayerPrefabs.Length; i++)
        {
            var loadedStripped = GameObject.Instantiate(loadedPlayerPrefabs[i].gameObject).GetComponent<Player>();

            if (loadedStripped.IsHidden)
            {
                if (!hiddenSkins.Contains(loadedStripped))
                {
                    hiddenSkins.Add(loadedStripped);
                }
            }
            else
            {
                playerPrefabs.Add(loadedStripped);
            }

            // The copy is active while it is processed and deactivated at the end, and its name
            // loses the (Clone) suffix so GetPrefabForGame can build an asset path from it.
            loadedStripped.gameObject.SetActive(true);
            loadedStripped.name = loadedStripped.name.Replace("(Clone)", string.Empty);
            loadedStripped.gameObject.hideFlags = HideFlags.HideInHierarchy;

            // A clashing ID is logged along with the name of the other skin that holds it, but the
            // copy stays in its list.
            int duplicateIndex = ids.IndexOf(loadedStripped.ID);
            if (duplicateIndex >= 0)
            {
                Debug.LogError("Player prefab ID dublicate found: " + loadedStripped.ID + " " + loadedStripped.name + " and " + playerPrefabs.Concat(hiddenSkins).First(p => p.ID == loadedStripped.ID && p != loadedStripped).name, loadedStripped.gameObject);
            }
            else
            {
                ids.Add(loadedStripped.ID);
            }

            if (IgnoreSkinLock)
            {
                if (loadedStripped.IsUnlocked && !loadedStripped.IsHidden)
                {
                    unlockedSkinIDs.Add(loadedStripped.ID);
                }
            }
            else
            {
                loadedStripped.IsUnlocked = unlockedSkinIDs.Contains(loadedStripped.ID);
            }

            stripPrefab(loadedStripped);

            loadedStripped.gameObject.SetActive(false);
        }

        // This order fixes page membership, since page p covers indices p*SkinsPerPage through
        // (p+1)*SkinsPerPage-1.
        playerPrefabs.Sort((a,b) => {
            if (a.SortingOrder != b.SortingOrder)
            {
                return a.SortingOrder.CompareTo(b.SortingOrder);
            }
            else
            {
                return a.Label.CompareTo(b.Label);
            }
        });
    }

    /// <summary>
    /// Runs after every load: crystals are read only once playerPrefabs exists, and the page
    /// rebuild comes last because it needs the crystal total.
    /// </summary>
    private void finishPlayerLoading()
    {
        if (IgnoreSkinLock)
        {
            SaveUnlockedSkinsIDs();
        }

        GameController.Instance.CleanResources();// KOSTIL

        LoadSkinCrystals();
        updateAvailableSkinsList(false);
    }

    public void devUnlockPage(int page)
    {
        if (!GameController.Instance.DEV_MODE)
            return;

        forcedLastPage = page;
        updateAvailableSkinsList(false);
        Debug.LogWarning("dev unlock page " + page);
    }

    void unlockAllPages()
    {
        UnlockedPages.Clear();
        // The page count rounds up: 25 skins at 12 per page gives 3 pages.
        int pages = Mathf.CeilToInt((float)playerPrefabs.Count / SkinsPerPage);
        for (int i = 0; i < pages; i++)
        {
            UnlockedPages.Add(i);
        }
    }

    /// <summary>
    /// A page with any unlocked skin counts as open whatever its threshold; the range is clipped at
    /// the last skin.
    /// </summary>
    bool checkHasPageUnlockedSkins(int pageIndex)
    {
        for (int i = pageIndex * SkinsPerPage; i < (pageIndex + 1) * SkinsPerPage && i < playerPrefabs.Count; i++)
        {
            if (playerPrefabs[i].IsUnlocked)
            {
                return true;
            }
        }
        return false;
    }

    /// <param name="fromCrystals">Show page unlock message if true</param>
    void updateAvailableSkinsList(bool fromCrystals = false)
    {
        var oldUnlockedPages = new List<int>(UnlockedPages);
        LastUnlockedPageIndex = -1;
        
	    // With no thresholds, every skin is available, every page is open, and
	    // LastUnlockedPageIndex stays -1.
	    if (PageUnlockCrystalsCount == null || PageUnlockCrystalsCount.Length == 0)
	    {
	        availablePrefabs = new List<Player>(playerPrefabs);
	        unlockAllPages();
            Debug.Log("PageUnlockCrystalsCount array is empty");
            return;
	    }

        UnlockedPages.Clear();

        // unlocking pages of skins by PageUnlockCrystalsCount

        System.Array.Sort(PageUnlockCrystalsCount);
        int actualPagesCount = Mathf.CeilToInt((float)playerPrefabs.Count / SkinsPerPage);
        // Missing thresholds repeat the last one: 30 skins at 12 per page need 3 pages, so {0, 9}
        // becomes {0, 9, 9}.
        if (actualPagesCount > PageUnlockCrystalsCount.Length)
        {
            Debug.LogError("actual pages count " + actualPagesCount + " != PageUnlockCrystalsCount " + PageUnlockCrystalsCount.Length);
            var _PageUnlockCrystalsCount = new int[actualPagesCount];
            Array.Copy(PageUnlockCrystalsCount, _PageUnlockCrystalsCount, PageUnlockCrystalsCount.Length);
            
            for (int i = PageUnlockCrystalsCount.Length; i < actualPagesCount; i++)
            {
                _PageUnlockCrystalsCount[i] = PageUnlockCrystalsCount[PageUnlockCrystalsCount.Length - 1];
            }

            PageUnlockCrystalsCount = _PageUnlockCrystalsCount;
        }

        // Pages are tested from last to first, so UnlockedPages is in descending order before any
        // forced pages are appended.
        for (int i = actualPagesCount - 1; i >= 0; i--)
        {
            if (totalCollectedCrystals >= PageUnlockCrystalsCount[i] || checkHasPageUnlockedSkins(i))
            {
                UnlockedPages.Add(i);
            }
        }

        // At least one page is open: page 0 is added when no page qualifies.
        if (UnlockedPages.Count == 0)
        {
            UnlockedPages.Add(0);
        }

        // Outside DEV_MODE any forced page is cleared; in dev mode, forcedLastPage 2 opens pages 0
        // and 1, capped at the page count.
        if (!GameController.Instance.DEV_MODE)
            forcedLastPage = 0;

        if (forcedLastPage > 0)
        {
            Debug.Log(forcedLastPage);
            forcedLastPage = Mathf.Min(forcedLastPage, actualPagesCount);
            for (int i = 0; i < forcedLastPage; i++)
            {
                if (!UnlockedPages.Contains(i))
                {
                    UnlockedPages.Add(i);
                }
            }
        }

        // Search just unlocked page

        if (fromCrystals && oldUnlockedPages.Count < UnlockedPages.Count)
        {
            for (int i = 0; i < UnlockedPages.Count; i++)
            {
                if (!oldUnlockedPages.Contains(UnlockedPages[i]))
                {
                    if (LastUnlockedPageIndex < UnlockedPages[i])
                    {
                        LastUnlockedPageIndex = UnlockedPages[i];
                    }
                }
            }
        }


	    availablePrefabs.Clear();
	    availableLockedSkinsCount = 0;

        _firstLockedPageIndex = 0;
	    for (int i = 0; i < actualPagesCount; i++)
	    {
	        if (UnlockedPages.Contains(i)) continue;

	        _firstLockedPageIndex = i;
            break;
	    }

        // Skins are added page by page in UnlockedPages order, so with pages {1, 0}, page 1's
        // skins come before page 0's.
        foreach (int i in UnlockedPages)
	    {
	        var drawSkinsCount = Mathf.Min(SkinsPerPage * (i + 1), playerPrefabs.Count);
            for (int j = SkinsPerPage * i; j < drawSkinsCount; j++)
            {
                if (playerPrefabs[j].IsHidden) continue;

                availablePrefabs.Add(playerPrefabs[j]);
                if (!playerPrefabs[j].IsUnlocked)
                {
                    availableLockedSkinsCount++;
                }
            }
	    }
    }

    /// <summary>
    /// Fills missing references from the children (the first ParticleSystem and the child named
    /// Trails), then destroys trails, death particles, lights, AudioSource and Rigidbody on the
    /// copy. Both lookups must find an object, because their game objects are destroyed
    /// unconditionally.
    /// </summary>
    private void stripPrefab(Player prefab)
    {
        if (!prefab.DeathParticleSystem)
        {
            prefab.DeathParticleSystem = prefab.GetComponentInChildren<ParticleSystem>();
        }

        if (!prefab.TrailsContainer)
        {
            prefab.TrailsContainer = prefab.transform.Find("Trails");
        }

        GameObject.Destroy(prefab.TrailsContainer.gameObject);
        GameObject.Destroy(prefab.DeathParticleSystem.gameObject);

        if (prefab.playerLight)
        {
            GameObject.Destroy(prefab.playerLight);
        }

        if (prefab.playerLightSelfIllum)
        {
            GameObject.Destroy(prefab.playerLightSelfIllum);
        }

        GameObject.Destroy(prefab.GetComponent<AudioSource>());
        GameObject.Destroy(prefab.GetComponent<Rigidbody>());
    }

	/// <summary>
	/// Skips the current daily skin. The old maximum moves to CollectedCrystalsBefore before the
	/// new values are stored, and pages are rebuilt with fromCrystals only when saving changed the
	/// total.
	/// </summary>
	public void SetSkinCrystals(Player prefab, uint cnt, uint pos )
	{
	    if (DailyMissionController.Instance.DailySkinID == prefab.ID) return;

        prefab.CollectedCrystalsBefore = prefab.CollectedCrystalsMax;
		prefab.CollectedCrystalsMax = cnt;
        prefab.CollectedCrystalsPos = pos;

	    var totCryBeforeSave = totalCollectedCrystals;
        SaveSkinCrystals(); // block here

        if (totalCollectedCrystals != totCryBeforeSave)
        {
            updateAvailableSkinsList(true);
        }
	}
    
    /// <summary>
    /// Writes one ID:CollectedCrystalsPos string per visible skin, such as 1005:7, under the
    /// SkinsCrystals key, so hidden skins are not saved. The recomputed total is also reported to
    /// the crystal leaderboard.
    /// </summary>
    void SaveSkinCrystals()
    {
        var cryCountArr = new string[playerPrefabs.Count];
        totalCollectedCrystals = 0;
        for (int i = 0; i < playerPrefabs.Count; i++)
        {
            cryCountArr[i] = playerPrefabs[i].ID + ":" + playerPrefabs[i].CollectedCrystalsPos;
            totalCollectedCrystals += (int)playerPrefabs[i].CollectedCrystalsMax;
        }

        GamecenterController.Instance.ReportScore(GamecenterController.Instance.LeaderboardCrystalIds, totalCollectedCrystals);

        PlayerPrefsX.SetStringArray("SkinsCrystals", cryCountArr);
        PlayerPrefs.Save();
    }

    void LoadSkinCrystals()
    {
        var cryCountArr = PlayerPrefsX.GetStringArray("SkinsCrystals", string.Empty);
        totalCollectedCrystals = 0;

        // With nothing saved, every visible skin starts at zero crystals.
        if (cryCountArr == null || cryCountArr.Length == 0)
        {
            for (int i = 0; i < playerPrefabs.Count; i++)
            {
                playerPrefabs[i].CollectedCrystalsMax = playerPrefabs[i].CollectedCrystalsPos = 0; 
            }
        }

        for (int i = 0; i < cryCountArr.Length; i++)
        {
            // Each entry is ID:CollectedCrystalsPos. The maximum is derived from that position by
            // GetCollectedCrystalsCount, and CollectedCrystalsBefore is set to match it.
            var kVArr = cryCountArr[i].Split(':');
            int key = -1;
            int value = 0;
            int.TryParse(kVArr[0], out key);
            int.TryParse(kVArr[1], out value);
            var skin = FindSkinByID(key);
            if (skin)
            {
                skin.CollectedCrystalsPos = (uint)value;
                skin.CollectedCrystalsMax = skin.GetCollectedCrystalsCount();
                skin.CollectedCrystalsBefore = skin.CollectedCrystalsMax;
            }
        }

        for (int i = 0; i < playerPrefabs.Count; i++)
        {
            totalCollectedCrystals += (int)playerPrefabs[i].CollectedCrystalsMax;
        }

        PlayerPrefsX.SetStringArray("SkinsCrystals", cryCountArr);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets the flag even for hidden skins and marks the main skin for re-pick when it matches.
    /// Only a visible skin not yet listed is saved, which decrements the locked counter and
    /// rebuilds the pages without reporting a new page.
    /// </summary>
    public void UnlockSkin(int ID)
    {
        var player = FindSkinByID(ID);
        if (!player) return;

        player.IsUnlocked = true;

        if (GameSession.Instance.MainSkinPrefab && GameSession.Instance.MainSkinPrefab.ID == ID)
        {
            GameSession.Instance.NeedsPickUpNewMainSkin = true;
        }

        if (unlockedSkinIDs.Contains(ID) || player.IsHidden)
        {
            return;
        }

        unlockedSkinIDs.Add(ID);
        availableLockedSkinsCount--;
        SaveUnlockedSkinsIDs();
        
        updateAvailableSkinsList();
    }

    public void LockSkin(int ID)
    {
        if (!unlockedSkinIDs.Contains(ID)) return;

        var player = FindSkinByID(ID);
        if (!player) return;

        player.IsUnlocked = false;
        unlockedSkinIDs.Remove(ID);
        SaveUnlockedSkinsIDs();

        updateAvailableSkinsList();
    }

    private void SaveUnlockedSkinsIDs()
    {
        PlayerPrefsX.SetIntArray("UnlockedSkins", unlockedSkinIDs.ToArray());
        PlayerPrefs.Save();
    }

    private void LoadUnlockedSkinsIDs()
    {
        var ints = PlayerPrefsX.GetIntArray("UnlockedSkins", -1);
        unlockedSkinIDs = new List<int>(ints);
    }

	public void UnloadPlayerPrefabs()
	{
		
	}


    /// <summary>
    /// Searches visible skins first, then hidden ones; logs an error and returns null when the ID
    /// is unknown.
    /// </summary>
    public Player FindSkinByID(int id)
    {
        for (int i = 0; i < playerPrefabs.Count; i++)
        {
            if (playerPrefabs[i].ID == id)
            {
                return playerPrefabs[i];
            }
        }

        for (int i = 0; i < hiddenSkins.Count; i++)
        {
            if (hiddenSkins[i].ID == id)
        {
                return hiddenSkins[i];
            }
        }

        Debug.LogError("Skin with ID = " + id + " not found");
        return null;
    }


    /// <summary>
    /// Loads the skins if needed, sets every visible skin to locked or unlocked, and replaces the
    /// saved list to match.
    /// </summary>
    public void ChangeSkinsLock(bool lockSkins = false)
    {
        LoadPlayerPrefabsFromFolder();
        unlockedSkinIDs.Clear();

        foreach (var p in playerPrefabs)
        {
            p.IsUnlocked = !lockSkins;
            if (!lockSkins && !p.IsHidden)
            {
                unlockedSkinIDs.Add(p.ID);
            }
        }

        updateAvailableSkinsList();
        SaveUnlockedSkinsIDs();
    }

    public int LockedSkinsCount
    {
        get
        {
            return playerPrefabs.Count - unlockedSkinIDs.Count;
        }
    }

    public int AvailableLockedSkinsCount
    {
        get
        {
            return availableLockedSkinsCount;
        }
    }

    /// <summary>
    /// Builds the bundle path from the copy's name, adding Update1/ for IDs above 1000: ID 1003
    /// named Robot gives Skins/Update1/Robot. Crystal and unlock state are copied onto the loaded
    /// prefab's Player, and null is returned when the asset is missing.
    /// </summary>
    public Player GetPrefabForGame(Player skin)
    {
        var loadPath = "Skins/";
        if (skin.ID > 1000)
        {
            loadPath += "Update1/";
        }

        loadPath += skin.name.Replace("(Clone)", string.Empty).Trim();
        var prefab = AssetsBundleLoader.Instance.LoadLoadedAsset(loadPath) as GameObject;
        if (!prefab)
        {
            Debug.LogWarning("TODO:ASDASD");
            Debug.LogError("Cant load " + loadPath + " from loaded bundle");
            return null;
        }
        else
        {
            var p = prefab.GetComponent<Player>();
            p.CollectedCrystalsPos = skin.CollectedCrystalsPos;
            p.CollectedCrystalsMax = skin.CollectedCrystalsMax;
            p.IsUnlocked = skin.IsUnlocked;
            return p;
        }
    }

    /// <summary>
    /// When the bundle's players arrive, they go through the same processing as folder skins and
    /// are appended to the lists already loaded.
    /// </summary>
    public void LoadBundledSkins()
    {
        AssetsBundleLoader.Instance.LoadPlayers(() =>
        {
            processPlayerPrefabs(AssetsBundleLoader.Instance.loadedPlayers.ToArray());
            finishPlayerLoading();
        });
    }
}
