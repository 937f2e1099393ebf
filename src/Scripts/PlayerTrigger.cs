/*
 * Turns a live Player to this trigger's Rotation and Direction when it enters during unpaused
 * play, then removes the trigger through ObjectsPool so it fires once. With DontChangeDirInLastCol
 * set, a player in its row's last column is ignored and the trigger stays.
 */
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
    public Vector3 Direction;
    public Quaternion Rotation;
    public bool DontChangeDirInLastCol;

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (!player || player.IsDead)
        {
            return;
        }

        var gC = GameController.Instance;
        if (gC.IsGamePaused || gC.IsGameOvered)
        {
            return;
        }

        if (DontChangeDirInLastCol && player.currentRow && player.CurrentCol == player.currentRow.ColsCount - 1)
        {
            return;
        }

        player.ChangeDirection(Rotation, Direction, true);
        ObjectsPool.Remove(gameObject);
    }
}
