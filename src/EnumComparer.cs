/*
 * Compares and hashes enum values by their Int32 conversion, so two members with the same
 * underlying number count as equal.
 */
using System;
using System.Collections.Generic;

public abstract class EnumComparer<T> : IEqualityComparer<T> where T : struct, IComparable, IConvertible, IFormattable
{
	public bool Equals(T x, T y)
	{
		var xx = x as Enum;
		var yy = y as Enum;
		int X = Convert.ToInt32(xx);
		int Y = Convert.ToInt32(yy);
		return X == Y;
	}

	public int GetHashCode(T obj)
	{
		var o = obj as Enum;
		int Obj = Convert.ToInt32(o);
		return Obj.GetHashCode();
	}
}
