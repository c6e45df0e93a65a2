/// <summary>
/// Flags enum whose power-of-two values combine: Brewing | Ready gives 3, and all three give 7.
/// </summary>
[System.Flags]
public enum BrewhouseFilter {
	Brewing = 1,
	Ready = 2,
	Bottling = 4,
}
