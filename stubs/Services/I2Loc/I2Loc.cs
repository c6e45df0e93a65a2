// Stand-in for the I2 Localization asset (not served): src only names the namespace (a `using`
// in ResearchCompleteScreen.cs) and calls nothing in it; the game localizes with its own manager.
namespace I2.Loc
{
	public static class LocalizationManager
	{
	}
}
