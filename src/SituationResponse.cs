/// <summary>
/// None is 0, the answer of a situation nobody has answered yet.
/// </summary>
public enum SituationResponse {
	None,
	Yes,
	No
}
