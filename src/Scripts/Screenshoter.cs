using UnityEngine;

// A developer's screenshot helper kept on the GameController (GameController.screenshoter); nothing calls it here.
public class Screenshoter : MonoBehaviour
{
}
