/*
 * Flips an on/off state on each click of this object's Button, and shows the child named On or Off
 * to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    private bool isOn;

    void Awake()
    {
        Button button = GetComponent<Button>();
        if (button)
        {
            button.onClick.AddListener(() => IsON = !IsON);
        }
    }

    public bool IsON
    {
        get { return isOn; }
        set
        {
            isOn = value;
            Transform on = transform.Find("On");
            Transform off = transform.Find("Off");
            // A missing child is skipped, so either child can be absent. Before the first set,
            // neither child is touched.
            if (on)
            {
                on.gameObject.SetActive(isOn);
            }
            if (off)
            {
                off.gameObject.SetActive(!isOn);
            }
        }
    }
}
