/*
 * Moves a platform up and down with the shared `MusicVisualizer` value, easing toward the target
 * height with `SmoothDamp`. It also keeps the shared count of visible platforms correct as
 * renderers enter or leave view and as the component is enabled or disabled.
 */
using UnityEngine;

public class MusicPlatformMover : MonoBehaviour {

    public float SmoothTime = 0.08f;

    Vector3 targetPos;

    Vector3 startPosition;

    Vector3 vel;

    Renderer rnd;
    private float prev;
    private bool isVisible;

    // Use this for initialization
    void Start () {
        startPosition = transform.localPosition;
    }
    
    // Update is called once per frame
    void Update () {

        // The target is recomputed only when the value changes, so the random offset is drawn once
        // per new value rather than every frame.
        if (MusicVisualizer.MusicVisualValue != prev)
        {
            prev = MusicVisualizer.MusicVisualValue;

            targetPos = startPosition;
            targetPos.y = startPosition.y + prev;
            // This local float shadows the `Renderer` field `rnd` inside this block only.
            float rnd = MusicVisualizer.RandomHeight;
            if (rnd != 0)
                targetPos.y += UnityEngine.Random.Range(-rnd, rnd);
        }

	    // `vel` carries the damping velocity between frames, so it must persist in a field.
	    transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPos, ref vel, SmoothTime);
	}

    void OnBecameVisible()
    {
        // The flag ensures each platform is counted once, whether this runs from `OnEnable` or
        // from the renderer's callback.
        if (isVisible)
            return;

        if (enabled)
        {
            MusicVisualizer.VisibleMusicPlatformsCount++;
            isVisible = true;
        }
    }

    void OnBecameInvisible()
    {
        if (isVisible)
        {
            MusicVisualizer.VisibleMusicPlatformsCount--;
            // The shared count is clamped so that it never drops below zero.
            if (MusicVisualizer.VisibleMusicPlatformsCount < 0)
                MusicVisualizer.VisibleMusicPlatformsCount = 0;

            isVisible = false;
        }
    }

    void OnDisable()
    {
        // Disabling counts as leaving view; `OnEnable` adds the platform back if its renderer is
        // visible.
        OnBecameInvisible();
    }

    void OnEnable()
    {
        if (!rnd)
            rnd = GetComponent<Renderer>();

        if (rnd && rnd.isVisible)
        {
            OnBecameVisible();
        }
    }
}
