// Stand-in for UnityEngine.Application (the engine is not rebuilt): the start is the player on a
// device, not the editor; persistentDataPath is the save folder that the start sets.
namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = "save";
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			ScreenCapture.CaptureScreenshot(filename);
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Polish = 27,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		ChineseSimplified = 40,
		ChineseTraditional = 41
	}
}
