/*
 * Checks the town: buying buildings and upgrades, completing a tier, debug shortcuts, and saving,
 * restoring and resetting levels. It also covers tapping buildings, brewing indicators, flying
 * rewards and random customers. Each test runs a script through GameRun and reads its shows
 * through Shows, which puts the first show at index 0. Tests with several launches share one save
 * directory. One test starts from GameRun.SavedGame given three upgrade levels as key=value
 * strings.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class TownTests
{
	// What each `show` printed, in order: the top screen's id, then its texts.
	static string[] Shows(GameRun run)
	{
		// Prepending \n lets a show at the very start split like any other. RemoveEmptyEntries
		// then drops the empty piece before it, and each piece gets its SCREEN_ prefix back. Text
		// printed between shows stays at the end of the show before it, while text printed before
		// any show becomes an extra first entry.
		return ("\n" + run.Output).Split(new[] { "\nSCREEN_" }, StringSplitOptions.RemoveEmptyEntries).Select(s => "SCREEN_" + s).ToArray();
	}

	// The Bench Bottler bought, the Belt Bottler is refused while it requires a better brewhouse; then a lab.
	[Fact]
	public void BuyingABuildingTakesItsCostAndShowsTheCeremonyWithoutEnoughCashOrItsRequirementItIsRefused()
	{
		// Buys from the bottler screen and tries again, then opens the lab's upgrades, buys one,
		// and tries the next row.
		var run = GameRun.Start("wait 3", "push SCREEN_BOTTLER", "tap BuyBuilding", "wait 3", "pop", "push SCREEN_BOTTLER", "tap BuyBuilding",
			"wait 3", "show", "pop", "push SCREEN_RESEARCH", "tap ResearchUpgrades", "show", "tap BuyBuilding", "wait 3", "show",
			"pop", "show", "tap ResearchUpgrades", "tap BuyBuilding", "show", "quit");
		var shows = Shows(run);

		Assert.StartsWith("SCREEN_BUILDING_UPGRADE", shows[0]);
		// Cash equals the Belt Bottler's $2,000 cost, so the refusal comes from the brewhouse
		// requirement. The lab's $1,500 purchase then leaves $500, short of the next row's $6,000.
		Assert.Contains("BuildingRowName: Belt Bottler\nBuildingRowValue: <style=UpgradeStat_Value>3</style> <style=UpgradeStat_Unit>bottles</style>\nBuildingRowRequires: Requires Brewhouse Level 2\nBuyBuildingCost: $2,000", shows[0]);
		Assert.Contains("Cash: $2,000", shows[0]);
		Assert.StartsWith("SCREEN_BUILDING_UPGRADE", shows[1]);
		Assert.Contains("Title: Research Lab Upgrades", shows[1]);
		Assert.Contains("BuildingRowName: Test Kitchen\nBuildingRowValue: <style=UpgradeStat_Value>4</style>\nBuildingRowRequires: \nBuyBuildingCost: $1,500", shows[1]);
		Assert.StartsWith("SCREEN_BUILDING_PURCHASED", shows[2]);
		Assert.Contains("NewValue: 4", shows[2]);
		Assert.Contains("Cash: $500", shows[2]);
		Assert.Contains("ResearchCurrentName: Test Kitchen", shows[3]);
		Assert.StartsWith("SCREEN_BUILDING_UPGRADE", shows[4]);
		Assert.Contains("BuyBuildingCost: $6,000", shows[4]);
		Assert.Contains("Cash: $500", shows[4]);
		Assert.DoesNotContain("Exception", run.Log);
	}

	[Fact]
	public void UpgradeAllAndTheFreeUpgradeMoveBuildingsOnAtNoCostInDebugMode()
	{
		// Both shortcuts are tried before and after SetDebugMode True. Before it they are not
		// active, and the script prints that instead of tapping.
		var run = GameRun.Start("wait 3", "push SCREEN_SETTINGS", "tap UpgradeAll", "pop", "push SCREEN_RESEARCH", "tap ResearchFreeUpgrade", "pop",
			"call AppManager.SetDebugMode True", "push SCREEN_SETTINGS", "tap UpgradeAll", "pop", "push SCREEN_RESEARCH", "show",
			"tap ResearchFreeUpgrade", "wait 3", "show", "pop", "show", "quit");
		var shows = Shows(run);

		// Those two lines come before any show, so Shows makes them entry 0 and the lab screen
		// entry 1.
		Assert.StartsWith("no active object: UpgradeAll\nno active object: ResearchFreeUpgrade\nSCREEN_", run.Output);
		Assert.Contains("ResearchCurrentName: Test Kitchen", shows[1]);
		// The free upgrade moves the lab to value 5 and Science Lab, while cash stays at $2,500.
		Assert.StartsWith("SCREEN_BUILDING_PURCHASED", shows[2]);
		Assert.Contains("NewValue: 5", shows[2]);
		Assert.Contains("ResearchCurrentName: Science Lab", shows[3]);
		Assert.Contains("Cash: $2,500", shows[3]);
		Assert.DoesNotContain("Exception", run.Log);
	}

	[Fact]
	public void BuildingValuesCarryTheUpgradesBought()
	{
		var run = GameRun.Start("wait 3", "push SCREEN_BOTTLER", "show", "pop", "pop", "push SCREEN_UPGRADES", "tap BuyUpgrade", "pop",
			"push SCREEN_BOTTLER", "show", "quit");
		var shows = Shows(run);

		// One bought upgrade raises Hand Bottler from 1 bottle to 2 bottles, with the unit turning
		// plural, and Bench Bottler's row reads 3.
		Assert.Contains("BuildingRowName: Hand Bottler\nBuildingRowValue: <style=UpgradeStat_Value>1</style> <style=UpgradeStat_Unit>bottle</style>", shows[0]);
		Assert.Contains("BuildingRowName: Hand Bottler\nBuildingRowValue: <style=UpgradeStat_Value>2</style> <style=UpgradeStat_Unit>bottles</style>", shows[1]);
		Assert.Contains("BuildingRowName: Bench Bottler\nBuildingRowValue: <style=UpgradeStat_Value>3</style>", shows[1]);
	}

	// The tier's other upgrades bought: Quick Hands' five levels complete it, which upgrades the pub
	// and grows the town.
	[Fact]
	public void UpgradeLevelsCostCashOrCapsAndCompletingATierMovesOnAndGrowsThePub()
	{
		// The tier's other three upgrades start at level 5, so only Quick Hands is left.
		string dir = GameRun.SavedGame("UPGRADE_UPG_RECIPE_PROFIT=5", "UPGRADE_UPG_DELIVERY_TIME=5", "UPGRADE_UPG_WAREHOUSE_STORAGE=5");
		// CompleteTier is tapped first while it is inactive. One cash level and one caps level
		// follow, then four more cash levels bring Quick Hands to x5.
		var run = GameRun.StartIn(dir, "wait 3", "push SCREEN_UPGRADES", "show", "tap CompleteTier", "tap BuyUpgrade", "tap BuyCapsUpgrade", "show",
			"tap BuyUpgrade", "tap BuyUpgrade", "tap BuyUpgrade", "tap BuyUpgrade", "show", "tap CompleteTier", "wait 3", "pop", "show", "quit");
		var shows = Shows(run);

		Assert.Contains("UpgradeName: Quick Hands\nUpgradeDescription: Bottles per tap 1\nUpgradeLevel: x0\nUpgradeValue: \nBuyUpgradeCost: $100", shows[0]);
		Assert.Contains("no active object: CompleteTier", shows[0]);
		Assert.Contains("UpgradeName: Quick Hands\nUpgradeDescription: Bottles per tap 1\nUpgradeLevel: x1\nUpgradeValue: +1\nBuyUpgradeCost: $150", shows[1]);
		Assert.Contains("CapsUpgradeName: Exchange Rate\nCapsUpgradeDescription: Cash converter pays 10%\nCapsUpgradeLevel: x1\nCapsUpgradeValue: +10%", shows[1]);
		Assert.Contains("TierProgress: 80%", shows[1]);
		// The first level cost $100, leaving $2,400, and the next level is priced at $150.
		Assert.Contains("Cash: $2,400\nGoldCaps: 0 caps", shows[1]);
		Assert.Contains("TierProgress: 100%", shows[2]);
		Assert.Contains("CompleteTierLabel: Complete", shows[2]);
		// After completing, the tier reads Tier 2, the pub is Beer Hall, and the list holds the
		// new tier's upgrades.
		Assert.Contains("Tier: Tier 2", shows[3]);
		Assert.Contains("TierPubName: Beer Hall", shows[3]);
		Assert.Contains("UpgradeName: Conveyor", shows[3]);
		Assert.Contains("UpgradeName: Haggling\nUpgradeDescription: Fire sale value 5%", shows[3]);
		Assert.Contains("Progress: 0.25|| level = 0 || maxLevel: 4", run.Log);
		Assert.Contains("Progress: 0.5|| level = 1 || maxLevel: 4", run.Log);
	}

	[Fact]
	public void BuildingSlotsUpgradeLevelsAndTierAreSavedRestoredAndReset()
	{
		string dir = GameRun.NewSaveDir();
		// The first launch buys the lab building and one upgrade, and its save must name
		// RESEARCH_1.
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_RESEARCH", "tap ResearchUpgrades",
			"tap BuyBuilding", "wait 3", "pop", "pop", "push SCREEN_UPGRADES", "tap BuyUpgrade", "quit");
		Assert.Contains("RESEARCH_1", first.SaveFile);
		// The second launch shows both as restored, then resets through Action0 and shows them
		// back at Kitchen Lab and x0.
		var run = GameRun.StartIn(dir, "wait 3", "push SCREEN_RESEARCH", "show", "pop", "push SCREEN_UPGRADES", "show", "pop",
			"call PersistenceManager.AskResetGame", "tap Action0", "wait 1", "push SCREEN_RESEARCH", "show", "pop", "push SCREEN_UPGRADES", "show", "quit");
		var shows = Shows(run);

		Assert.Contains("ResearchCurrentName: Test Kitchen", shows[0]);
		Assert.Contains("UpgradeName: Quick Hands\nUpgradeDescription: Bottles per tap 1\nUpgradeLevel: x1", shows[1]);
		Assert.Contains("ResearchCurrentName: Kitchen Lab", shows[2]);
		Assert.Contains("UpgradeName: Quick Hands\nUpgradeDescription: Bottles per tap 1\nUpgradeLevel: x0", shows[3]);
	}

	[Fact]
	public void TappingTownBuildingsOpensTheirScreens()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "wait 2", "tap RESEARCH_0(Clone)", "wait 1", "show",
			"pop", "tap Plot1", "show", "quit");
		var shows = Shows(run);

		Assert.StartsWith("SCREEN_RESEARCH", shows[0]);
		Assert.StartsWith("SCREEN_BREWHOUSE", shows[1]);
		Assert.DoesNotContain("Exception", run.Log);
	}

	[Fact]
	public void BuildingIndicatorsFollowBrewingAndTheTownFollowsBottling()
	{
		// The first brewhouse's indicator reads empty before brewing, brewing right after
		// selecting, and ready to bottle after 16 seconds. The bottling and the 10-second wait
		// after the last show are there only for the log checks against exceptions and errors.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "show", "tap Plot1", "tap SelectForBrewing", "pop", "show",
			"wait 16", "show", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1", "tap BottlePushButton", "tap BottlePushButton", "wait 10", "quit");
		var shows = Shows(run);

		Assert.Contains("IndicatorEmpty: Ready to brew", shows[0]);
		Assert.Contains("IndicatorBrewing: Brewing", shows[1]);
		Assert.DoesNotContain("IndicatorEmpty", shows[1]);
		Assert.Contains("IndicatorReady: Ready to bottle", shows[2]);
		Assert.DoesNotContain("Exception", run.Log);
		Assert.DoesNotContain("Error", run.Log);
	}

	[Fact]
	public void RewardsFlyToTheirCounterAndCreditItWhenTheyLand()
	{
		// Show 0 is right after the conversion, show 1 six seconds later, and show 2 eight seconds
		// after the drone is tapped.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_CASH_CONVERTER", "tap BuyCash", "tap Action0", "show",
			"wait 6", "show", "pop", "call TownController.DroneStart", "wait 8", "tap Drone", "wait 8", "show", "quit");
		var shows = Shows(run);

		// Cash is unchanged right after buying, so it is credited only later; six seconds on it is
		// $1,000 higher.
		Assert.Contains("Cash: $2,500\nGoldCaps: 0 caps", shows[0]);
		Assert.Contains("Cash: $3,500", shows[1]);
		// The drone's reward is only bounded: the total must fall between $3,600 and $3,799.
		Assert.Matches(@"Cash: \$3,[6-7]\d\d\n", shows[2]);
	}

	[Fact]
	public void RandomCustomersAreMadeFromTheCharacterPartsAndSavedWithTheGame()
	{
		// Two launches from one directory; the second must save exactly the parts the first one
		// made.
		string dir = GameRun.NewSaveDir();
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "wait 2", "quit");
		var again = GameRun.StartIn(dir, "wait 3", "quit");
		// Captures each part's category id and sprite name as they appear inside the escaped JSON
		// of the save.
		var parts = new Regex(@"_categoryId\\"":\\""([\w-]+)\\"",\\""_spriteName\\"":\\""([\w-]*)\\""");
		var before = parts.Matches(first.SaveFile).Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToArray();

		Assert.Equal(new[] { "Male-body", "Male-hair", "Any-hat" }, before.Select(p => p.Split('=')[0]));
		// Through the \1 back-reference, each sprite name is either empty or the category id plus
		// a hyphen and one digit.
		Assert.All(before, p => Assert.Matches(@"^([\w-]+)=(\1-\d)?$", p));
		// The second save lists the same parts with the same sprites, in the same order.
		Assert.Equal(before, parts.Matches(again.SaveFile).Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value));
	}
}
