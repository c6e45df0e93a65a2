/// <summary>
/// List of Vector2 paths, built empty or with an initial capacity passed to the base list.
/// </summary>
public class ListOfListOfVector2 : ListOf<ListOfVector2>
{
	public ListOfListOfVector2() : base()
	{
	}

	public ListOfListOfVector2(int capacity) : base(capacity)
	{
	}
}
