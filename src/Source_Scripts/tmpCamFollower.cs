/// <summary>
/// Empty component, also run in edit mode, with no members or behaviour.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class tmpCamFollower : UnityEngine.MonoBehaviour
{
}
