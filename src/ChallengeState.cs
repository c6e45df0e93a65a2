/// <summary>
/// Challenge progress states; None is the zero default, ahead of InProgress and Complete.
/// </summary>
public enum ChallengeState {
	None,
	InProgress,
	Complete
}
