/*
 * Each frame after the updates, casts a ray from the main camera to the target. The first collider
 * on FadeLayers hit before the target has its renderer's material alpha set to FadedAlpha. Only
 * one renderer is faded at a time. Its original colour is restored when the blocker changes, when
 * the target or camera is missing, or when the component is disabled.
 */
using UnityEngine;

public class ObjectsFader : MonoBehaviour
{
    public Transform target;
    public float FadedAlpha = 0.3f;
    public string[] FadeLayers = { "Default", "Ground" };

    private Renderer faded;
    private Color originalColor;

    void LateUpdate()
    {
        Camera cam = Camera.main;
        if (!target || !cam)
        {
            Restore();
            return;
        }

        Vector3 from = cam.transform.position;
        Vector3 to = target.position - from;
        RaycastHit hit;
        Renderer blocking = null;
        // The ray stops at the target's distance. A hit counts only when its collider's transform
        // is not the target itself.
        if (Physics.Raycast(from, to, out hit, to.magnitude, LayerMask.GetMask(FadeLayers)) && hit.collider.transform != target)
        {
            blocking = hit.collider.GetComponentInChildren<Renderer>();
        }

        // The same blocker stays faded without storing its colour again.
        if (blocking == faded)
        {
            return;
        }

        Restore();
        if (blocking && blocking.material != null)
        {
            faded = blocking;
            // The colour is saved before fading so that Restore can put it back.
            originalColor = blocking.material.color;
            Color c = originalColor;
            c.a = FadedAlpha;
            blocking.material.color = c;
        }
    }

    void OnDisable()
    {
        Restore();
    }

    void Restore()
    {
        if (faded && faded.material != null)
        {
            faded.material.color = originalColor;
        }
        faded = null;
    }
}
