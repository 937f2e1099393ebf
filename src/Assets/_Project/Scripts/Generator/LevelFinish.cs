/*
 * Ends the level when a live Player enters the trigger, unless the game is already over.
 */
using UnityEngine;

public class LevelFinish : MonoBehaviour
{
    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (!player || player.IsDead || GameController.Instance.IsGameOvered)
        {
            return;
        }

        GameController.Instance.LevelComplete();
    }
}
