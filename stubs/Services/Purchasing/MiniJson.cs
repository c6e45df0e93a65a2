// Stand-in for Unity IAP's MiniJson (UnityEngine.Purchasing, not served): decodes JSON into
// Dictionary<string, object>, List<object>, string, long, double, bool or null, by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				return Convert(JToken.ReadFrom(reader));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Convert(JToken token)
		{
			if (token is JObject o)
			{
				var dict = new Dictionary<string, object>();
				foreach (var p in o.Properties())
				{
					dict[p.Name] = Convert(p.Value);
				}
				return dict;
			}
			if (token is JArray a)
			{
				var list = new List<object>();
				foreach (var item in a)
				{
					list.Add(Convert(item));
				}
				return list;
			}
			return ((JValue)token).Value;
		}
	}
}
