/// <summary>
/// How a screen comes or goes: pushed onto the stack, revealed or removed by a pop, or faded in.
/// </summary>
public enum ScreenTransition {
	Push,
	Pop,
	FadeIn
}
