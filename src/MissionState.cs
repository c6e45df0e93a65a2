/// <summary>
/// InProgress is 0: a mission built from CSV on a fresh game, which never runs a reset, starts
/// in progress and can become claimable.
/// </summary>
public enum MissionState {
	InProgress,
	ReadyToClaim,
	Completed,
	None
}
