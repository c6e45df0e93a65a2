/*
 * Stores a Unity-serialized 2D outline together with a parallel list of per-point uv, height and
 * colour. Points can be replaced on their own or with per-point data, built from 3D points, given
 * UVs by arc length, or interpolated from a reference triangle.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class Polygon2D {

	[SerializeField, HideInInspector]
	ListOfVector2 _path = new ListOfVector2();
	public ListOfVector2 Path { get { return _path; } }

	public List<Vertex> vertices = new List<Vertex>();

	public void Clear() {
		_path.Clear();
		vertices.Clear();
	}

	public void SetPath(List<Vector2> path) {
		_path.Clear();
		for (int i=0; i<path.Count; i++) {
			_path.Add(path[i]);
		}
	}

	/// <summary>
	/// Appends vertices without clearing, so the two lists line up only if vertices started empty.
	/// </summary>
	public void SetPath(List<Vector2> path, Vertex defaultVertex) {
		_path.Clear();
		for (int i=0; i<path.Count; i++) {
			_path.Add(path[i]);
			vertices.Add(defaultVertex);
		}
	}

	public bool HasValidVertices() {
		return vertices.Count == _path.Count;
	}

	/// <summary>
	/// The 3D y becomes z. Points beyond uvs keep a zero uv, and col stays all-zero rather than
	/// white.
	/// </summary>
	public void Set(List<Vector3> path3D, List<Vector2> uvs) {
		_path.Clear();
		vertices.Clear();
		for (int i=0; i<path3D.Count; i++) {
			_path.Add(Handy.Vector3DToVector2D(path3D[i]));
			Vertex v;
			v = new Vertex();
			v.z = path3D[i].y;
			if (i < uvs.Count) {
				v.uv = uvs[i];
			}
			vertices.Add(v);
		}
	}

	public struct Vertex {
		public	Vector2		uv;
		public	float		z;
		public	Color		col;

		public Vertex(Vector2 uv, float z, Color col) {
			this.uv = uv;
			this.z = z;
			this.col = col;
		}

		public Vertex(Vector2 uv, float z) {
			this.uv = uv;
			this.z = z;
			this.col = Color.white;
		}
	}

	/// <summary>
	/// Heron's formula: sides 3, 4 and 5 give s=6 and √(6·3·2·1)=6.
	/// </summary>
	public float AreaOfTriangle(Vector2 p1, Vector2 p2, Vector2 p3)
	{
		float a = (p1-p2).magnitude;
		float b = (p2-p3).magnitude;
		float c = (p3-p1).magnitude;

		float s = (a + b + c) * 0.5f;
		return Mathf.Sqrt (s * (s - a) * (s - b) * (s - c));
	}

	/// <summary>
	/// Sets U to 0 and V to the arc length from the first point. Vertex is a struct, so each copy
	/// is written back.
	/// </summary>
	public void GenerateUVsFromPathDistances() {
		var distances = PathUtility.GenerateAccumulatedDistances(_path);
		for (int i=0; i<_path.Count; i++) {
			Vertex v;
			if (i < vertices.Count) {
				v = vertices[i];
			}else {
				v = new Vertex();
				vertices.Add(v);
			}
			float distance = 0;
			if (i > 0) {
				distance = distances[i-1];
			}
			v.uv = new Vector2(0, distance);
			vertices[i] = v;
		}
	}

	/// <summary>
	/// Treats the first three entries as a triangle. Each corner's weight is the normalized area p
	/// makes with the other two corners, so the centroid gets 1/3 each; these weights blend height
	/// and uv.
	/// </summary>
	public void GenerateVerticesForPath(List<Vector3> vertices, List<Vector2> uvs) {
		if (vertices.Count == 0) { return; }

		this.vertices.Clear();

		for (int i=0; i<_path.Count; i++) {
			Vector2 p = _path[i];

			Vertex v;
			v = new Vertex();

			float[] weights = new float[vertices.Count];
			float totalArea = 0;
			for (int j=0; j<vertices.Count; j++) {
				Vector2 v1 = Handy.Vector3DToVector2D(vertices[(j+1)%3]);
				Vector2 v2 = Handy.Vector3DToVector2D(vertices[(j+2)%3]);
				weights[j] = AreaOfTriangle(p, v1, v2);
				totalArea += weights[j];
			}

			for (int j=0; j<vertices.Count; j++) {
				weights[j] = weights[j]/totalArea;
			}

			for (int j=0; j<vertices.Count; j++) {
				v.z += vertices[j].y*weights[j];
				v.uv += uvs[j]*weights[j];
			}

			this.vertices.Add(v);
		}

	}
}
