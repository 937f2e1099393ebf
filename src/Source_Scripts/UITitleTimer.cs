/// <summary>
/// Mirrors the session's remaining skin time on a child text label. It subscribes once in Awake
/// and, on each change, updates only while the title's renderer is visible; the renderer is fetched
/// lazily from the title visual. Enabling the component refreshes the label unconditionally.
/// </summary>
public class UITitleTimer : UnityEngine.MonoBehaviour
{
    private UnityEngine.UI.Text lbl_time;
    public UnityEngine.Renderer rnd;

    private void Awake()
    {
        lbl_time = GetComponentInChildren<UnityEngine.UI.Text>();
        GameSession.Instance.OnSkinTimeLeftChanged += OnSkinTimeChanged;
        lbl_time.text = GameSession.TimeLeftString;
    }

    private void OnSkinTimeChanged()
    {
        if (!rnd)
        {
            rnd = GameController.Instance.Title.Visual.GetComponentInChildren<UnityEngine.Renderer>();
        }
        if (!rnd || !rnd.isVisible)
            return;
        UpdateLabel();
    }

    public void UpdateLabel()
    {
        lbl_time.text = GameSession.TimeLeftString;
    }

    public void OnEnable()
    {
        UpdateLabel();
    }
}
