// Stand-in for UnityEngine.TextAsset, Resources and AsyncOperation (the engine is not rebuilt): a
// text asset holds its text; Resources finds the assets that the start has placed at a path, and
// nothing else (an unknown path gives null or an empty array).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string _text;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			_text = text ?? "";
		}

		public string text
		{
			get { return _text; }
		}
	}

	// ------------------------------------------------------
	public static class Resources
	{
		static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

		// The start puts an asset at a path under Resources, e.g. "Sprites/icon" or "Design/Recipes/x".
		internal static void Add(string path, Object asset)
		{
			s_assets.Add(new KeyValuePair<string, Object>(path, asset));
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		static Object Load(string path, Type type)
		{
			foreach (var pair in s_assets)
			{
				var asset = pair.Key == path ? As(pair.Value, type) : null;
				if (asset != null)
				{
					return asset;
				}
			}
			return null;
		}

		// The assets at the path, or in the folder of that name and below it.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			foreach (var pair in s_assets)
			{
				if (pair.Key == path || path.Length == 0 || pair.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.Ordinal))
				{
					if (As(pair.Value, typeof(T)) is T asset)
					{
						list.Add(asset);
					}
				}
			}
			return list.ToArray();
		}

		// A prefab is found as itself or as one of its components.
		static Object As(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
		}
	}

	// ------------------------------------------------------
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}
}
