/// <summary>
/// Slot numbers of buildings that stand on a fixed plot.
/// </summary>
public static class BuildingPlotId {
	public const int BREWHOUSE = 0;
}
