/*
 * Passes each stored notification to an Android Java class as a single static call with flattened
 * arguments, and forwards cancel requests to the same class. The base platform calls these
 * overrides while the app pauses and resumes. Icon and colour are turned into a resource name and
 * a packed integer first.
 */
using System;
using UnityEngine;

public class NotificationAndroid : NotificationPlatform
{
	private const string _fullClassName = "com.hippogames.simpleandroidnotifications.Controller";

	private const string _mainActivityClassName = "com.unity3d.player.UnityPlayerActivity";

	protected override int SendNotification(NotificationManager.NotificationData notificationData)
	{
		// The delay is relative to the moment of sending, so a notification stored three days
		// ahead but sent a day later is passed with about two days.
		TimeSpan t = notificationData.timeOfNot.Subtract(DateTime.Now);
		long delayMs = (long)t.TotalMilliseconds;
		// Booleans go across as 0 or 1, and the message fills two argument slots.
		new AndroidJavaClass("com.hippogames.simpleandroidnotifications.Controller").CallStatic("SetNotification", notificationData.id, delayMs, notificationData.title, notificationData.message, notificationData.message, (!notificationData.sound) ? 0 : 1, (!notificationData.vibrate) ? 0 : 1, (!notificationData.light) ? 0 : 1, "app_icon", GetSmallIconName(notificationData.smallIcon), ColotToInt(notificationData.smallIconColour), "com.unity3d.player.UnityPlayerActivity");
		Debug.Log(string.Concat("NotificationAndroid: Send notification to appear after a delay of: ", t));
		return notificationData.id;
	}

	protected override void Cancel(int id)
	{
		new AndroidJavaClass("com.hippogames.simpleandroidnotifications.Controller").CallStatic("CancelNotification", id);
		Debug.Log("NotificationAndroid: Cancel sent notification with id: " + id);
	}

	protected override void CancelAll()
	{
		new AndroidJavaClass("com.hippogames.simpleandroidnotifications.Controller").CallStatic("CancelAllNotifications");
		Debug.Log("NotificationAndroid: Cancel all sent notifications");
	}

	private string GetSmallIconName(NotificationManager.NotificationIcon icon)
	{
		// For example, NotificationIcon.Message becomes "anp_message".
		return "anp_" + icon.ToString().ToLower();
	}

	private int ColotToInt(Color color)
	{
		Color32 color2 = color;
		// Packs the colour as 0xRRGGBB, dropping alpha. Pure red converts to r=255, g=0, b=0,
		// giving 255*65536 = 16711680; the default black gives 0.
		return color2.r * 65536 + color2.g * 256 + color2.b;
	}
}
