using System.Collections.Generic;

public static class ListExtensions
{
	/// <summary>
	/// A uniformly chosen element, or the default value when the list is empty.
	/// </summary>
	public static T Random<T>(this IList<T> list)
	{
		if (list == null || list.Count == 0) return default(T);

		return list[UnityEngine.Random.Range(0, list.Count)];
	}
}
