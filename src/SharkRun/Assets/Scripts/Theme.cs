/*
 * Holds per-theme settings as component fields: a lamp object and two flags.
 */
using UnityEngine;

public class Theme : MonoBehaviour
{
    public GameObject Lamp;
    public bool DisableLamp;
    public bool SkyStopOnPlayerStand;
}
