/// <summary>
/// Kind of a label decal; every value but None gets a tab and a "MENU_<NAME>S" title.
/// </summary>
public enum SymbolDecalType
{
	None = 0,
	Primitive = 1,
	Decal = 2
}
