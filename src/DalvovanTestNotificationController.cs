/*
 * Schedules a test iOS notification with delay 5 that echoes the chosen message and offers two
 * answer buttons.
 */
using UnityEngine;

public class DalvovanTestNotificationController : MonoBehaviour {

    public void DalvovanSchedule(string message)
    {
        Debug.Log("PIDRILA");
        IOSDalvovanNotificationSender.instance.ScheduleLocalNotification("YOU CHOSE " + message, 5, "dalvovanId0", "Continue", "dalvovanId1", "Fuck you");
    }
}
