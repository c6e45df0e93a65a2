// Stand-in for the UIShapes asset's helpers (the package is not served): the mesh building helpers
// fill a VertexHelper with real geometry; the shape base class and the round-rect border draw nothing
// of their own.
using System.Collections.Generic;
using Scripts.Core.Tools.Render;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UIShapes.Scripts.Core.Utils
{
	public static class DrawUtils
	{
		static UIVertex Vertex(Vector2 position, Color color)
		{
			var v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			return v;
		}

		static Vector2 OnEllipse(Vector2 center, Vector2 radius, float angle)
		{
			return center + new Vector2(Mathf.Cos(angle) * radius.x, Mathf.Sin(angle) * radius.y);
		}

		/// <summary>A filled sector (angles in radians) as a fan around the centre.</summary>
		public static void DrawArc(VertexHelper vh, Vector2 center, Vector2 radius, float from, float to, int steps, Color color)
		{
			var verts = new List<UIVertex> { Vertex(center, color) };
			for (int i = 0; i <= steps; i++)
			{
				verts.Add(Vertex(OnEllipse(center, radius, Mathf.Lerp(from, to, i / (float)steps)), color));
			}
			var indices = new List<int>();
			ShapeTopology.BuildTriangleFan(steps, indices);
			vh.AddUIVertexStream(verts, indices);
		}

		/// <summary>A band of the given width inside the ellipse's rim, between the two angles.</summary>
		public static void DrawCone(VertexHelper vh, Vector2 center, Vector2 radius, float width, float from, float to, int steps, Color color)
		{
			var inner = new Vector2(Mathf.Max(0f, radius.x - width), Mathf.Max(0f, radius.y - width));
			var verts = new List<UIVertex>();
			var indices = new List<int>();
			for (int i = 0; i <= steps; i++)
			{
				float angle = Mathf.Lerp(from, to, i / (float)steps);
				verts.Add(Vertex(OnEllipse(center, radius, angle), color));
				verts.Add(Vertex(OnEllipse(center, inner, angle), color));
				if (i > 0)
				{
					int o = 2 * i - 2;
					indices.AddRange(new[] { o, o + 2, o + 1, o + 1, o + 2, o + 3 });
				}
			}
			vh.AddUIVertexStream(verts, indices);
		}

		/// <summary>A quad of the given width along each segment; nothing for fewer than two points.</summary>
		public static void DrawLine(VertexHelper vh, List<Vector2> positions, float width, Color color)
		{
			if (positions == null || positions.Count < 2)
			{
				return;
			}
			var verts = new List<UIVertex>();
			for (int i = 1; i < positions.Count; i++)
			{
				Vector2 a = positions[i - 1], b = positions[i];
				var d = b - a;
				var side = new Vector2(-d.y, d.x).normalized * (width * 0.5f);
				verts.Add(Vertex(a + side, color));
				verts.Add(Vertex(b + side, color));
				verts.Add(Vertex(b - side, color));
				verts.Add(Vertex(a - side, color));
			}
			vh.AddUIVertexStream(verts, new List<int>(ShapeTopology.TringleQuad(positions.Count - 1)));
		}
	}
}

namespace Scripts.Core.Tools.Render
{
	public static class ShapeTopology
	{
		/// <summary>Triangles over centre vertex 0 and rim vertices 1 .. steps + 1.</summary>
		public static void BuildTriangleFan(int steps, List<int> indices)
		{
			for (int i = 1; i <= steps; i++)
			{
				indices.Add(0);
				indices.Add(i);
				indices.Add(i + 1);
			}
		}

		/// <summary>Two triangles for each of n quads whose four vertices run round their corners.</summary>
		public static IEnumerable<int> TringleQuad(int n)
		{
			for (int q = 0; q < n; q++)
			{
				int o = 4 * q;
				yield return o;
				yield return o + 1;
				yield return o + 2;
				yield return o + 2;
				yield return o + 3;
				yield return o;
			}
		}
	}
}

namespace Scripts.Core.Tools.UIShapes
{
	public abstract class UIShape : MaskableGraphic
	{
		protected Vector2 BottomLeft
		{
			get { return rectTransform.rect.min; }
		}

		protected Vector2 UpRight
		{
			get { return rectTransform.rect.max; }
		}
	}

	public class UIRoundRectBorder : UIShape
	{
	}
}
