// Stand-in for LibTessDotNet (not served): the called members, handing the triangulation on to Clipper2.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
	using Clipper2Lib;

	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;
	}

	// Same order as Clipper2's FillRule.
	public enum WindingRule { EvenOdd, NonZero, Positive, Negative }

	public enum ElementType { Polygons }

	public enum ContourOrientation { Original }

	public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);

	// Contours are taken in the XY plane (the callers' Z is constant). Output triangles are
	// counter-clockwise when the contours' summed signed area is positive, else clockwise, as
	// LibTess does with its computed normal.
	public class Tess
	{
		private List<ContourVertex[]> _contours = new List<ContourVertex[]>();
		private double _scale;

		public ContourVertex[] Vertices { get; private set; }
		public int VertexCount { get; private set; }
		public int[] Elements { get; private set; }
		public int ElementCount { get; private set; }

		public void AddContour(ContourVertex[] vertices, ContourOrientation orientation)
		{
			_contours.Add(vertices);
		}

		public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize, CombineCallback combineCallback)
		{
			var vertices = new List<ContourVertex>();
			var elements = new List<int>();
			Vertices = new ContourVertex[0];
			Elements = new int[0];
			VertexCount = ElementCount = 0;

			// Power-of-two scale putting the largest coordinate just under 2^24, a float's precision.
			double max = 0;
			foreach (var contour in _contours)
				foreach (var v in contour)
					max = Math.Max(max, Math.Max(Math.Abs(v.Position.X), Math.Abs(v.Position.Y)));
			if (max == 0)
				return;
			_scale = Math.ScaleB(1, 23 - Math.ILogB(max));

			var inputs = new Dictionary<Point64, ContourVertex>();
			var paths = new Paths64();
			double area = 0;
			foreach (var contour in _contours)
			{
				var path = new Path64(contour.Length);
				foreach (var v in contour)
				{
					var p = ToPoint(v.Position);
					path.Add(p);
					inputs.TryAdd(p, v);
				}
				paths.Add(path);
				area += Clipper.Area(path);
			}

			// The union resolves crossings and overlaps under the fill rule into outlines and holes.
			var clipper = new Clipper64 { PreserveCollinear = true };
			clipper.AddSubject(paths);
			var filled = new Paths64();
			clipper.Execute(ClipType.Union, (FillRule)windingRule, filled);
			Paths64 triangles;
			if (filled.Count == 0 || Clipper.Triangulate(filled, out triangles) != TriangulateResult.success)
				return;
			// Triangulate drops outline vertices lying straight between their neighbours; each is
			// put back by splitting the triangle whose edge it lies on, so its data is kept.
			var used = new HashSet<Point64>();
			foreach (var tri in triangles)
				used.UnionWith(tri);
			foreach (var path in filled)
				foreach (var p in path)
					if (used.Add(p))
						Split(triangles, p);

			var indices = new Dictionary<Point64, int>();
			foreach (var tri in triangles)
			{
				if ((Clipper.Area(tri) > 0) != (area >= 0))
					tri.Reverse();
				foreach (var p in tri)
				{
					int index;
					if (!indices.TryGetValue(p, out index))
					{
						ContourVertex v;
						if (!inputs.TryGetValue(p, out v))
							v = Combine(p, combineCallback);
						index = vertices.Count;
						indices.Add(p, index);
						vertices.Add(v);
					}
					elements.Add(index);
				}
			}

			Vertices = vertices.ToArray();
			VertexCount = Vertices.Length;
			Elements = elements.ToArray();
			ElementCount = Elements.Length / 3;
		}

		private static void Split(Paths64 triangles, Point64 p)
		{
			for (int t = 0; t < triangles.Count; t++)
			{
				for (int k = 0; k < 3; k++)
				{
					var a = triangles[t][k];
					var b = triangles[t][(k + 1) % 3];
					var c = triangles[t][(k + 2) % 3];
					long cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
					long dot = (p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y);
					long len = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
					if (cross == 0 && dot > 0 && dot < len)
					{
						triangles[t] = new Path64 { a, p, c };
						triangles.Add(new Path64 { p, b, c });
						return;
					}
				}
			}
		}

		private Point64 ToPoint(Vec3 position)
		{
			return new Point64(Math.Round(position.X * _scale), Math.Round(position.Y * _scale));
		}

		// A vertex made where edges cross: its sources are the ends of the two input edges passing
		// nearest to it (one edge counted twice if only one passes there), weighted along each edge.
		private ContourVertex Combine(Point64 p, CombineCallback combineCallback)
		{
			var data = new object[4];
			var weights = new float[4];
			var sources = new ContourVertex[4];
			double best0 = double.MaxValue, best1 = double.MaxValue;
			foreach (var contour in _contours)
			{
				for (int i = 0; i < contour.Length; i++)
				{
					var a = contour[i];
					var b = contour[(i + 1) % contour.Length];
					var d = DistanceToEdge(p, ToPoint(a.Position), ToPoint(b.Position));
					if (d < best0)
					{
						best1 = best0;
						sources[2] = sources[0];
						sources[3] = sources[1];
						best0 = d;
						sources[0] = a;
						sources[1] = b;
					}
					else if (d < best1)
					{
						best1 = d;
						sources[2] = a;
						sources[3] = b;
					}
				}
			}
			if (best1 > 1)
			{
				sources[2] = sources[0];
				sources[3] = sources[1];
			}

			var position = new Vec3 { X = (float)(p.X / _scale), Y = (float)(p.Y / _scale) };
			for (int e = 0; e < 4; e += 2)
			{
				var da = Distance(position, sources[e].Position);
				var db = Distance(position, sources[e + 1].Position);
				var t = da + db > 0 ? da / (da + db) : 0.5;
				weights[e] = (float)(0.5 * (1 - t));
				weights[e + 1] = (float)(0.5 * t);
			}
			for (int i = 0; i < 4; i++)
			{
				data[i] = sources[i].Data;
				position.Z += weights[i] * sources[i].Position.Z;
			}

			var vertex = new ContourVertex { Position = position };
			if (combineCallback != null)
				vertex.Data = combineCallback(position, data, weights);
			return vertex;
		}

		private static double DistanceToEdge(Point64 p, Point64 a, Point64 b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double len = dx * dx + dy * dy;
			double t = len > 0 ? Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len, 0, 1) : 0;
			double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
			return Math.Sqrt(ex * ex + ey * ey);
		}

		private static double Distance(Vec3 a, Vec3 b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}
	}
}
