using System.Collections.Generic;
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

    private Rect mouseRect;
    private float smoothVelocity;
    private bool dragging;
    private float dragStartX;
    private List<Vector2> lastMouseData = new List<Vector2>();

    private void Start()
    {
        if (!skipAutoSetup)
            Setup();
    }

    public void SetMouseRect(Rect rect)
    {
        mouseRect = rect;
    }

    public void Setup()
    {
        if (mouseRect.width <= 0f)
            mouseRect = new Rect(0f, 0f, Screen.width, Screen.height);
        currentValue = Mathf.Clamp(startValue, 0, maxValue);
        smoothValue = currentValue;
        smoothVelocity = 0f;
        dragging = false;
    }

    private void Update()
    {
        if (allowInput)
            HandleInput();
        smoothValue = Mathf.SmoothDamp(smoothValue, currentValue, ref smoothVelocity, smoothTime, maxSpeed, Time.unscaledDeltaTime);
    }

    private void HandleInput()
    {
        Vector2 mouse = Input.mousePosition;
        if (Input.GetMouseButtonDown(0) && mouseRect.Contains(mouse))
        {
            dragging = true;
            dragStartX = mouse.x;
            lastMouseData.Clear();
        }
        if (!dragging)
            return;

        lastMouseData.Add(new Vector2(mouse.x, Time.unscaledTime));
        if (lastMouseData.Count > Mathf.Max(2, LastMouseDataSize))
            lastMouseData.RemoveAt(0);
        if (!Input.GetMouseButtonUp(0))
            return;
        dragging = false;

        float dragged = (dragStartX - mouse.x) / mouseRect.width;
        float pages;
        if (clickEdgeToSwitch && Mathf.Abs(dragged) < 0.02f)
        {
            float edge = mouseRect.width * 0.2f;
            pages = mouse.x < mouseRect.xMin + edge ? -1f : mouse.x > mouseRect.xMax - edge ? 1f : 0f;
        }
        else
        {
            Vector2 first = lastMouseData[0];
            Vector2 last = lastMouseData[lastMouseData.Count - 1];
            float speed = last.y > first.y ? (first.x - last.x) / mouseRect.width / (last.y - first.y) : 0f;
            pages = dragged * kLen + speed * kVel;
        }
        currentValue = Mathf.Clamp(currentValue + Mathf.RoundToInt(pages), 0, maxValue);
    }
}
