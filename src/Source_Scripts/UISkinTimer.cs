/// <summary>
/// Shows the remaining skin time as text and a radial fill, next to a 3D model of the session's
/// main skin. Init subscribes once to main-skin changes for the object's lifetime. The time-changed
/// handler is added in OnEnable and removed in OnDisable. Start calls Init and then OnEnable
/// directly, because Unity's first OnEnable runs before Start, while isInited is still false.
/// </summary>
public class UISkinTimer : UnityEngine.MonoBehaviour
{
    private Player skin;
    public UnityEngine.UI.Text lbl_time;
    public UnityEngine.UI.Image img_circle;
    public UnityEngine.Transform skinContainer;
    private bool isInited;
    public UnityEngine.AudioClip addTimeSound;
    public UnityEngine.RectTransform innerContainer;
    public UnityEngine.ParticleSystem psAddtimeEnd;
    private UnityEngine.Animator anim;

    private void Start()
    {
        Init();
        OnEnable();
        anim = GetComponent<UnityEngine.Animator>();
    }

    public void Init()
    {
        if (isInited)
            return;
        isInited = true;
        GameSession.Instance.OnMainSkinChanged += OnSkinChanged;
    }

    private void OnEnable()
    {
        if (!isInited)
            return;
        // Refreshes the time at once on enable so the display does not wait for the next change
        // event.
        GameSession.Instance.OnSkinTimeLeftChanged += OnSkinTimeChanged;
        OnSkinTimeChanged();
        SpawnModel();
        psAddtimeEnd.Stop();
        // With the special offer on, both the label and the circle are hidden. Otherwise only the
        // circle is forced visible, and the label's state is left to ShowTime and HideTime.
        if (GameSession.Instance.SpecialOfferEnabled)
        {
            lbl_time.gameObject.SetActive(false);
            img_circle.gameObject.SetActive(false);
        }
        else
        {
            img_circle.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        GameSession.Instance.OnSkinTimeLeftChanged -= OnSkinTimeChanged;
    }

    private void OnSkinTimeChanged()
    {
        lbl_time.text = GameSession.TimeLeftString;
        if (img_circle)
        {
            img_circle.fillAmount = GameSession.TimeLeftRatio;
        }
    }

    private void OnSkinChanged()
    {
        if (skin)
        {
            // Keeps the current model when there is no main skin or its ID already matches;
            // otherwise it destroys the model and spawns the new main skin.
            if (!GameSession.Instance.MainSkinPrefab || skin.ID == GameSession.Instance.MainSkinPrefab.ID)
                return;
            UnityEngine.Object.Destroy(skin.gameObject);
            skin = null;
        }
        SpawnModel();
    }

    public void SpawnModel()
    {
        // Spawns only when no model exists and a main skin is set.
        if (skin || !GameSession.Instance.MainSkinPrefab)
            return;
        skin = UIController.Instance.SpawnSkinForUI(GameSession.Instance.MainSkinPrefab, skinContainer, true, false);
    }

    public void HideTime()
    {
        lbl_time.gameObject.SetActive(false);
    }

    public void ShowTime()
    {
        if (!GameSession.Instance.SpecialOfferEnabled)
        {
            lbl_time.gameObject.SetActive(true);
        }
    }

    public void StartTimeRefill()
    {
        // Skips the sound and animation when the timer is not active in the hierarchy.
        if (!gameObject.activeInHierarchy)
            return;
        SfxController.PlaySound(addTimeSound, null, true, false);
        anim.Play("UITimerScale", 0, 0f);
    }

    public void StopTimeRefill()
    {
        SfxController.StopSound(null);
        psAddtimeEnd.Play();
    }

    public void SetTimerY(float val)
    {
        // The vertical offset is ignored while the PAUSE screen is shown.
        if (UIController.Instance.Screen == "PAUSE")
            return;
        UnityEngine.Vector2 pos = innerContainer.anchoredPosition;
        pos.y = val;
        innerContainer.anchoredPosition = pos;
    }
}
