/*
 * Converts between CSV text and lists of string dictionaries, one dictionary per data row, keyed
 * by header cell. BuildCSV writes a header from the first row's keys and then every row's values
 * through AppendEnumerableRow. ParseCSV first cuts the text into logical rows with
 * SplitByLineBreaks, so quoted fields can span lines. It then splits each row with SPLIT_RE and
 * pairs the cells with header cells by position.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class CSVTools 
{
    /// <summary>
    /// Matches only commas followed by an even number of quotes up to the line's end, so a,"b,c",d
    /// splits into a, "b,c" and d.
    /// </summary>
    private static string   SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
    private static char[]   TRIM_CHARS = {'\"'};
	
    private static char     DELIM_CHAR = ',';


    /// <summary>
    /// Later rows are not checked against the first row's keys, and an empty list gives an empty
    /// string.
    /// </summary>
    public static string BuildCSV( List<Dictionary<string, string>> rows )
    {
        StringBuilder sb = new StringBuilder();
        
        for (int r = 0; r < rows.Count; ++r)
        {
            var dict = rows[r];
            if (r == 0)
            {
                AppendEnumerableRow(sb, dict.Keys.GetEnumerator());
                sb.AppendLine();
            }
            AppendEnumerableRow(sb, dict.Values.GetEnumerator());
            sb.AppendLine();
        }

        return sb.ToString();
    }

    private static void AppendEnumerableRow(
        StringBuilder sb, IEnumerator<string> e)
    {
        bool first = true;
        while (e.MoveNext()) 
		{
            if (!first)
                sb.Append(DELIM_CHAR);
            else
                first = false;

			// Quoting keeps such fields whole when they are parsed back; their text is written
			// unchanged.
			if (e.Current.Contains(",") || e.Current.Contains("\n"))
            {
                sb.Append('\"');
                sb.Append(e.Current);
                sb.Append('\"');
            }
            else
            {
                sb.Append(e.Current);
            }
        }
    }

    /// <summary>
    /// Splits the given string into a list of logical rows. This accommodates 
    /// fields that span multiple lines due to encapsulation within double-quote
    /// delimiters.
    /// </summary>
    /// <param name="text">The string to split</param>
    /// <returns>The split</returns>
    private static string[] SplitByLineBreaks(string text)
    {
        List<string> list = new List<string>();
        bool inQuote = false;
        StringBuilder buffer = new StringBuilder();
        bool quoteEscape = false;
        
        // A quote that follows a backslash does not toggle inQuote. Newlines inside quotes stay in
        // the field, and carriage returns are always dropped.
        foreach (char ch in text)
        {
            switch (ch)
            {
                case '"':
                    if (!quoteEscape)
                        inQuote = !inQuote;
                    break;

                case '\n':
                    if (!inQuote)
                    {
                        list.Add(buffer.ToString());
                        buffer.Length = 0;
                        quoteEscape = false;
                        continue;   // this is to eliminate the \n char from the output
                    }
                    break;

                case '\r':
                    quoteEscape = false;
                    continue; // this is to eliminate the \r char from the output
            }

            buffer.Append(ch);
            quoteEscape = false;
            if (ch == '\\')
                quoteEscape = true;
        }
        if (buffer.Length > 0)
        {
            list.Add(buffer.ToString());
        }

        return list.ToArray();
    }
    

    public static List<Dictionary<string,string>> ParseCSV(string text, List<Dictionary<string, string>> list)
    {
        if (list == null)
            list = new List<Dictionary<string, string>>();

        var lines = SplitByLineBreaks(text);
        // Text with only a header, or with nothing at all, leaves the list unchanged.
        if (lines.Length <= 1)
            return list;

        var header = Regex.Split(lines[0], SPLIT_RE);

        for (int i = 1; i < lines.Length; ++i)
        {
            var values = Regex.Split(lines[i], SPLIT_RE);
            // Skips blank lines and any row whose first cell is empty.
            if (values.Length == 0 || values[0] == "")
                continue;

            Dictionary<string, string> entry = new Dictionary<string, string>();
            // Extra cells are dropped and missing ones leave their keys out; header cells are used
            // as keys untrimmed.
            for (int j = 0; j < header.Length && j < values.Length; ++j)
            {
                string value = values[j];  // trim the double-quote character from the beginning and end of the string
				// Strips all leading and trailing quotes, so "b,c" becomes b,c, and then deletes
				// every backslash.
				value = value.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", "");

				entry[header[j]] = value;
            }
            list.Add(entry);
        }
        return list;
    }
}
