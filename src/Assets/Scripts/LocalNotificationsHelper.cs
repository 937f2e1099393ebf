/*
 * Schedules Android local notifications through AndroidNotificationManager and can cancel them.
 * ScheduleNotification holds requests in a static pending list while
 * IsNotificationPermissionRequested is false, and RequestNotificationsPermission schedules and
 * clears that list.
 */
using System;
using System.Collections.Generic;

using SA.Common.Util;
using SA.Common.Pattern;
using UnityEngine;

public class LocalNotificationsHelper
{
    public static bool IsNotificationPermissionRequested {
        get
        {
            // Always true, so ScheduleNotification schedules directly.
            return true;
        }
    }

    public static void RequestNotificationsPermission()
    {
        if (IsNotificationPermissionRequested)
            return;

        PlayerPrefsX.SetBool("IsNotificationPermissionRequested", true);
        PlayerPrefs.Save();

        // A copy of the list is iterated, then the list is cleared.
        foreach (var param in pending.ToArray())
        {
            ScheduleNotification(param.delay, param.text);
            Debug.Log("Delayed notification scheduled " + param.text);
        }
        pending.Clear();
    }

    public static void CancelLocalNotifications() {
		if (AndroidNotificationManager.Instance != null) {
			AndroidNotificationManager.Instance.CancelAllLocalNotifications ();
            // After cancelling all notifications, it also cancels each pending one that was loaded
            // back by id.
            List<LocalNotificationTemplate> allPendingEvents = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
            Debug.Log( "CancelLocalNotifications: " + allPendingEvents.Count);

            foreach(var notification in allPendingEvents) {
                AndroidNotificationManager.Instance.CancelLocalNotification(notification.id, true);
            }
		}
    }

    public static void ScheduleNotification(double delay, string text)
    {
        if (!IsNotificationPermissionRequested)
        {
            var n = new NotificationParams { delay = delay, text = text };
            Debug.Log("Delayed notification " + text);
            pending.Add(n);
            return;
        }

		if (AndroidNotificationManager.Instance) {
			// Each notification gets a fresh id; delay is cast to int, so any fraction is dropped.
			// It fires once and is not shown while the app is in the foreground.
			AndroidNotificationBuilder notif = new AndroidNotificationBuilder (IdFactory.NextId, Application.productName, text, (int)delay);
			notif.SetRepeating (false);
			notif.ShowIfAppIsForeground (false);

			AndroidNotificationManager.Instance.ScheduleLocalNotification (notif);
		}
    }

    struct NotificationParams
    {
        public double delay;
        public string text;
    }

    /// <summary>
    /// Shared by all callers and kept only in memory, so queued requests are lost when the app
    /// exits.
    /// </summary>
    static List<NotificationParams> pending = new List<NotificationParams>();
}
