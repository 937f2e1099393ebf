using UnityEngine;

// A skin's theme (on the prefab at Player.ThemePath): its lamp for night roads, and whether the sky stops with the player.
public class Theme : MonoBehaviour
{
    public GameObject Lamp;
    public bool DisableLamp;
    public bool SkyStopOnPlayerStand;
}
