/*
 * Forwards ShowReward and ShowCounters calls on this component to the UIController singleton's
 * uiDailyComplete object.
 */
using UnityEngine;

public class DailyBoxAnimProxy : MonoBehaviour 
{
    public void ShowReward()
    {
        UIController.Instance.uiDailyComplete.ShowReward();
    }

    public void ShowCounters()
    {
        UIController.Instance.uiDailyComplete.ShowCounters();
    }
}
