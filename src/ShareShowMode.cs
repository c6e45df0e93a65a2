/// <summary>
/// Ways a share display can be shown, None being 0.
/// </summary>
public enum ShareShowMode
{
	None = 0,
	WithButtons = 1,
	Minimised = 2,
	MinimisedAutoHide = 3
}
