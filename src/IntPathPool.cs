/*
 * Pool of ClipperLib integer paths whose ClearFunc empties a list, so a reused list holds no old
 * points.
 */
using System.Collections.Generic;
using ClipperLib;

public class IntPathPool : Pool<List<IntPoint>>
{
	public IntPathPool() : base(true)
	{
		ClearFunc = item => item.Clear();
	}
}
