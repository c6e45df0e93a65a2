// Stand-in for the NativeShare plugin (the device share sheet; not served): logs the share and keeps
// the last one for tests to read.
using UnityEngine;

public static class NativeShare
{
	public static string LastBody { get; private set; }
	public static string LastFilePath { get; private set; }
	public static string LastUrl { get; private set; }
	public static string LastSubject { get; private set; }

	public static void Share(string body, string filePath, string url, string subject)
	{
		LastBody = body;
		LastFilePath = filePath;
		LastUrl = url;
		LastSubject = subject;
		Debug.Log("NativeShare: " + body + " | " + filePath + " | " + url + " | " + subject);
	}
}
