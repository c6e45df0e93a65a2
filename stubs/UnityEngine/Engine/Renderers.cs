// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, LineRenderer and MeshFilter (the
// engine is not rebuilt): they keep what is set on them and draw nothing; bounds are computed.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Renderers keep what is set on them and hand out a per-renderer material copy on demand.
	/// Their bounds take the local box that a subclass reports, from the filter's mesh or the
	/// sprite, and wrap its eight corners moved by the transform; without such a box the result is
	/// zero-sized at the transform's position.
	/// </summary>
	public class Renderer : Component
	{
		[SerializeField] bool _enabled = true;
		[SerializeField] Material _sharedMaterial;
		bool _ownsMaterial;
		MaterialPropertyBlock _block;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

		// ------------------------------------------------------
		public Material sharedMaterial
		{
			get { return _sharedMaterial; }
			set
			{
				_sharedMaterial = value;
				_ownsMaterial = false;
			}
		}

		// Reading it gives this renderer its own copy of the shared material, as in the engine.
		public Material material
		{
			get
			{
				if (_sharedMaterial != null && !_ownsMaterial)
				{
					_sharedMaterial = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
					_ownsMaterial = true;
				}
				return _sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.CopyFrom(_block);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				_block = null;
				return;
			}
			_block = _block ?? new MaterialPropertyBlock();
			_block.CopyFrom(properties);
		}

		// ------------------------------------------------------
		// The world box around the local bounds of what this renderer shows.
		public Bounds bounds
		{
			get
			{
				var t = transform;
				if (!TryLocalBounds(out var local))
				{
					return new Bounds(t.position, Vector3.zero);
				}
				var m = t.localToWorldMatrix;
				Vector3 min = local.min, max = local.max;
				var world = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				}
				return world;
			}
		}

		internal virtual bool TryLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			return false;
		}
	}

	// ------------------------------------------------------
	public class MeshRenderer : Renderer
	{
		internal override bool TryLocalBounds(out Bounds local)
		{
			var filter = GetComponent<MeshFilter>();
			var mesh = filter != null ? filter.sharedMesh : null;
			local = mesh != null ? mesh.bounds : default(Bounds);
			return mesh != null;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite _sprite;
		[SerializeField] Color _color = Color.white;

		public Sprite sprite
		{
			get { return _sprite; }
			set { _sprite = value; }
		}

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		internal override bool TryLocalBounds(out Bounds local)
		{
			local = _sprite != null ? _sprite.bounds : default(Bounds);
			return _sprite != null;
		}
	}

	/// <summary>
	/// TryLocalBounds is not overridden here, so bounds is a zero-size box at the transform, unlike
	/// Unity, where it covers the line's points.
	/// </summary>
	public sealed class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] _positions = new Vector3[0];

		public int positionCount
		{
			get { return _positions.Length; }
			set { Array.Resize(ref _positions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			_positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return _positions[index];
		}
	}

	// ------------------------------------------------------
	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh _mesh;

		public Mesh sharedMesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}

		public Mesh mesh
		{
			// Returns the same mesh as sharedMesh in this stub, unlike Unity, which gives this
			// filter its own copy on first read, so edits made here reach every other user of that
			// mesh.
			get { return _mesh; }
			set { _mesh = value; }
		}
	}

	// ------------------------------------------------------
	// The values set on a renderer over its material's, by property name.
	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Clear() { _values.Clear(); }
		public void SetTexture(string name, Texture value) { _values[name] = value; }
		public void SetColor(string name, Color value) { _values[name] = value; }
		public void SetFloat(string name, float value) { _values[name] = value; }
		public void SetVector(string name, Vector4 value) { _values[name] = value; }
		public Color GetColor(string name) { return _values.TryGetValue(name, out var v) && v is Color c ? c : default(Color); }
		public Texture GetTexture(string name) { return _values.TryGetValue(name, out var v) ? v as Texture : null; }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			_values.Clear();
			if (other != null)
			{
				foreach (var pair in other._values)
				{
					_values[pair.Key] = pair.Value;
				}
			}
		}
	}
}
