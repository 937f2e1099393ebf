/*
 * Places the title and picks its day or night visual. The first RememberDefault call, from Awake
 * or from either public method, records the starting pose. ApplyLevelPos moves the title to the
 * current player's level's custom pose when that level asks for one, and otherwise back to the
 * recorded pose.
 */
using UnityEngine;

public class TitleObject : MonoBehaviour
{
    public GameObject Visual;
    public GameObject NightVisual;

    private Vector3 defaultPos;
    private Quaternion defaultRot;
    private bool placed;

    void Awake()
    {
        RememberDefault();
    }

    void RememberDefault()
    {
        if (placed)
        {
            return;
        }
        // The flag keeps the pose recorded only once, so later moves never replace the starting
        // pose.
        placed = true;
        defaultPos = transform.position;
        defaultRot = transform.rotation;
    }

    public void ApplyLevelPos()
    {
        // Records the pose here too, in case this runs before Awake.
        RememberDefault();
        Player player = GameController.Instance.player;
        Level level = player ? player.level : null;
        // With no player or no level, the recorded default pose is used.
        if (level && level.UseCustomTitlePos)
        {
            transform.position = level.CustomTitlePos;
            transform.rotation = Quaternion.Euler(level.CustomTitleRot);
        }
        else
        {
            transform.position = defaultPos;
            transform.rotation = defaultRot;
        }
    }

    // initialScreen: the first start, before a skin is picked: the title stands at its own place.
    public void SwitchVisual(bool nightMode, bool initialScreen = false)
    {
        if (Visual)
        {
            // Without a NightVisual, Visual stays on at night, so the title is never left with no
            // visual.
            Visual.SetActive(!nightMode || !NightVisual);
        }
        if (NightVisual)
        {
            NightVisual.SetActive(nightMode);
        }
        if (initialScreen)
        {
            RememberDefault();
            transform.position = defaultPos;
            transform.rotation = defaultRot;
        }
    }
}
