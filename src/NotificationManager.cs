/*
 * Singleton front end that stores notification requests and sends them through one platform
 * object. It forwards each call to that object. Requests are turned into NotificationData, which
 * holds an absolute due time. The object is created and initialised in Awake, which must run
 * before any scheduling call.
 */
using System;
using UnityEngine;

public class NotificationManager : SingletonBehaviour<NotificationManager>
{
	public struct NotificationOptions
	{
		public bool sound;

		public bool light;

		public bool vibrate;

		public NotificationIcon smallIcon;

		/// <summary>
		/// x, y and z are read as red, green and blue.
		/// </summary>
		public Vector3 smallIconColour;
	}

	public class NotificationData
	{
		public int id;

		public DateTime timeOfNot;

		public string title;

		public string message;

		public bool sound;

		public bool light;

		public bool vibrate;

		public NotificationIcon smallIcon;

		public Color smallIconColour;

		public NotificationData(int nId, TimeSpan nDelay, string nTitle, string nMessage, NotificationOptions options)
		{
			id = nId;
			// Converts the relative delay into an absolute local time at construction, so later
			// checks compare against DateTime.Now.
			timeOfNot = DateTime.Now.Add(nDelay);
			title = nTitle;
			message = nMessage;
			sound = options.sound;
			light = options.light;
			vibrate = options.vibrate;
			smallIcon = options.smallIcon;
			// Alpha is left at the Color constructor's default of 1.
			smallIconColour = new Color(options.smallIconColour.x, options.smallIconColour.y, options.smallIconColour.z);
		}

		public int ChangeTime(float decrease)
		{
			// A positive decrease moves the due time earlier. For example, 60 moves it one minute
			// sooner, and a negative value delays it.
			timeOfNot = timeOfNot.AddSeconds(0f - decrease);
			Debug.Log("NotificationPlatform: Change notification " + id + " time by " + decrease + ", time is now : " + timeOfNot);
			// Returns 0 or more once now is at or past the new due time. The platform removes the
			// entry in that case.
			return DateTime.Compare(DateTime.Now, timeOfNot);
		}
	}

	public enum NotificationIcon
	{
		Bell = 0,
		Clock = 1,
		Event = 2,
		Heart = 3,
		Message = 4,
		Star = 5
	}

	private NotificationPlatform _notifPlatform;

	protected override void Awake()
	{
		base.Awake();
		_notifPlatform = GetNotificationPlatform();
		_notifPlatform.Init();
	}

	private NotificationPlatform GetNotificationPlatform()
	{
		// Always returns the Android implementation, whatever the running platform.
		return new NotificationAndroid();
	}

	public void ScheduleNotification(int id, TimeSpan delay, string title, string message, NotificationOptions options)
	{
		_notifPlatform.ScheduleNotification(id, delay, title, message, options);
	}

	public NotificationData GetNotification(int id)
	{
		return _notifPlatform.GetNotification(id);
	}

	public void ChangeNotificationTime(int id, float timeReduction)
	{
		_notifPlatform.ChangeNotificationTime(id, timeReduction);
	}

	public void RemoveNotification(int id)
	{
		_notifPlatform.RemoveNotification(id);
	}

	public static NotificationOptions CreateNotificationOptions()
	{
		NotificationOptions result = default(NotificationOptions);
		result.sound = true;
		result.light = true;
		result.vibrate = true;
		result.smallIcon = NotificationIcon.Message;
		// Zero gives black, which packs to the colour integer 0.
		result.smallIconColour = Vector3.zero;
		return result;
	}

	public void ApplicationHasPaused(bool pauseStatus)
	{
		if (pauseStatus)
		{
			_notifPlatform.ApplicationPaused();
		}
		else
		{
			_notifPlatform.ApplicationUnPaused();
		}
	}
}
