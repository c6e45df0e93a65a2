/// <summary>
/// Two bottle designer modes with explicit values: Edit is 0 and Finalise is 1.
/// </summary>
public enum BottleDesignerMode
{
	Edit = 0,
	Finalise = 1
}
