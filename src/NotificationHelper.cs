/*
 * Schedules three localized reminders, due three, five and ten days ahead, each time the
 * application is paused. It then hands the pause or resume to the notification manager, which
 * sends or cancels the real notifications. Each reminder uses the manager's default options. On
 * start it drops any stored entries for the three ids.
 */
using UnityEngine;

public class NotificationHelper : MonoBehaviour
{
    [SerializeField]
    public string threeDayTitleKey;

    [SerializeField]
    public string threeDayMessageKey;

    /// <summary>
    /// Fixed ids of the three reminders; scheduling an id again replaces the earlier one.
    /// </summary>
    private const int _threeDayID = 0;

    [SerializeField]
    public string fiveDayTitleKey;

    [SerializeField]
    public string fiveDayMessageKey;

    private const int _fiveDayID = 1;

    [SerializeField]
    public string tenDayTitleKey;

    [SerializeField]
    public string tenDayMessageKey;

    private const int _tenDayID = 2;

    private void Awake()
    {
    }

    private void Start()
    {
        // This removes entries only from the manager's dictionary. Notifications already handed to
        // Android are cancelled by the manager on resume, not here.
        NotificationManager.Instance.RemoveNotification(_threeDayID);
        NotificationManager.Instance.RemoveNotification(_fiveDayID);
        NotificationManager.Instance.RemoveNotification(_tenDayID);
    }

    private void SendThreeDayNotification()
    {
        // The delay is counted from the pause, so each pause pushes the reminder three days past
        // that moment.
        System.TimeSpan delay = System.TimeSpan.FromDays(3.0);
        string title = LocalizationManager.Localize(threeDayTitleKey, null);
        string message = LocalizationManager.Localize(threeDayMessageKey, null);
        NotificationManager.NotificationOptions options = NotificationManager.CreateNotificationOptions();
        NotificationManager.Instance.ScheduleNotification(_threeDayID, delay, title, message, options);
    }

    private void SendFiveDayNotification()
    {
        System.TimeSpan delay = System.TimeSpan.FromDays(5.0);
        string title = LocalizationManager.Localize(fiveDayTitleKey, null);
        string message = LocalizationManager.Localize(fiveDayMessageKey, null);
        NotificationManager.NotificationOptions options = NotificationManager.CreateNotificationOptions();
        NotificationManager.Instance.ScheduleNotification(_fiveDayID, delay, title, message, options);
    }

    private void SendTenDayNotification()
    {
        System.TimeSpan delay = System.TimeSpan.FromDays(10.0);
        string title = LocalizationManager.Localize(tenDayTitleKey, null);
        string message = LocalizationManager.Localize(tenDayMessageKey, null);
        NotificationManager.NotificationOptions options = NotificationManager.CreateNotificationOptions();
        NotificationManager.Instance.ScheduleNotification(_tenDayID, delay, title, message, options);
    }

    /// <summary>
    /// The reminders must be scheduled before ApplicationHasPaused, because only entries already
    /// stored at that call are sent. On resume, only the manager call runs, and it cancels every
    /// sent notification.
    /// </summary>
    private void OnApplicationPause(bool pausedStatus)
    {
        if (pausedStatus)
        {
            SendThreeDayNotification();
            SendFiveDayNotification();
            SendTenDayNotification();
        }
        NotificationManager.Instance.ApplicationHasPaused(pausedStatus);
    }
}
