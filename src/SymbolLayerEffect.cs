/// <summary>
/// Mask layers are drawn with the renderer's mask material, None with the layer material.
/// </summary>
public enum SymbolLayerEffect
{
	None = 0,
	Mask = 1
}
