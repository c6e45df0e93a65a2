/// <summary>
/// None is 0, so the first PopBubbles counts as a change.
/// </summary>
public enum RecipeTweakScreenState {
	None,
	PopBubbles
}
