// Stand-in for the UniClipboard plugin (the device clipboard; not served): the text is kept in memory
// and logged.
using UnityEngine;

public static class UniClipboard
{
	static string s_text = "";

	public static void SetText(string text)
	{
		s_text = text ?? "";
		Debug.Log("Clipboard: " + s_text);
	}

	public static string GetText()
	{
		return s_text;
	}
}
