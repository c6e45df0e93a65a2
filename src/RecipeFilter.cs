/// <summary>
/// The bits combine; 0 is no filter.
/// </summary>
[System.Flags]
public enum RecipeFilter {
	IsFinal = 1 << 0,
	Brewing = 1 << 1,
	InStock = 1 << 2,
	IsPrototypeCurrent = 1 << 3,
	IsUnlocked = 1 << 4,
	IsCustomised = 1 << 5,
	IsPurchased = 1 << 6,
	InStockOrPrototypeDefault = 1 << 7,
	IsHidden = 1 << 8,
}
