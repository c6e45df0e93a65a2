/// <summary>
/// Hidden is 0, the state of a field nobody set.
/// </summary>
public enum ShowHideState {
	Hidden,
	Showing,
	Shown,
	Hiding
}
