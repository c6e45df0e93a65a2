/// <summary>
/// The kinds of overlay element a tutorial step looks up by id.
/// </summary>
public enum TutorialElementType {
	Highlight,
	Backdrop,
	Character
}
