/// <summary>
/// Hidden is 0, so a screen that was never shown reads as Hidden.
/// </summary>
public enum ScreenState {
	Hidden,
	Showing,
	Shown,
	Hiding
}
