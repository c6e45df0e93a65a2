/*
 * Concrete list of Vector2 points used as a path, built empty or with an initial capacity passed
 * to the base list.
 */
using UnityEngine;

public class ListOfVector2 : ListOf<Vector2>
{
	public ListOfVector2() : base()
	{
	}

	public ListOfVector2(int capacity) : base(capacity)
	{
	}
}
