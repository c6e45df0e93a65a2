// Stand-in for UnityEngine.Rect (the engine is not rebuilt): an axis-aligned 2D rectangle (x, y is the minimum corner).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		// Setting a min edge keeps the max edge where it is, and the other way round.
		public float xMin
		{
			get { return x; }
			set { width += x - value; x = value; }
		}

		public float yMin
		{
			get { return y; }
			set { height += y - value; y = value; }
		}

		public float xMax
		{
			get { return x + width; }
			set { width = value - x; }
		}

		public float yMax
		{
			get { return y + height; }
			set { height = value - y; }
		}

		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);
		public Vector2 size => new Vector2(width, height);
		public Vector2 center => new Vector2(x + width * 0.5f, y + height * 0.5f);

		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}
}
