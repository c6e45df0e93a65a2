/// <summary>
/// Three outcome kinds; Good is 0, the value of an unset field.
/// </summary>
public enum SituationResponseOutcome {
	Good,
	Bad,
	Neutral
}
