// Stand-in for the device (the engine is not rebuilt): Input, Touch, UnityEngine.Screen,
// TouchScreenKeyboard, ScreenCapture and the Android bridge. The start feeds the player's presses
// as commands; only a drag moves the pointer (one finger, seen as the mouse); the screen is a phone's,
// 1080x1920 in portrait; a screenshot is a blank PNG; Android calls are logged.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Input
	{
		// The pointer the start moves; a press or release counts in the frame after it was set.
		internal static Vector3 s_mousePosition;
		internal static bool s_mouseHeld;
		internal static int s_mouseChangedFrame = -1;

		public static Vector3 mousePosition { get { return s_mousePosition; } }
		public static Touch[] touches { get { return Array.Empty<Touch>(); } }
		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && s_mouseChangedFrame == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_mouseHeld && s_mouseChangedFrame == Time.frameCount; }
		public static float GetAxisRaw(string axisName) { return 0f; }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	// ------------------------------------------------------
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	// The on-screen keyboard is never shown, so it covers no area.
	public class TouchScreenKeyboard
	{
		public static Rect area { get { return new Rect(0f, 0f, 0f, 0f); } }
	}

	public static class ScreenCapture
	{
		// A relative path is under Application.persistentDataPath, as on a phone.
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.Combine(Application.persistentDataPath, filename);
			var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, texture.EncodeToPNG());
		}
	}

	// ------------------------------------------------------
	public class AndroidJavaObject
	{
		readonly string _className;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("Android " + _className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
