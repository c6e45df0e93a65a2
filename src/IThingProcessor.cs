/// <summary>
/// Marks the ThingProcessor family.
/// </summary>
public interface IThingProcessor {
}
