/*
 * Splits a format string into literal text runs and {token} bodies, calling contentFunc and
 * tokenFunc in document order. For example, "a{b}c" yields content "a", then token "b", then
 * content "c".
 */
using UnityEngine;
using System;
using System.Linq;


public class MarkupParse
{
	public delegate void parseDelegate(string token);

	public static void Parse(string format, parseDelegate tokenFunc, parseDelegate contentFunc)
	{
		if (string.IsNullOrEmpty(format))
			return;
		
		string tag_in = "{";
		string tag_out = "}";

		int from = 0;
		int to = -1;

		// find all embedded tags for parse
		while (from < format.Length && (from = format.IndexOf(tag_in, from)) != -1) {
			
			// append non tag text
			if (to != -1) {
				// Adjacent tags such as "{a}{b}" pass an empty string here.
				contentFunc(format.Substring(to, from - to));
			} 
			else if (from > 0) {
				contentFunc(format.Substring(0,from));
			}
			
			to = format.IndexOf(tag_out, from + 1);
			if (to != -1) {
				int start = from + tag_in.Length;
				string token = format.Substring(start, to - start);

				// render tag
				tokenFunc(token);
				
				to += 1;
				from = to;
			}
			else {
				// unpaired token
				to = from;
				break;
			}
		}
		
		// With no tag at all, to is still -1, so this makes the whole string a single content run.
		to = Mathf.Max(0, to);

		// append rest non tag text
		if (to < format.Length) {
			contentFunc(format.Substring(to, format.Length - to));
		}
	}
}
