// Stand-in for UnityEngine.PlayerPrefs (the engine is not rebuilt): typed values (int, float,
// string) kept in Application.persistentDataPath/prefs.json, read on first use (again when the folder
// changes) and written on every change and on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_folder;

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null || s_folder != Application.persistentDataPath)
				{
					s_folder = Application.persistentDataPath;
					s_values = new Dictionary<string, object>();
					string path = FilePath();
					if (File.Exists(path))
					{
						var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
						foreach (var p in JObject.Load(reader).Properties())
						{
							var v = (JValue)p.Value;
							s_values[p.Name] = v.Type == JTokenType.Integer ? (object)(int)v : v.Type == JTokenType.Float ? (object)(float)v : (string)v;
						}
					}
				}
				return s_values;
			}
		}

		static string FilePath()
		{
			return Path.Combine(s_folder, "prefs.json");
		}

		// ------------------------------------------------------
		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		// ------------------------------------------------------
		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		/// <summary>
		/// Every Set, DeleteKey and DeleteAll writes the file at once in this stub; Unity keeps
		/// changes in memory and writes them on Save or when the application quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		// ------------------------------------------------------
		public static void Save()
		{
			var json = new JObject();
			foreach (var pair in Values)
			{
				json[pair.Key] = new JValue(pair.Value);
			}
			Directory.CreateDirectory(s_folder);
			File.WriteAllText(FilePath(), json.ToString(Formatting.Indented));
		}
	}
}
