/// <summary>
/// Runs the skin slot machine. Init spawns a preview plus extra copies of each eligible skin under
/// a strip, puts five random ones in a row spaced by Gap, and starts scrolling them and the belt
/// segments left. Each frame, Update moves every visible skin and swaps any skin that passes x &lt;
/// -4 for a random hidden one at the end of the row. After OnGoClick starts deceleration and the
/// speed reaches MinSpeed, Update stops on the skin crossing x = 0 and hands it to the claw.
/// OnGoClick can force the winner through SkinRandomizer. OnSkinUnlocked and OnBack both end the
/// session through Unload.
/// </summary>
public class UISkinsMachineController : UnityEngine.MonoBehaviour
{
    public UIController uiController;
    public UnityEngine.UI.Button btn_go;
    public UnityEngine.Color cameraBgColor;
    public UnityEngine.GameObject skinsStrip;
    public UnityEngine.GameObject lentasContainer;
    public UnityEngine.GameObject Background;
    private UnityEngine.Color prevCameraColor;
    private bool initialized;
    public float Speed;
    private bool isRotating;
    private bool isStopping;
    private float currentSpeed;
    public float deaccel;
    public float MinSpeed;
    public UnityEngine.GameObject UIContainer;
    public UnityEngine.GameObject PackagePrefab;
    private Player chosenSkin;
    public UnityEngine.GameObject[] lentas;
    private UnityEngine.Vector3 prevCameraPos;
    private UnityEngine.Quaternion prevCameraRot;
    public UnityEngine.AudioClip sfx_loop;
    public UnityEngine.AudioClip sfx_loopEnd;
    public UnityEngine.AudioClip sfx_grab;
    /// <summary>
    /// Slot most recently refilled, which is the rightmost skin; OnGoClick puts a forced skin into
    /// this slot.
    /// </summary>
    private int LastSkinIndex;
    /// <summary>
    /// Slot that holds the forced winner, or -1 when any slot may win; reset to -1 in Init.
    /// </summary>
    private int ForcedSkinIndex;
    public UIClaw Claw;
    private UnityEngine.RenderMode prevRenderMode;
    public UnityEngine.Material LockedSkinMat;
    public UnityEngine.Light uiClawSun;
    private SkinRandomizer skinRandom;
    private bool prevMainCameraState;
    private float prevCameraFov;
    public UnityEngine.RectTransform btn_go_inner;
    public UnityEngine.Animator btn_go_anim;
    public float Gap = 1.75f;
    /// <summary>
    /// Skin ID chosen by the randomizer on Go, or -1 when there is none.
    /// </summary>
    private int ForceSkinID;
    /// <summary>
    /// Hidden spawned views used to refill the strip; a view that leaves a visible slot is returned
    /// here.
    /// </summary>
    private System.Collections.Generic.List<Player> availableSkins = new System.Collections.Generic.List<Player>();
    private System.Collections.Generic.List<Player> visibleSkins = new System.Collections.Generic.List<Player>(5);
    /// <summary>
    /// Number of strip slots; with Gap 1.75, five slots span 8.75 units, the distance a recycled
    /// skin jumps forward.
    /// </summary>
    private int visibleSkinsCount = 5;

    /// <summary>
    /// Swaps the view in slot idx for one from the pool. Without a forced ID, the new view is
    /// placed Gap × slot count to the right, so x = -4.1 becomes -4.1 + 1.75 × 5 = 4.65, the end of
    /// the row. With a forced ID, it keeps the old view's position and idx becomes ForcedSkinIndex.
    /// A forced ID missing from the pool logs an error and a random view is used instead.
    /// </summary>
    private void AddSkinToTheEndOfStrip(int idx, int forceSkinID = -1)
    {
        UnityEngine.Vector3 position = visibleSkins[idx].transform.localPosition;
        if (availableSkins.Count > 0)
        {
            Player nextSkin = null;
            if (forceSkinID >= 0)
            {
                for (int i = 0; i < availableSkins.Count; i++)
                {
                    if (availableSkins[i].ID == forceSkinID)
                    {
                        nextSkin = availableSkins[i];
                        break;
                    }
                }
                if (!nextSkin)
                {
                    UnityEngine.Debug.LogError("Forced skin not found ID = " + forceSkinID);
                }
                else
                {
                    ForcedSkinIndex = idx;
                }
            }
            else
            {
                position += UnityEngine.Vector3.right * Gap * visibleSkins.Count;
            }
            if (nextSkin == null)
            {
                nextSkin = getRandomSkin();
            }
            // The chosen view leaves the pool and the replaced view goes back into it, hidden.
            availableSkins.Remove(nextSkin);
            nextSkin.gameObject.SetActive(true);
            availableSkins.Add(visibleSkins[idx]);
            visibleSkins[idx].gameObject.SetActive(false);
            visibleSkins[idx] = nextSkin;
        }
        visibleSkins[idx].transform.localPosition = position;
        LastSkinIndex = idx;
    }

    private void Update()
    {
        if (!initialized)
            return;
        if (!isRotating)
            return;

        bool handled = false;
        // Deceleration applies only after Go, and the speed is clamped so it never drops below
        // MinSpeed.
        if (isStopping)
        {
            currentSpeed += -deaccel * UnityEngine.Time.deltaTime;
            if (currentSpeed <= MinSpeed)
            {
                currentSpeed = MinSpeed;
            }
        }
        else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            return;
        }

        for (int i = 0; i < visibleSkins.Count; i++)
        {
            float prevSign = UnityEngine.Mathf.Sign(visibleSkins[i].transform.localPosition.x);
            visibleSkins[i].transform.localPosition += UnityEngine.Vector3.left * currentSpeed * UnityEngine.Time.deltaTime;
            // At minimum speed, a skin stops when it is within 0.01 of x = 0 or when its x sign
            // flipped during this frame's move, meaning it crossed the centre. With a forced
            // winner, only that slot may stop.
            if (isStopping && currentSpeed <= MinSpeed)
            {
                float distance = UnityEngine.Mathf.Abs(visibleSkins[i].transform.localPosition.x);
                if (distance <= 0.01f || prevSign != UnityEngine.Mathf.Sign(visibleSkins[i].transform.localPosition.x))
                {
                    if (ForcedSkinIndex < 0 || i == ForcedSkinIndex)
                    {
                        chosenSkin = visibleSkins[i];
                        chosenSkin.transform.localPosition = new UnityEngine.Vector3(0f, chosenSkin.transform.localPosition.y, chosenSkin.transform.localPosition.z);
                        isStopping = false;
                        isRotating = false;
                        Claw.GrabSkin(chosenSkin.transform);
                        SfxController.PlaySound(sfx_grab, null, true, false);
                        handled = true;
                    }
                }
            }
            // handled is not reset per skin, so after a stop or a recycle, the later skins in the
            // same frame are not recycled until the next frame.
            if (!handled)
            {
                if (visibleSkins[i].transform.localPosition.x < -4f)
                {
                    handled = true;
                    AddSkinToTheEndOfStrip(i, -1);
                }
            }
        }

        // Belt segments wrap when they reach x ≤ -8.5, jumping to 21.1 plus the overshoot; for
        // example, -8.6 becomes 21.0, which keeps the belt spacing continuous.
        for (int i = 0; i < lentas.Length; i++)
        {
            lentas[i].transform.localPosition += UnityEngine.Vector3.left * currentSpeed * UnityEngine.Time.deltaTime;
            if (lentas[i].transform.localPosition.x <= -8.5f)
            {
                float overflow = lentas[i].transform.localPosition.x + 8.5f;
                UnityEngine.Vector3 pos = lentas[i].transform.localPosition;
                pos.x = 21.1f + overflow;
                lentas[i].transform.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// Later calls do nothing until Unload clears initialized.
    /// </summary>
    public void Init(bool hideBack = false)
    {
        if (initialized)
            return;
        initialized = true;
        visibleSkins.Clear();
        ForcedSkinIndex = -1;
        GameController.Instance.LockedSkinMat = LockedSkinMat;
        Background.gameObject.SetActive(true);
        uiController.Screen = "MACHINE";
        GameController.Instance.skinsController.LoadPlayerPrefabsFromFolder();
        UIContainer.SetActive(true);
        // Time scale is forced to 1 because the scrolling is driven by Time.deltaTime, which is
        // zero at a time scale of 0.
        UnityEngine.Time.timeScale = 1f;
        Claw.gameObject.SetActive(true);
        Claw.Reset();
        lentasContainer.gameObject.SetActive(true);
        skinsStrip.gameObject.SetActive(true);

        // Camera colour, FOV, position, rotation and the main camera's enabled state are saved
        // here and restored by Unload.
        prevCameraColor = UnityEngine.Camera.main.backgroundColor;
        UnityEngine.Camera.main.backgroundColor = cameraBgColor;
        prevCameraFov = UnityEngine.Camera.main.fieldOfView;
        UnityEngine.Camera.main.fieldOfView = 75f;

        btn_go.interactable = true;
        btn_go_inner.anchoredPosition = new UnityEngine.Vector2(0f, 17f);
        btn_go_anim.gameObject.SetActive(true);
        uiController.uiSun.gameObject.SetActive(false);
        uiClawSun.gameObject.SetActive(true);

        prevCameraPos = UnityEngine.Camera.main.transform.position;
        prevCameraRot = UnityEngine.Camera.main.transform.rotation;
        UnityEngine.Camera.main.transform.position = new UnityEngine.Vector3(-16.503f, 23.892f, -20.531f);
        UnityEngine.Camera.main.transform.rotation = UnityEngine.Quaternion.Euler(35f, 45f, 0f);
        prevMainCameraState = GameController.Instance.mainCamera.enabled;
        GameController.Instance.mainCamera.enabled = false;
        GameController.Instance.HideAllGameobjects();

        System.Collections.Generic.List<Player> prefabs = GameController.Instance.skinsController.availablePrefabs;
        int lockedCount = GameController.Instance.skinsController.AvailableLockedSkinsCount;
        // With no prefabs or no locked skins, unlocked skins are included as well; otherwise only
        // locked skins enter the strip.
        bool showAllSkins = GameController.Instance.skinsController.availablePrefabs.Count == 0 || lockedCount == 0;
        int copiesCount = 5;
        // Copies per skin: 6 for one locked skin, 5 for zero to four locked skins, and 2 for five
        // or more. For one locked skin this gives 1 + 6 = 7 views, more than the five visible
        // slots.
        if (lockedCount == 1)
        {
            copiesCount = visibleSkinsCount + 1;
        }
        else if (lockedCount < 5)
        {
            copiesCount = visibleSkinsCount;
        }
        else
        {
            copiesCount = 2;
        }
        int mainSkinId = GameSession.Instance.MainSkinPrefab ? GameSession.Instance.MainSkinPrefab.ID : -1;

        System.Collections.Generic.List<Player> randomizerSkins = new System.Collections.Generic.List<Player>();
        foreach (Player prefab in prefabs)
        {
            // Skips null prefabs, unlocked prefabs unless all skins are shown, and the current
            // main skin when more than one skin is locked.
            if (!prefab || (prefab.IsUnlocked && !showAllSkins) || (lockedCount > 1 && prefab.ID == mainSkinId))
                continue;

            Player skinView = uiController.SpawnSkinForUI(prefab, skinsStrip.transform, true, false);
            skinView.SwitchVisualMode(true, true);
            skinView.DisableTrails(true);
            skinView.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 45f, 0f);
            skinView.gameObject.SetActive(false);

            UnityEngine.GameObject package = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(PackagePrefab);
            package.transform.localScale = UnityEngine.Vector3.one * 1.25f;
            package.transform.SetParent(skinView.transform, false);
            package.transform.localRotation = UnityEngine.Quaternion.Euler(0f, -45f, 0f);
            package.transform.localPosition = new UnityEngine.Vector3(0f, 0.1f, 0f);

            availableSkins.Add(skinView);
            // The randomizer gets each eligible prefab once, while the pool gets the preview plus
            // copiesCount duplicates of it.
            randomizerSkins.Add(prefab);

            for (int i = 0; i < copiesCount; i++)
            {
                Player copy = UnityEngine.Object.Instantiate<Player>(skinView);
                copy.transform.SetParent(skinsStrip.transform);
                copy.transform.localPosition = UnityEngine.Vector3.zero;
                copy.transform.localScale = UnityEngine.Vector3.one;
                copy.transform.localRotation = skinView.transform.localRotation;
                UnityEngine.Object.Destroy(copy.gameObject.GetComponent<UnityEngine.AudioSource>());
                UnityEngine.Object.Destroy(copy.gameObject.GetComponent<UnityEngine.Animator>());
                UnityEngine.Object.Destroy(copy.gameObject.GetComponent<UnityEngine.Collider>());
                UnityEngine.Object.Destroy(copy.gameObject.GetComponent<UnityEngine.Rigidbody>());
                availableSkins.Add(copy);
            }
        }

        // With the default Gap of 1.75, the five slots start at x = -1.75, 0, 1.75, 3.5 and 5.25,
        // each filled with a random pool view.
        UnityEngine.Vector3 position = new UnityEngine.Vector3(-Gap, 0f, 0f);
        UnityEngine.Vector3 step = new UnityEngine.Vector3(Gap, 0f, 0f);
        for (int i = 0; i < visibleSkinsCount; i++)
        {
            Player skin = getRandomSkin();
            availableSkins.Remove(skin);
            visibleSkins.Add(skin);
            skin.gameObject.SetActive(true);
            skin.transform.localPosition = position;
            position += step;
        }

        // The last slot placed is the rightmost, where a forced skin will be inserted.
        LastSkinIndex = visibleSkins.Count - 1;
        isStopping = false;
        isRotating = true;
        currentSpeed = Speed;
        SfxController.PlaySound(sfx_loop, null, true, true);
        ForceSkinID = -1;
        skinRandom = GetComponent<SkinRandomizer>();
        skinRandom.Init(randomizerSkins);
    }

    /// <summary>
    /// Returns a random pooled view. If the pool is empty, it logs an error and returns a random
    /// visible view; it returns null only when both lists are empty.
    /// </summary>
    private Player getRandomSkin()
    {
        Player skin = null;
        if (availableSkins.Count > 0)
        {
            skin = availableSkins[UnityEngine.Random.Range(0, availableSkins.Count)];
        }
        else if (visibleSkins.Count > 0)
        {
            UnityEngine.Debug.LogError("Inc visible skins count");
            skin = visibleSkins[UnityEngine.Random.Range(0, visibleSkins.Count)];
        }
        if (!skin)
        {
            UnityEngine.Debug.LogError("No random skin");
        }
        return skin;
    }

    public void Unload(bool keepPlayerPrefabs = false)
    {
        Background.gameObject.SetActive(false);
        initialized = false;
        UnityEngine.Camera.main.backgroundColor = prevCameraColor;
        UnityEngine.Camera.main.fieldOfView = prevCameraFov;
        UnityEngine.Camera.main.transform.position = prevCameraPos;
        UnityEngine.Camera.main.transform.rotation = prevCameraRot;
        GameController.Instance.ShowGameobjects();

        // Destroys both pooled and visible views. Visible slots are set to null but not removed,
        // and Init clears the list on its next run.
        foreach (Player skin in availableSkins)
        {
            UnityEngine.Object.Destroy(skin.gameObject);
        }
        for (int i = 0; i < visibleSkins.Count; i++)
        {
            UnityEngine.Object.Destroy(visibleSkins[i].gameObject);
            visibleSkins[i] = null;
        }
        availableSkins.Clear();

        lentasContainer.gameObject.SetActive(false);
        skinsStrip.gameObject.SetActive(false);
        isRotating = false;
        if (chosenSkin)
        {
            UnityEngine.Object.Destroy(chosenSkin.gameObject);
        }
        Claw.gameObject.SetActive(false);
        uiController.uiSun.gameObject.SetActive(true);
        uiClawSun.gameObject.SetActive(false);
        GameController.Instance.mainCamera.enabled = prevMainCameraState;
        // OnSkinUnlocked passes true because it still looks up the chosen skin's prefab by ID
        // after unloading.
        if (!keepPlayerPrefabs)
        {
            GameController.Instance.skinsController.UnloadPlayerPrefabs();
        }
    }

    public void OnGoClick()
    {
        // Go works once per spin; later clicks are ignored until Init resets isStopping.
        if (isStopping)
            return;
        isStopping = true;
        SfxController.PlaySound(sfx_loopEnd, null, true, false);
        btn_go.interactable = false;
        btn_go_inner.anchoredPosition = new UnityEngine.Vector2(0f, 27f);
        btn_go_anim.gameObject.SetActive(false);

        // A skin from SkinRandomizer replaces the rightmost slot, and Update will then stop only
        // on that slot. ForceSkinID stays -1 when no skin is returned.
        Player nextSkin = skinRandom.GetNextSkin();
        if (nextSkin)
        {
            ForceSkinID = nextSkin.ID;
        }
        if (ForceSkinID >= 0)
        {
            AddSkinToTheEndOfStrip(LastSkinIndex, ForceSkinID);
        }
    }

    public void OnSkinUnlocked()
    {
        Unload(true);
        // This checks the main skin before SetNewSkin replaces it; a main skin other than the
        // tutorial skin marks the first level as completed.
        if (!GameSession.Instance.PlayerCompletedFirstLevel && GameSession.Instance.MainSkinPrefab && GameSession.Instance.MainSkinPrefab.ID != GameSession.Instance.TutorialSkinID)
        {
            GameSession.Instance.SetPlayerCompletedFirstLevel();
        }
        // chosenSkin's ID can still be read after Unload because Object.Destroy takes effect only
        // at the end of the frame.
        Player skinPrefab = GameController.Instance.skinsController.FindSkinByID(chosenSkin.ID);
        uiController.uiMenu.gameObject.SetActive(true);
        uiController.uiMenu.HideBoth();
        uiController.uiMenu.btns_top_left.gameObject.SetActive(true);
        uiController.uiMenu.btns_top_right.gameObject.SetActive(true);
        uiController.uiNewSkin.Init(skinPrefab);
        GameSession.Instance.SetNewSkin(skinPrefab, false, true);
        skinRandom.Save();

        string eventName = AnalyticsEvents.SKIN_PICKED;
        System.Collections.Generic.Dictionary<string, string> eventParams = new System.Collections.Generic.Dictionary<string, string>();
        eventParams.Add(AnalyticsParams.SKIN_NAME, skinPrefab.name);
        AnalyticsController.LogEvent(eventName, eventParams, false);
        uiController.ShowNewSkinScreen();
    }

    public void OnBack()
    {
        // Back is ignored when the machine was opened from the INITIAL screen.
        if (uiController.prevScreen == "INITIAL")
            return;
        SfxController.PlaySound(sfx_loopEnd, null, true, false);
        // Passing false also unloads the player prefabs, since nothing after this needs them.
        Unload(false);
        gameObject.SetActive(false);
        uiController.uiMenu.gameObject.SetActive(true);
        uiController.uiMenu.InitMain();
        uiController.Screen = "MAIN";
    }
}
