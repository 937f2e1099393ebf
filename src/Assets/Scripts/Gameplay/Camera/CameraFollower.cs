using UnityEngine;

public class CameraFollower : MonoBehaviour {

	public Transform target;
	public Vector3 offset;
    public bool useOffsetZ;
    public bool smooth;
    public float smoothness;
    public float ScaleDist = 1;

    /// <summary>
    /// Moves this transform toward target.position + offset × ScaleDist every frame. The z position
    /// is kept unless useOffsetZ is set. When smooth is on, the camera covers only a fraction of
    /// the remaining distance each frame, and SpeedUpCamera scales that fraction for a limited
    /// time.
    /// </summary>
    void Update() {
        if (target == null)
            return;

        Vector3 wantedPosition = target.position + offset * ScaleDist;
        if (!useOffsetZ)
            wantedPosition.z = transform.position.z;

        if (smooth) {
            // The 1 - exp(-20·dt) term keeps the catch-up rate roughly independent of frame rate.
            // At 60 fps it is about 0.28, so with smoothness 1 the camera covers 28% of the gap
            // per frame. Mathf.Lerp clamps its factor to 1, so large smoothness values make the
            // camera snap to the target.
            var lerp = smoothness * (1.0f - Mathf.Exp(-20 * Time.deltaTime));
            wantedPosition.x = Mathf.Lerp(transform.position.x, wantedPosition.x, lerp);
            wantedPosition.y = Mathf.Lerp(transform.position.y, wantedPosition.y, lerp);
            if (useOffsetZ) {
                wantedPosition.z = Mathf.Lerp(transform.position.z, wantedPosition.z, lerp);
            }
        }
        transform.position = wantedPosition;
    }

    /// <summary>
    /// Multiplies smoothness now and divides it by the same factor once duration has elapsed.
    /// Overlapping calls therefore each undo only their own factor.
    /// </summary>
    public void SpeedUpCamera(float duration = 1, float multiplier = 3) {
        smoothness = smoothness *  multiplier;
        StartCoroutine(Timer.Start(duration, false, () => {
            smoothness = smoothness / multiplier;
           
        })  );
    }
}
