/// <summary>
/// Start, fail and complete stages passed to MarkProgressionEvent on an analytics provider.
/// </summary>
public enum AnalyticsProgressionState {
	Start,
	Fail,
	Complete
}
