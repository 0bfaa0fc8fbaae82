// Stand-ins for the plugins: SA_Singleton / UM_NotificationController (local notifications: kept in
// a list and printed, none is shown) and OneSignal (push: Init is kept and printed, nothing is sent).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }
}

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
    public class Notification
    {
        public int id;
        public string title;
        public string message;
        public int seconds;
    }

    public readonly List<Notification> scheduled = new List<Notification>();
    int lastId;

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        scheduled.Add(new Notification { id = ++lastId, title = title, message = message, seconds = seconds });
        Console.WriteLine("Notification in " + seconds + " s: " + title + ": " + message);
        return lastId;
    }

    public void CancelAllLocalNotifications()
    {
        Console.WriteLine("Notifications cancelled" + (scheduled.Count > 0 ? ": " + scheduled.Count : string.Empty));
        scheduled.Clear();
    }
}

public static class OneSignal
{
    public static string appId;
    public static string googleProjectNumber;

    public static void Init(string appId, string googleProjectNumber)
    {
        OneSignal.appId = appId;
        OneSignal.googleProjectNumber = googleProjectNumber;
        Console.WriteLine("OneSignal: push service started for " + appId);
    }
}
