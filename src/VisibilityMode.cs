/// <summary>
/// How TransientVisibility shows or hides its object.
/// </summary>
public enum VisibilityMode {
	SelectableInteractive,
	AnimateScale,
	PlayAnimation,
	GameObjectActive,
	ChildGameObjectActive
}
