/*
 * Keeps an integer selection in 0..maxValue and eases the float smoothValue toward it each frame.
 * Setup clamps startValue into range, snaps smoothValue to it and zeroes the velocity. Update uses
 * unscaled time, so the easing still runs while Time.timeScale is zero.
 */
using UnityEngine;

public class SwipeControl : MonoBehaviour
{
    public bool allowInput = true;
    public bool skipAutoSetup = false;
    public bool clickEdgeToSwitch = true;

    public int startValue = 0;
    public int currentValue = 0;
    public int maxValue = 0;
    public float smoothValue = 0f;
    public float partWidth = 0f;

    public float smoothTime = 0.2f;
    public float maxSpeed = 20f;
    public float kLen = 3f;
    public float kVel = 0.5f;
    public int LastMouseDataSize = 5;

    private float smoothVelocity;

    private void Start()
    {
        if (!skipAutoSetup)
            Setup();
    }

    public void SetMouseRect(Rect rect)
    {
    }

    public void Setup()
    {
        currentValue = Mathf.Clamp(startValue, 0, maxValue);
        smoothValue = currentValue;
        smoothVelocity = 0f;
    }

    private void Update()
    {
        smoothValue = Mathf.SmoothDamp(smoothValue, currentValue, ref smoothVelocity, smoothTime, maxSpeed, Time.unscaledDeltaTime);
    }
}
