// Stand-in for UnityEngine.JsonUtility (the engine is not rebuilt): the engine's field rules (the
// fields Cloner.SerializedFields gives, declared types only, ISerializationCallbackReceiver at every
// level), with the JSON text read and written by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only ToJson and FromJsonOverwrite exist in this stub; Unity's JsonUtility also has FromJson,
	/// which builds a new object from the text.
	/// </summary>
	public static class JsonUtility
	{
		const int MaxDepth = 10;

		// Objects written as {"instanceID":n}, so that reading the JSON back finds them again.
		static readonly Dictionary<int, WeakReference<Object>> s_objects = new Dictionary<int, WeakReference<Object>>();

		// ------------------------------------------------------
		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		// ------------------------------------------------------
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			var sw = new StringWriter(CultureInfo.InvariantCulture);
			using (var w = new JsonTextWriter(sw))
			{
				w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
				w.Indentation = 4;
				WriteObject(w, obj, obj.GetType(), 0);
			}
			return sw.ToString();
		}

		// ------------------------------------------------------

		// ------------------------------------------------------
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null)
			{
				throw new ArgumentNullException("objectToOverwrite");
			}
			ReadObject(Parse(json), objectToOverwrite, 0);
		}

		// ------------------------------------------------------
		static JObject Parse(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				throw new ArgumentException("JSON parse error: The document is empty.");
			}
			JToken token;
			try
			{
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
				token = JToken.ReadFrom(reader);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			if (!(token is JObject o))
			{
				throw new ArgumentException("JSON must represent an object type.");
			}
			return o;
		}

		// ------------------------------------------------------
		static void WriteObject(JsonWriter w, object obj, Type type, int depth)
		{
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			if (depth <= MaxDepth)
			{
				foreach (var f in Cloner.SerializedFields(type))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
				}
			}
			w.WriteEndObject();
		}

		static void WriteValue(JsonWriter w, object value, Type type, int depth)
		{
			if (type == typeof(string))
			{
				w.WriteValue((string)value ?? "");
			}
			else if (type.IsEnum)
			{
				w.WriteValue(Convert.ToInt64(value));
			}
			else if (type == typeof(char))
			{
				w.WriteValue((int)(char)value);
			}
			else if (type.IsPrimitive)
			{
				w.WriteValue(value);
			}
			else if (typeof(Object).IsAssignableFrom(type))
			{
				var o = (Object)value;
				int id = 0;
				if (!Object.IsDead(o))
				{
					id = o.GetInstanceID();
					s_objects[id] = new WeakReference<Object>(o);
				}
				w.WriteStartObject();
				w.WritePropertyName("instanceID");
				w.WriteValue(id);
				w.WriteEndObject();
			}
			else if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				w.WriteStartArray();
				if (value != null)
				{
					foreach (var item in (IList)value)
					{
						WriteValue(w, item, elem, depth);
					}
				}
				w.WriteEndArray();
			}
			else
			{
				// The engine never writes null for a serializable class: it writes a new one.
				WriteObject(w, value ?? Cloner.NewInstance(type), type, depth);
			}
		}

		// ------------------------------------------------------
		// Fields absent from the JSON keep their values; nested objects are overwritten in place.
		static void ReadObject(JObject json, object obj, int depth)
		{
			if (depth <= MaxDepth)
			{
				foreach (var f in Cloner.SerializedFields(obj.GetType()))
				{
					if (json.TryGetValue(f.Name, out var token))
					{
						f.SetValue(obj, ReadValue(token, f.FieldType, f.GetValue(obj), depth + 1));
					}
				}
			}
			(obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		static object ReadValue(JToken token, Type type, object existing, int depth)
		{
			if (existing == null && type.IsValueType)
			{
				existing = Activator.CreateInstance(type);
			}
			if (type == typeof(string))
			{
				return token.Type == JTokenType.Null ? existing : (string)token;
			}
			if (type.IsEnum || type.IsPrimitive)
			{
				if (!(token is JValue v) || v.Value == null)
				{
					return existing;
				}
				if (type.IsEnum)
				{
					return Enum.ToObject(type, Convert.ToInt64(v.Value, CultureInfo.InvariantCulture));
				}
				return type == typeof(char) ? (char)Convert.ToInt32(v.Value, CultureInfo.InvariantCulture) : Convert.ChangeType(v.Value, type, CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				var idToken = (token as JObject)?["instanceID"];
				if (idToken == null)
				{
					return existing;
				}
				s_objects.TryGetValue((int)idToken, out var weak);
				Object o = null;
				if (weak != null && weak.TryGetTarget(out o) && (Object.IsDead(o) || !type.IsInstanceOfType(o)))
				{
					o = null;
				}
				return o;
			}
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (!(token is JArray array))
				{
					return existing;
				}
				// The list takes the JSON's length; class elements already there are overwritten in place.
				var elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var old = existing as IList;
				var items = new object[array.Count];
				for (int i = 0; i < items.Length; i++)
				{
					object current = old != null && i < old.Count ? old[i] : null;
					items[i] = ReadValue(array[i], elem, current, depth);
				}
				if (type.IsArray)
				{
					var result = old != null && old.Count == items.Length ? (Array)old : Array.CreateInstance(elem, items.Length);
					items.CopyTo(result, 0);
					return result;
				}
				var list = old ?? (IList)Activator.CreateInstance(type);
				list.Clear();
				foreach (var item in items)
				{
					list.Add(item);
				}
				return list;
			}
			if (!(token is JObject obj))
			{
				return existing;
			}
			var target = existing ?? Cloner.NewInstance(type);
			ReadObject(obj, target, depth);
			return target;
		}
	}
}
