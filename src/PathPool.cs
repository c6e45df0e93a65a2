/// <summary>
/// Pool of ListOfVector2 paths whose ClearFunc empties each path, so a path taken again holds no
/// old points.
/// </summary>
public class PathPool : Pool<ListOfVector2>
{
	public PathPool() : base(true)
	{
		ClearFunc = x => x.Clear();
	}
}
