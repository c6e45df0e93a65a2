/// <summary>
/// A screen's inspector grouping; no code branches on it.
/// </summary>
public enum ScreenCategory {
	None
}
