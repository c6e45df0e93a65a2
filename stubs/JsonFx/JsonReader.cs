// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): src only imports the namespace and calls nothing in it.
namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonReader
	{
	}
}
