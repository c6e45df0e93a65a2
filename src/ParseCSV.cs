/*
 * Turns CSV text into one dictionary per data row, keyed by the header names on the first line.
 * Lines are split on any mix of CR and LF. Fields are split only on commas that sit outside double
 * quotes. Each value then loses its surrounding quotes and every backslash. Rows are appended to
 * the caller's list when one is given.
 */
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public  class ParseCSV {
	/// <summary>
	/// Matches a comma only when an even number of quotes follows it, meaning the comma lies
	/// outside any quoted field.
	/// </summary>
	static string SPLIT_RE = ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";
	static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";
	static char[] TRIM_CHARS = {'\"'};

	
	public ParseCSV() {

	}

	public static List<Dictionary<string, string>> parse(string text, List<Dictionary<string, string>> list = null) {
		if(list == null) {
			list = new List<Dictionary<string, string>> ();
		}
		string[] lines = Regex.Split (text, LINE_SPLIT_RE);
       
		// Text with no line break, or with only a header, returns the list unchanged.
		if(lines.Length <= 1) return list;
       
		string[] header = Regex.Split(lines[0], SPLIT_RE);
		for(var i=1;i < lines.Length; ++i) {

		
			string[] values = Regex.Split(lines[i], SPLIT_RE);
			// Skips rows whose first field is empty, such as a trailing blank line.
			if(values.Length == 0 ||values[0] == string.Empty) continue;
       
			Dictionary<string, string> entry = new Dictionary<string, string>();
			// Values past the header count are dropped, and a short row just gets fewer keys.
			for(var j=0; j < header.Length && j < values.Length; j++ ) {
				string value = values[j];
				value = value.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				entry[header[j]] = value;
			}
			list.Add (entry);
		}

		return list ;

	}

}
