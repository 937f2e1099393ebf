/*
 * Raises OnClick for this object when a mouse press and release on its collider count as a click.
 * The pointer must move no more than MinMouseMove pixels and stay pressed no longer than
 * MaxClickTime seconds. OnMouseDown records the starting position and time, and OnMouseUp checks
 * both limits. Timing uses Time.time, which stops advancing while Time.timeScale is 0.
 */
using UnityEngine;

public class ClickDetector : MonoBehaviour
{
    public delegate void ClickEvent(GameObject sender);

    private Vector3 mousePos;
    private float mouseDownTime;

    public ClickEvent OnClick;
    public float MinMouseMove = 5f;
    public float MaxClickTime = 1;


    void OnMouseDown()
    {
        mousePos = Input.mousePosition;
        mouseDownTime = Time.time;
    }

    void OnMouseUp()
    {
        if (OnClick != null)
        {
            // MinMouseMove is the upper limit for movement here, so a drag of 6 pixels with the
            // default value of 5 produces no click.
            if ((Input.mousePosition - mousePos).magnitude <= MinMouseMove && (Time.time - mouseDownTime) <= MaxClickTime)
            {
                OnClick(this.gameObject);
            }
        }
    }
}
