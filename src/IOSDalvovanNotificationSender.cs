/*
 * Bridges to native iOS notification functions linked into the app, through a lazily created
 * singleton component that persists across scene loads. Each public method forwards to its native
 * function only on the iPhone player. On any other platform it logs and returns, so callers in the
 * editor or other builds do not need the native library.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class IOSDalvovanNotificationSender : MonoBehaviour {
	
	/// <summary>
	/// __Internal binds to symbols linked statically into the iOS binary, so each extern name must
	/// match its native symbol exactly.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern void _СlearAllTextQuestNotifications();
	
	[DllImport ("__Internal")]
	private static extern void _ScheduleTextQuestNotification(string message, int delay);

    [DllImport("__Internal")]
    private static extern void _ScheduleTextQuestAnswerNotification(string message, int delay, string firstButtonId, string firstButtonText, string secondButtonId, string secondButtonText);
    static IOSDalvovanNotificationSender _instance;
	/// <summary>
	/// Creates a hidden-purpose GameObject on first access and keeps it alive across scene changes;
	/// no second component is created while this one exists.
	/// </summary>
	public static IOSDalvovanNotificationSender instance{
		get{
			if(_instance == null){
				_instance = new GameObject().AddComponent<IOSDalvovanNotificationSender>();
				_instance.name = "#IOSNotificationSender";
				DontDestroyOnLoad(_instance);
			}
			return _instance;
		}
	}

    public void ScheduleLocalNotification(string message, int delay)
    {
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY SCHEDULING NOTIFICATION IOS");
			return;
		}
        _ScheduleTextQuestNotification(message, delay);
    }

    public void ScheduleLocalNotification(string message, int delay, string firstButtonId, string firstButtonText, string secondButtonId, string secondButtonText)
    {
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY SCHEDULING NOTIFICATION WITH ANSWERS IOS");
			return;
		}
		
        _ScheduleTextQuestAnswerNotification(message, delay, firstButtonId, firstButtonText, secondButtonId, secondButtonText);

    }
	
	
	public void ClearLocalNotifications(){
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY CLEARING ALL NOTIFICATIONS");
			return;
		}
		_СlearAllTextQuestNotifications();
	}
}
