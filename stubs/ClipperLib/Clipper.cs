// Stand-in for ClipperLib (Clipper 6, not served): the called members, handing clipping and offsetting on to Clipper2.
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
	public struct IntPoint
	{
		public long X;
		public long Y;

		public IntPoint(long x, long y)
		{
			X = x;
			Y = y;
		}
	}

	public enum PolyType { ptSubject, ptClip }

	public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

	public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

	public enum JoinType { jtSquare, jtRound }

	public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound }

	static class IntPaths
	{
		public static C2.Path64 ToPath64(List<IntPoint> path)
		{
			var result = new C2.Path64(path.Count);
			for (int i = 0; i < path.Count; i++)
			{
				result.Add(new C2.Point64(path[i].X, path[i].Y));
			}
			return result;
		}

		public static List<IntPoint> Fill(List<IntPoint> target, C2.Path64 path)
		{
			for (int i = 0; i < path.Count; i++)
			{
				target.Add(new IntPoint(path[i].X, path[i].Y));
			}
			return target;
		}

		public static C2.FillRule ToFillRule(PolyFillType fillType)
		{
			switch (fillType)
			{
				case PolyFillType.pftNonZero: return C2.FillRule.NonZero;
				case PolyFillType.pftPositive: return C2.FillRule.Positive;
				case PolyFillType.pftNegative: return C2.FillRule.Negative;
				default: return C2.FillRule.EvenOdd;
			}
		}
	}

	public class Clipper
	{
		private C2.Clipper64 _clipper = new C2.Clipper64();

		public void Clear()
		{
			_clipper.Clear();
		}

		public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
		{
			var path64 = IntPaths.ToPath64(path);
			// An open path becomes an open subject whatever its polyType, where Clipper 6 throws
			// when an open path is added as a clip.
			if (!closed)
				_clipper.AddOpenSubject(path64);
			else if (polyType == PolyType.ptSubject)
				_clipper.AddSubject(path64);
			else
				_clipper.AddClip(path64);
			// The result only counts the points given, and the path is added even when false comes
			// back, where Clipper 6 leaves out a path that is too short to use.
			return path.Count >= (closed ? 3 : 2);
		}

		// Clipper2 has one fill rule for both sets: the subject's is used (callers pass the same for both).
		public bool Execute(ClipType clipType, Pool<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
		{
			var result = new C2.Paths64();
			bool ok = _clipper.Execute(ToClipType(clipType), IntPaths.ToFillRule(subjFillType), result);
			for (int i = 0; i < result.Count; i++)
			{
				IntPaths.Fill(solution.Take(), result[i]);
			}
			return ok;
		}

		private static C2.ClipType ToClipType(ClipType clipType)
		{
			switch (clipType)
			{
				case ClipType.ctIntersection: return C2.ClipType.Intersection;
				case ClipType.ctUnion: return C2.ClipType.Union;
				case ClipType.ctXor: return C2.ClipType.Xor;
				default: return C2.ClipType.Difference;
			}
		}
	}

	public class ClipperOffset
	{
		private C2.ClipperOffset _offset;

		public ClipperOffset(double miterLimit, double arcTolerance)
		{
			_offset = new C2.ClipperOffset(miterLimit, arcTolerance);
		}

		public void Clear()
		{
			_offset.Clear();
		}

		public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
		{
			// Only square and round joins exist here, while Clipper 6 also has a miter join.
			var join = joinType == JoinType.jtRound ? C2.JoinType.Round : C2.JoinType.Square;
			C2.EndType end;
			switch (endType)
			{
				case EndType.etClosedPolygon: end = C2.EndType.Polygon; break;
				case EndType.etClosedLine: end = C2.EndType.Joined; break;
				case EndType.etOpenButt: end = C2.EndType.Butt; break;
				case EndType.etOpenSquare: end = C2.EndType.Square; break;
				default: end = C2.EndType.Round; break;
			}
			_offset.AddPath(IntPaths.ToPath64(path), join, end);
		}

		public void Execute(ref List<List<IntPoint>> solution, double delta)
		{
			solution.Clear();
			var result = new C2.Paths64();
			_offset.Execute(delta, result);
			for (int i = 0; i < result.Count; i++)
			{
				solution.Add(IntPaths.Fill(new List<IntPoint>(result[i].Count), result[i]));
			}
		}

		public void Execute(Pool<List<IntPoint>> solution, double delta)
		{
			var result = new C2.Paths64();
			_offset.Execute(delta, result);
			for (int i = 0; i < result.Count; i++)
			{
				IntPaths.Fill(solution.Take(), result[i]);
			}
		}
	}
}
