/*
 * Extends any IList with an in-place Fisher–Yates shuffle, swapping each position from the end
 * with a random index at or below it, using one shared, lazily created Random.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class CommonToolsNonGeneric {
	// Random used by ShuffleList.
	static System.Random __random = null;

	public static void ShuffleList<T>(this IList<T> list)  {
		if(__random == null) {
			__random = new System.Random();
		}
		var n = list.Count;
		while (n > 1) {
			n--;
			var k = __random.Next(n + 1);
			var value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}
