// Stand-in for UnityEngine.Mesh (the engine is not rebuilt): keeps its vertices, normals, uvs, colours
// and submesh triangles, checks them as the engine does, and computes real bounds and normals.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a mesh's vertex arrays and one index list per submesh, and hands out copies through
	/// the array properties and getters. SetTriangles checks its input before storing it and then
	/// refreshes the bounds, and the two Recalculate methods derive bounds and normals from
	/// whatever is stored.
	/// </summary>
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector2[][] _uvs = NoUVs();
		Color[] _colors = new Color[0];
		readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };

		public Bounds bounds { get; set; }

		public void MarkDynamic()
		{
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_uvs = NoUVs();
			_colors = new Color[0];
			_subMeshes.Clear();
			_subMeshes.Add(new int[0]);
			bounds = default(Bounds);
		}

		// ------------------------------------------------------
		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uvs[0].Clone(); }
			set { _uvs[0] = (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])_colors.Clone(); }
			set { _colors = (Color[])value.Clone(); }
		}

		public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { _normals = inNormals.ToArray(); }
		public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }
		public void SetColors(List<Color32> inColors) { _colors = inColors.ConvertAll(c => (Color)c).ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			_uvs[channel] = uvs.ToArray();
		}

		static Vector2[][] NoUVs()
		{
			var uvs = new Vector2[8][];
			for (int i = 0; i < uvs.Length; i++)
			{
				uvs[i] = new Vector2[0];
			}
			return uvs;
		}

		// ------------------------------------------------------
		public int subMeshCount
		{
			get { return _subMeshes.Count; }
			set
			{
				while (_subMeshes.Count < value)
				{
					_subMeshes.Add(new int[0]);
				}
				if (value >= 0 && _subMeshes.Count > value)
				{
					_subMeshes.RemoveRange(value, _subMeshes.Count - value);
				}
			}
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			if (submesh < 0 || submesh >= _subMeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			if (triangles.Count % 3 != 0 || triangles.Exists(i => i < 0 || i >= _vertices.Length))
			{
				Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
				return;
			}
			_subMeshes[submesh] = triangles.ToArray();
			RecalculateBounds();
		}

		/// <summary>
		/// An index outside the submesh range throws ArgumentOutOfRangeException here, in this
		/// method and in GetIndices, unlike Unity, which logs an error and returns an empty array.
		/// </summary>
		public int[] GetTriangles(int submesh)
		{
			return (int[])_subMeshes[submesh].Clone();
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])_subMeshes[submesh].Clone();
		}

		// ------------------------------------------------------
		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = default(Bounds);
				return;
			}
			var b = new Bounds(_vertices[0], Vector3.zero);
			foreach (var v in _vertices)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}

		// Each vertex gets the normalised sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			var sums = new Vector3[_vertices.Length];
			foreach (var tris in _subMeshes)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
					var n = Vector3.Cross(b - a, c - a);
					sums[tris[i]] += n;
					sums[tris[i + 1]] += n;
					sums[tris[i + 2]] += n;
				}
			}
			for (int i = 0; i < sums.Length; i++)
			{
				sums[i] = sums[i].normalized;
			}
			_normals = sums;
		}
	}
}
