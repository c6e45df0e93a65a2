// Stand-in for UnityEngine.Material and Shader (the engine is not rebuilt): a material keeps the
// values set on it by property name and returns them; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var pair in source._values)
			{
				_values[pair.Key] = pair.Value;
			}
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		T Get<T>(string name)
		{
			return _values.TryGetValue(name, out var v) && v is T t ? t : default(T);
		}

		// ------------------------------------------------------
		public void SetColor(string name, Color value) { _values[name] = value; }
		public Color GetColor(string name) { return Get<Color>(name); }
		public void SetVector(string name, Vector4 value) { _values[name] = value; }
		public void SetTexture(string name, Texture value) { _values[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { _values[name + "_Offset"] = value; }
	}

	// ------------------------------------------------------
	public sealed class Shader : Object
	{
		Shader()
		{
		}

		// Any shader name is found: shaders are not compiled here, so one is just its name.
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}
}
