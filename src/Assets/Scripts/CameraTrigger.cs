/*
 * When a Player-tagged collider enters during live play, sets the main camera to smooth movement
 * with this trigger's offset, optionally disabling it, then calls ObjectsPool.Remove on this
 * object.
 */
using UnityEngine;

public class CameraTrigger : MonoBehaviour {
	public Vector3 offset;
	public bool DisableFollow=true;
	void OnTriggerEnter(Collider coll)
	{
		if (coll.tag=="Player"){
			var gC=GameController.Instance;
			if (gC.IsGamePaused||gC.IsGameOvered)return;
			if (DisableFollow)
				gC.mainCamera.enabled=false;
			gC.mainCamera.smooth=true;
			gC.mainCamera.offset=offset;
			ObjectsPool.Remove(gameObject);
		}
	}
}
