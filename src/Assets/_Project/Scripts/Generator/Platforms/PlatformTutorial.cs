using UnityEngine;

// Shows the swipe tutorial when the player reaches it (tutorial levels).
public class PlatformTutorial : PlatformBase
{
    public static TutorialType currentActiveTutorial;

    public TutorialType Type;

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (!player || player.IsDead || !GameController.Instance.CanTutorialBeShown || UIController.Instance.IsTutorialShown)
        {
            return;
        }

        currentActiveTutorial = Type;
        UIController.Instance.ShowTutorial(Type);
    }
}
