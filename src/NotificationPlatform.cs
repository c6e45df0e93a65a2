/*
 * Keeps one pending notification per id in a dictionary, and decides on pause which of them to
 * hand to a concrete subclass. Entries whose due time has passed are dropped without sending, and
 * the rest are sent but kept. Resume cancels everything already sent through the subclass. Init
 * must run before any other call, since it creates the dictionary.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class NotificationPlatform
{
    protected Dictionary<int, NotificationManager.NotificationData> _notificationDictionary;

    public virtual void Init()
    {
        _notificationDictionary = new Dictionary<int, NotificationManager.NotificationData>();
    }

    public virtual void ScheduleNotification(int nId, TimeSpan nDelay, string nTitle, string nMessage, NotificationManager.NotificationOptions options)
    {
        NotificationManager.NotificationData notificationData = new NotificationManager.NotificationData(nId, nDelay, nTitle, nMessage, options);
        Debug.Log("NotificationPlatform: Schedule notification " + nId + " at : " + notificationData.timeOfNot);
        // Scheduling an existing id replaces the earlier entry instead of throwing on Add.
        if (_notificationDictionary.ContainsKey(nId))
        {
            _notificationDictionary.Remove(nId);
        }
        _notificationDictionary.Add(nId, notificationData);
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public NotificationManager.NotificationData GetNotification(int id)
    {
        if (_notificationDictionary.ContainsKey(id))
        {
            return _notificationDictionary[id];
        }
        return null;
    }

    public void ChangeNotificationTime(int id, float timeReduction)
    {
        if (_notificationDictionary.ContainsKey(id))
        {
            int num = _notificationDictionary[id].ChangeTime(timeReduction);
            // ChangeTime returns 0 or more when the shortened time is already due. Such an entry
            // is removed here and never sent.
            if (num >= 0)
            {
                RemoveNotification(id);
            }
        }
    }

    /// <summary>
    /// Removes only the stored entry. A notification already sent to the device is not cancelled.
    /// </summary>
    public void RemoveNotification(int id)
    {
        if (_notificationDictionary.ContainsKey(id))
        {
            Debug.Log("NotificationPlatform: Remove notification " + id);
            _notificationDictionary.Remove(id);
        }
    }

    public void ApplicationPaused()
    {
        // Expired ids are collected and removed after the loop, because a dictionary cannot be
        // modified while it is being enumerated.
        List<int> list = new List<int>();
        foreach (KeyValuePair<int, NotificationManager.NotificationData> item in _notificationDictionary)
        {
            NotificationManager.NotificationData value = item.Value;
            // Only strictly future entries are sent. Sent entries stay stored, so a later pause
            // sends them again with a shorter delay.
            if (DateTime.Compare(DateTime.Now, value.timeOfNot) < 0)
            {
                Debug.Log("Send notification with id: " + value.id);
                SendNotification(value);
            }
            else
            {
                Debug.Log("notification with id: " + value.id + " has timed out");
                list.Add(value.id);
            }
        }
        for (int i = 0; i < list.Count; i++)
        {
            _notificationDictionary.Remove(list[i]);
        }
    }

    public void ApplicationUnPaused()
    {
        // Cancels on the device only. The dictionary is kept, so the next pause can resend the
        // entries.
        CancelAll();
    }

    /// <summary>
    /// Subclass hook that delivers one notification and returns its id.
    /// </summary>
    protected abstract int SendNotification(NotificationManager.NotificationData notificationData);

    protected abstract void Cancel(int id);

    protected abstract void CancelAll();
}
