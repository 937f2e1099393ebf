using UnityEngine;

// Across the road past the level's last row: the player who reaches it has completed the level.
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
