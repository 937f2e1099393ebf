using System;
using UnityEngine;

public class Crystal : MonoBehaviour
{
    // the crystal's bit among the level's three (0 past them)
    [NonSerialized]
    public uint Position;

    void OnTriggerEnter(Collider coll)
    {
        Player player = coll.GetComponent<Player>();
        if (!player || player.IsDead || GameController.Instance.IsGameOvered)
        {
            return;
        }

        GameController.Instance.AddCoin(Position);
        gameObject.SetActive(false);
    }
}
