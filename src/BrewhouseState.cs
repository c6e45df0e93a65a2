/// <summary>
/// Brewhouse lifecycle states; None is zero, so a default value means no state rather than Empty.
/// </summary>
public enum BrewhouseState {
	None,

	Empty,
	Brewing,
	Maturing,
	ReadyForBottling,
	Bottling
}
