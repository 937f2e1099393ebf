/// <summary>
/// Shows one skin on its own screen. Init swaps the camera background, hides the game scene, spawns
/// or reuses a preview model, and sets the labels and buttons by unlock state. The buttons stay
/// disabled until the crystal panel's callback re-enables them. Play, Back, Share and Escape are
/// ignored while inactive. Play unloads the page and returns to the main menu with a skin change.
/// Back hands the skin to the collection screen, and OnFromCollectionAnimEnded later hides the
/// collection and re-enables the buttons. Unload restores the camera colour and the scene and
/// destroys the preview.
/// </summary>
public class UISkinPage : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Text lbl_title;
    public UIPanelCrystals uiCrystal;
    private Player curSkinView;
    public UnityEngine.UI.Text lbl_rating;
    public UnityEngine.UI.Text lbl_rarity;
    public UnityEngine.Transform skinContainer;
    private bool initialized;
    private UnityEngine.Color prevCameraColor;
    public UnityEngine.Color cameraBgColor;
    private UnityEngine.Vector3 prevCameraPos;
    private UnityEngine.Quaternion prevCameraRot;
    private bool prevMainCameraState;
    /// <summary>
    /// Set by MakeInactive and cleared by MakeActive; every click handler checks it before doing
    /// anything.
    /// </summary>
    private bool inactive;
    public UnityEngine.UI.Button btn_play;
    public UnityEngine.Transform btn_buy;
    public UnityEngine.UI.Button btn_share;
    public UnityEngine.UI.Button btn_back;
    private Player skinPrefab;
    public UnityEngine.UI.Image img_everyplay_thumb;
    public ScreenshotShareSkin shareSkin;

    private void MakeInactive()
    {
        inactive = true;
        btn_play.interactable = false;
        btn_share.interactable = false;
        btn_back.interactable = false;
    }

    private void MakeActive()
    {
        inactive = false;
        btn_play.interactable = true;
        btn_share.interactable = true;
        btn_back.interactable = true;
    }

    public void Init(Player _skinPrefab, bool _doUnload = true)
    {
        skinPrefab = _skinPrefab;
        MakeInactive();
        GameController.Instance.skinsController.LoadPlayerPrefabsFromFolder();
        GameController.Instance.HideAllGameobjects();
        // The camera colour is captured only on the first Init since the last Unload, so a
        // repeated Init while the page is open does not save the page's own colour as the one to
        // restore.
        if (!initialized)
            prevCameraColor = UnityEngine.Camera.main.backgroundColor;
        initialized = true;
        UnityEngine.Camera.main.backgroundColor = cameraBgColor;

        // Reuses the preview when it already shows the same skin ID; otherwise it destroys the
        // preview so a new one is spawned below.
        if (curSkinView && curSkinView.ID != skinPrefab.ID)
        {
            UnityEngine.Object.Destroy(curSkinView.gameObject);
            curSkinView = null;
        }
        if (!curSkinView)
        {
            curSkinView = GameController.Instance.uiController.SpawnSkinForUI(skinPrefab, skinContainer, true, true);
        }
        curSkinView.RunMovingAnim();

        // The buttons stay disabled until the crystal panel calls back. While Everyplay is
        // recording, re-enabling and stopping the recording are delayed 0.1 s by a coroutine.
        uiCrystal.Init(skinPrefab, false, () =>
        {
            if (Everyplay.IsRecording())
            {
                StartCoroutine(Timer.Start(0.1f, () =>
                {
                    MakeActive();
                    GameController.Instance.StopEveryplayRecording(true);
                }));
            }
            else
            {
                MakeActive();
            }
            // A positive LastUnlockedPageIndex sends the page straight back to the collection 0.25
            // s after activation.
            if (SkinsManager.LastUnlockedPageIndex > 0)
            {
                StartCoroutine(Timer.Start(0.25f, false, OnBackClick));
            }
        });

        lbl_title.text = skinPrefab.Label;
        SmartLocalization.Editor.LocalizedText titleText = lbl_title.GetComponent<SmartLocalization.Editor.LocalizedText>();
        // Localization keys are built from the prefab name and from the lower-cased names of the
        // Rating and Rarity values.
        titleText.ChangeKey("lbl_skin_" + skinPrefab.name, true);
        lbl_rating.GetComponent<SmartLocalization.Editor.LocalizedText>().ChangeKey("lbl_rating_" + skinPrefab.Rating.ToString().ToLower(), true);
        lbl_rarity.GetComponent<SmartLocalization.Editor.LocalizedText>().ChangeKey("lbl_rarity_" + skinPrefab.Rarity.ToString().ToLower(), true);

        // Locked skins show only Buy; unlocked skins show Play and Share.
        if (skinPrefab.IsUnlocked)
        {
            btn_buy.gameObject.SetActive(false);
            btn_play.gameObject.SetActive(true);
            btn_share.gameObject.SetActive(true);
        }
        else
        {
            btn_buy.gameObject.SetActive(true);
            btn_share.gameObject.SetActive(false);
            btn_play.gameObject.SetActive(false);
        }

        bool isRecording = Everyplay.IsRecording();
        img_everyplay_thumb.gameObject.SetActive(isRecording);
        if (isRecording)
        {
            UIController.Instance.uiMenu.CreateEveryplayPreview(img_everyplay_thumb);
        }
    }

    public void Unload(bool unloadCollection = true)
    {
        // Makes Unload a no-op when the page is already unloaded, so the camera colour is not
        // restored twice and a null preview is not destroyed.
        if (!initialized)
            return;
        initialized = false;
        UnityEngine.Camera.main.backgroundColor = prevCameraColor;
        GameController.Instance.ShowGameobjects();
        UnityEngine.Object.Destroy(curSkinView.gameObject);
        curSkinView = null;
        // Also clears and hides the collection screen when unloadCollection is true.
        if (unloadCollection)
        {
            UIController.Instance.uiCollection.Unload();
            UIController.Instance.uiCollection.gameObject.SetActive(false);
        }
    }

    public void OnBuyClick()
    {
        // A purchase is only issued for a locked skin; an unlocked one only logs an error.
        if (!skinPrefab.IsUnlocked)
        {
            PurchaseController.Instance.BuyItem(skinPrefab.PurchaseIds, skinPrefab.name);
        }
        else
        {
            UnityEngine.Debug.LogError("Trying to buy wrong skin");
        }
    }

    public void OnPlayClick(bool changeSkinToCurrent = true)
    {
        if (inactive)
            return;
        AnalyticsController.LogEvent("Btn skinpage play", null, false);
        // The ID is read before Unload because Unload destroys curSkinView and sets it to null.
        int skinId = curSkinView.ID;
        Unload(true);
        gameObject.SetActive(false);
        // With false, the session's main skin prefab is restored instead of the skin shown on this
        // page.
        if (changeSkinToCurrent)
        {
            GameController.Instance.ChangeSkin(skinId, true);
        }
        else
        {
            GameController.Instance.ChangeSkin(GameSession.Instance.MainSkinPrefab, null, true, string.Empty);
        }
        UIController.Instance.Screen = "MAIN";
        UIController.Instance.uiMenu.gameObject.SetActive(true);
        UIController.Instance.uiMenu.InitMain();
        UIController.Instance.ui_menu.gameObject.SetActive(true);
        UIController.Instance.anim.Play("Idle");
    }

    public void OnBackClick()
    {
        if (inactive)
            return;
        UIController.Instance.uiCollection.gameObject.SetActive(true);
        // Looks up the prefab by the preview's ID so the collection opens on the same skin. The
        // collection stays inactive until its transition animation ends.
        UIController.Instance.uiCollection.Init(GameController.Instance.skinsController.FindSkinByID(curSkinView.ID), false);
        UIController.Instance.uiCollection.MakeInactive(true);
        UIController.Instance.anim.Play("UISkinPageToCollection");
        UIController.Instance.Screen = "COLLECTION";
    }

    public void OnShareClick()
    {
        if (inactive)
            return;
        string eventName = "Btn share";
        System.Collections.Generic.Dictionary<string, string> eventParams = new System.Collections.Generic.Dictionary<string, string>();
        eventParams.Add(AnalyticsParams.SCREEN, "SKINPAGE");
        AnalyticsController.LogEvent(eventName, eventParams, false);
        shareSkin.Init(skinPrefab);
        shareSkin.TakeShot(null);
    }

    private void Update()
    {
        // Escape routes through OnBackClick, so it is ignored while the page is inactive.
        if (!initialized)
            return;
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            OnBackClick();
        }
    }

    /// <summary>
    /// Runs at the end of the transition from the collection: hides the collection and re-enables
    /// this page's buttons.
    /// </summary>
    public void OnFromCollectionAnimEnded()
    {
        UIController.Instance.uiCollection.gameObject.SetActive(false);
        MakeActive();
    }
}
