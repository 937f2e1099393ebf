/*
 * Shows a tutorial the first time a live Player enters, if the game allows tutorials and none is
 * on screen. Every tutorial platform in the same row is marked shown at once, so a row fires one
 * tutorial only. The shown type is kept in a static field, and each spawn re-arms the platform.
 */
using UnityEngine;

public class PlatformTutorial : PlatformBase
{
    public static TutorialType currentActiveTutorial;

    public TutorialType Type;

    private bool shown;

    public override void OnSpawned(PlatformsRow row)
    {
        base.OnSpawned(row);
        shown = false;
    }

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (shown || !player || player.IsDead || !GameController.Instance.CanTutorialBeShown || UIController.Instance.IsTutorialShown)
        {
            return;
        }

        foreach (var platform in parentRow.Platforms)
        {
            var tutorial = platform as PlatformTutorial;
            if (tutorial)
            {
                tutorial.shown = true;
            }
        }

        currentActiveTutorial = Type;
        UIController.Instance.ShowTutorial(Type);
    }
}
