// Stand-in for the UniClipboard plugin (the device clipboard; not served): the text is kept in memory.
public static class UniClipboard
{
	static string s_text = "";

	public static void SetText(string text)
	{
		s_text = text ?? "";
	}

	public static string GetText()
	{
		return s_text;
	}
}
