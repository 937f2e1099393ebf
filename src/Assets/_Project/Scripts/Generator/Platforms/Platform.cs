/*
 * A platform with no behavior beyond PlatformBase.
 */
using UnityEngine;

public class Platform : PlatformBase
{
}
