using System.Collections.Generic;

public static class ListExtensions
{
	/// <summary>
	/// A uniformly random item, or the default for an empty list.
	/// </summary>
	public static T Random<T>(this List<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}
}
