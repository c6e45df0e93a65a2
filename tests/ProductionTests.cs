/*
 * Checks brewing, plots, research, prototypes, hops, challenges and persistence by typing scripts
 * built from the command arrays below. Run and RunIn join the parts in order, add "quit", and fail
 * the test on a nonzero exit code or any "Exception" in the log. The test that expects a logged
 * exception therefore calls GameRun.Start directly. Shows splits the output into trimmed blocks,
 * one per show, which the asserts index from 0.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ProductionTests
{
	// A new game whose tutorial the player skipped (which also lets the game save).
	static readonly string[] NewGame = { "wait 3", "call BreweryManager.DisableTutorial" };
	/// <summary>
	/// Starts brewing the first brewhouse's recipe and leaves its screen open.
	/// </summary>
	static readonly string[] BrewFirstRecipe = { "call BrewhouseManager.ShowBrewhouseScreen 0", "tap SelectForBrewing" };
	/// <summary>
	/// Plot 1 costs $1,500, which leaves $1,000 of a new game's cash; the pop closes the purchase
	/// screen.
	/// </summary>
	static readonly string[] BuyPlot = { "call BrewhouseManager.ShowBrewhouseScreen 1", "tap BuyPlot", "pop" };
	/// <summary>
	/// Leaves two screens open, which the scripts that follow close with two pops. Bought after a
	/// plot, the pale ale leaves $250 of the $1,000.
	/// </summary>
	static readonly string[] BuyPaleAle = { "push SCREEN_RESEARCH", "call ScrollRectGridSnap.ScrollToIx 1", "wait 1", "tap BuyPrototype", "wait 1" };

	// The research setup of the lager: three bubbles popped, three dials stopped, the result confirmed.
	static readonly string[] ResearchLager =
	{
		"push SCREEN_RESEARCH", "call ScrollRectGridSnap.ScrollToIx 0", "wait 1", "tap StartResearch",
		"tap TweakBubble", "tap TweakBubble", "tap TweakBubble", "show", "wait 1",
		"call RecipeBoostStageListItem#0.StopBoostDial", "wait 1", "call RecipeBoostStageListItem#1.StopBoostDial", "wait 1",
		"call RecipeBoostStageListItem#2.StopBoostDial", "wait 1", "show", "tap ConfirmRecipe",
	};

	/// <summary>
	/// Each test run gets a fresh save folder unless RunIn is given one.
	/// </summary>
	static GameRun Run(params IEnumerable<string>[] parts)
	{
		return RunIn(GameRun.NewSaveDir(), parts);
	}

	static GameRun RunIn(string dir, params IEnumerable<string>[] parts)
	{
		var run = GameRun.StartIn(dir, parts.SelectMany(p => p).Concat(new[] { "quit" }).ToArray());
		Assert.Equal(0, run.ExitCode);
		Assert.DoesNotContain("Exception", run.Log);
		return run;
	}

	// What each `show` printed: the top screen's id, then its texts.
	static List<string> Shows(GameRun run)
	{
		var shows = new List<string>();
		foreach (string line in run.Output.Split('\n'))
		{
			if (line.StartsWith("SCREEN_"))
			{
				// Each screen line opens a new block; anything printed before the first one is
				// dropped.
				shows.Add("");
			}
			if (shows.Count > 0)
			{
				// Lines are trimmed and end in "\n", so an assert such as "SCREEN_BREWHOUSE\n"
				// matches only that exact id.
				shows[shows.Count - 1] += line.Trim() + "\n";
			}
		}
		return shows;
	}

	// ------------------------------------------------------
	[Fact]
	public void NewGameHasTheDefaultBrewhouseAndPlotsForSale()
	{
		var shows = Shows(Run(NewGame, new[] { "call BrewhouseManager.ShowBrewhouseScreen 0", "show", "pop",
			"call BrewhouseManager.ShowBrewhouseScreen 1", "show" }));

		Assert.StartsWith("SCREEN_BREWHOUSE\n", shows[0]);
		Assert.Contains("RecipeName: Classic Lager", shows[0]);
		Assert.StartsWith("SCREEN_BREWHOUSE_FOR_SALE\n", shows[1]);
		Assert.Contains("PlotCost: $1,500", shows[1]);
	}

	[Fact]
	public void BuyingAPlotTakesItsCostAndIsRefusedWithoutEnoughCash()
	{
		// Plot 2 costs $2,250, more than the $1,000 left, so the for-sale screen stays and the
		// cash is unchanged.
		var shows = Shows(Run(NewGame, new[] { "call BrewhouseManager.ShowBrewhouseScreen 1", "tap BuyPlot", "show", "pop",
			"call BrewhouseManager.ShowBrewhouseScreen 2", "tap BuyPlot", "show" }));

		Assert.StartsWith("SCREEN_BUILDING_PURCHASED\n", shows[0]);
		Assert.Contains("Cash: $1,000", shows[0]);
		Assert.StartsWith("SCREEN_BREWHOUSE_FOR_SALE\n", shows[1]);
		Assert.Contains("PlotCost: $2,250", shows[1]);
		Assert.Contains("Cash: $1,000", shows[1]);
	}

	[Fact]
	public void ABrewProgressesWithGameTimeUntilReadyAndEmptyingClearsIt()
	{
		// Ten seconds remain after five, so a brew takes 15 game seconds and is ready by the
		// 16-second mark.
		var shows = Shows(Run(NewGame, BrewFirstRecipe, new[] { "wait 5", "show", "wait 11", "show", "tap EmptyBrewhouse", "show" }));

		Assert.Contains("StateBrewing: Brewing", shows[0]);
		Assert.Contains("BrewTimeRemaining: 00:00:10", shows[0]);
		Assert.Contains("StateReady: Ready", shows[1]);
		Assert.Contains("BrewProgress: 100%", shows[1]);
		Assert.DoesNotContain("BrewProgress", shows[2]);
		Assert.Contains("RecipeName: Classic Lager", shows[2]);
	}

	[Fact]
	public void SkippingABrewWithCapsOrAVideoFinishesIt()
	{
		// The caps skip costs 1 of the 5 caps; the video skip after it takes none, so both shows
		// read 4.
		var shows = Shows(Run(NewGame, BrewFirstRecipe, new[] { "wait 2", "tap SpeedUpBrewing", "show", "tap SkipWithCaps", "wait 0.1", "show",
			"tap EmptyBrewhouse", "tap SelectForBrewing", "tap SpeedUpBrewing", "tap VideoAdButton", "wait 0.1", "show" }));

		Assert.StartsWith("SCREEN_SKIP_TIME\n", shows[0]);
		Assert.Contains("SkipCapsCost: 1 cap", shows[0]);
		Assert.Contains("StateReady: Ready", shows[1]);
		Assert.Contains("GoldCaps: 4 caps", shows[1]);
		Assert.Contains("StateReady: Ready", shows[2]);
		Assert.Contains("GoldCaps: 4 caps", shows[2]);
	}

	[Fact]
	public void AResearchRunsFromTheTweaksToTheUpgradedRecipe()
	{
		// ResearchLager already printed shows 0 and 1, so this script's shows start at 2.
		var shows = Shows(Run(NewGame, ResearchLager, new[] { "show", "tap SpeedUpResearch", "tap SkipWithCaps", "wait 1",
			"tap ShowResearchComplete", "show", "tap ConfirmResearch", "wait 6", "show" }));

		Assert.StartsWith("SCREEN_RECIPE_TWEAKS\n", shows[0]);
		Assert.Contains("TierPoints: 0", shows[0]);
		Assert.StartsWith("SCREEN_RECIPE_BOOSTED\n", shows[1]);
		Assert.Contains("BoostTitle: Recipe improved!", shows[1]);
		Assert.Contains("ResearchProgress: 0%", shows[2]);
		Assert.Contains("Cash: $2,400", shows[2]);
		Assert.Contains("PrevRecipeScore: 10", shows[3]);
		// Skipping the research with caps brings them from 5 down to 2.
		Assert.Contains("GoldCaps: 2 caps", shows[3]);
		Assert.StartsWith("SCREEN_RECIPE_UPGRADED\n", shows[4]);
		Assert.Contains("RecipeLevel: 1", shows[4]);
		Assert.DoesNotContain("RangeScore: 10\n", shows[4]);
	}

	[Fact]
	public void CancellingAResearchAsksFirstThenGivesItUp()
	{
		// Shows 0 and 1 come from ResearchLager; Action0 confirms the cancel question.
		var shows = Shows(Run(NewGame, ResearchLager, new[] { "tap CancelResearch", "show", "tap Action0", "show" }));

		Assert.Contains("Message: Stop researching Lager? Progress will be lost.", shows[2]);
		Assert.Contains("ResearchProgress: 0%", shows[2]);
		Assert.Contains("ResearchTime: 00:02:30", shows[3]);
		Assert.Contains("ResearchRecipeLevel: 0", shows[3]);
	}

	[Fact]
	public void APrototypeUnlocksByItsStatAndIsBought()
	{
		// The prototype stays locked until a plot is bought.
		var shows = Shows(Run(NewGame, new[] { "push SCREEN_RESEARCH", "show", "pop" }, BuyPlot, BuyPaleAle,
			new[] { "show", "pop", "show", "tap StartResearch", "show" }));

		Assert.Contains("PrototypeLocked: Buy 1 brewhouse plot", shows[0]);
		Assert.StartsWith("SCREEN_RECIPE_UPGRADED\n", shows[1]);
		Assert.Contains("RecipeName: Classic Pale Ale", shows[1]);
		Assert.Contains("Cash: $250", shows[1]);
		// Its next research costs the level's price, more than the cash left.
		Assert.Contains("ResearchRecipeLevel: 1\nResearchCost: Improve $375", shows[2]);
		Assert.StartsWith("SCREEN_RESEARCH\n", shows[3]);
		// StartResearch with $250 against a $375 cost opens the not-enough-cash popup on the
		// research screen.
		Assert.Contains("CashPopupLabel: Not enough cash", shows[3]);
	}

	// The cash covers the prototype but not its first research: the game throws in the purchase and
	// again as the research screen shows; the start logs each and goes on.
	[Fact]
	public void AGameExceptionInAPressIsLoggedAndTheGameGoesOn()
	{
		// Three upgrades are bought after the plot before the pale ale, so the cash left is below
		// the pale ale's first research.
		var run = GameRun.Start(NewGame.Concat(BuyPlot).Concat(new[] { "push SCREEN_UPGRADES", "tap BuyUpgrade", "tap BuyUpgrade",
			"tap BuyUpgrade", "pop" }).Concat(BuyPaleAle).Concat(new[] { "pop", "push SCREEN_RESEARCH", "show", "quit" }).ToArray());

		// The process still exits normally; the exception only appears as a stack trace in the
		// log.
		Assert.Equal(0, run.ExitCode);
		Assert.Contains("at ResearchScreen.OnScreenShowCompleted", run.Log);
		Assert.StartsWith("SCREEN_RESEARCH\n", Shows(run)[0]);
	}

	[Fact]
	public void ANameSubmittedInTheNameFieldRenamesTheRecipeOnItsCard()
	{
		// Shows 0 and 1 come from ResearchLager; the renamed card is the third show.
		var shows = Shows(Run(NewGame, ResearchLager, new[] { "tap SpeedUpResearch", "tap SkipWithCaps", "wait 1", "tap ShowResearchComplete",
			"tap DesignBottle", "push SCREEN_RECIPE_DESIGN", "type RecipeNameInput Hoppy Days", "tap SaveDesign", "wait 6", "show" }));

		Assert.StartsWith("SCREEN_RECIPE_UPGRADED\n", shows[2]);
		Assert.Contains("RecipeName: Hoppy Days", shows[2]);
		Assert.Contains("RecipeLevel: 1", shows[2]);
	}

	// The tutorial's warehouse step stocks 15 bottles of lager: the brew list shows the bought beers, the
	// stock list the stocked one, whose popup card dumps its stock.
	[Fact]
	public void TheRecipeListsShowTheirBeersAndACardPopupDumpsTheStock()
	{
		// No tutorial skip here: the two backdrop taps walk through the tutorial's warehouse step,
		// which stocks 15 bottles of lager.
		var shows = Shows(Run(new[] { "wait 3", "push SCREEN_WAREHOUSE", "wait 1", "tap TutorialBackdrop", "wait 0.5", "tap TutorialBackdrop",
			"wait 0.5", "pop", "call BrewhouseManager.ShowBrewhouseScreen 0", "wait 1", "show", "tap ShowPopupPanel", "show",
			"tap DumpFromWarehouse", "wait 1", "show" }));

		// The stocked lager appears in both lists, once with 15 bottles in each.
		Assert.Equal(2, shows[0].Split('\n').Count(l => l == "RecipeStock: 15 bottles"));
		Assert.Contains("RecipeName: Classic Lager\nRecipeScore: 10\nRecipeLevel: 0", shows[0]);
		Assert.DoesNotContain("Pale Ale", shows[0]);
		Assert.Contains("PopupRecipeStock: 15\nPopupRecipeFireSalePrice: $12", shows[1]);
		// After the dump only one stock line is left, and it reads 0.
		Assert.Single(shows[2].Split('\n'), l => l.StartsWith("RecipeStock: "));
		Assert.Contains("RecipeStock: 0 bottles", shows[2]);
	}

	[Fact]
	public void UpgradingTheHopsRestartsTheBreweryAndKeepsTheHops()
	{
		// With two beers owned the hops challenge is complete; Action0 confirms the upgrade, which
		// spends the last $250 and restarts the brewery.
		var shows = Shows(Run(NewGame, BuyPlot, BuyPaleAle, new[] { "pop", "pop", "push SCREEN_HOPS", "wait 1", "show", "tap UpgradeHops",
			"tap Action0", "wait 1", "show", "wait 3", "call BrewhouseManager.ShowBrewhouseScreen 1", "show" }));

		Assert.Contains("UpgradeHopsLabel: Upgrade", shows[0]);
		Assert.Contains("ChallengeCompleteLabel: Complete", shows[0]);
		Assert.StartsWith("SCREEN_HOPS_UPGRADED\n", shows[1]);
		Assert.Contains("ActiveHopsName: Golden Hops", shows[1]);
		Assert.Contains("Cash: $0", shows[1]);
		// The restart sells off the bought plot, so plot 1 is for sale again.
		Assert.StartsWith("SCREEN_BREWHOUSE_FOR_SALE\n", shows[2]);
	}

	[Fact]
	public void AChallengeIsStoppedFromItsListItem()
	{
		var shows = Shows(Run(NewGame, new[] { "push SCREEN_HOPS", "show", "tap StopChallenge", "show" }));

		Assert.Contains("ChallengeInProgressLabel: In progress", shows[0]);
		Assert.DoesNotContain("ChallengeInProgressLabel", shows[1]);
		Assert.DoesNotContain("GoalToGo", shows[1]);

		// A cancelled challenge stays undone when its goals are reached later.
		shows = Shows(Run(NewGame, new[] { "push SCREEN_HOPS", "tap CancelChallenge", "pop" }, BuyPlot, BuyPaleAle,
			new[] { "pop", "pop", "push SCREEN_HOPS", "wait 1", "show" }));
		Assert.Contains("GoalDesc: Own 2 beers\nUpgradeHopsLabel: Locked", shows[0]);
		Assert.DoesNotContain("ChallengeCompleteLabel", shows[0]);
	}

	[Fact]
	public void ProductionComesBackAfterARestartAndAResetClearsIt()
	{
		string dir = GameRun.NewSaveDir();
		// The first run leaves a brew under way, a research under way, the pale ale bought and
		// plot 1 owned.
		RunIn(dir, NewGame, BuyPlot, BuyPaleAle, new[] { "pop", "pop" }, ResearchLager, new[] { "pop" }, BrewFirstRecipe, new[] { "wait 5" });
		string[] look = { "wait 1", "call BrewhouseManager.ShowBrewhouseScreen 0", "show", "pop", "push SCREEN_RESEARCH", "show", "pop",
			"push SCREEN_HOPS", "show", "pop", "call BrewhouseManager.ShowBrewhouseScreen 1", "show", "pop" };
		var restored = Shows(RunIn(dir, look));
		// The reset run looks at the same screens after the reset, then buys a plot to check that
		// the hops goal counts again from zero.
		var reset = Shows(RunIn(dir, new[] { "wait 1", "call PersistenceManager.AskResetGame", "tap Action0" }, look, BuyPlot,
			new[] { "push SCREEN_HOPS", "show" }));

		Assert.Contains("StateBrewing: Brewing", restored[0]);
		Assert.Contains("ResearchProgress: ", restored[1]);
		// The restored save remembers the plot, so the pale ale is no longer locked behind it.
		Assert.DoesNotContain("PrototypeLocked: Buy 1 brewhouse plot", restored[1]);
		Assert.Contains("UpgradeHopsLabel: Upgrade", restored[2]);
		Assert.StartsWith("SCREEN_BREWHOUSE\n", restored[3]);
		Assert.Contains("RecipeName: Classic Lager", reset[0]);
		Assert.Contains("ResearchTime: 00:02:30", reset[1]);
		Assert.Contains("PrototypeLocked: Buy 1 brewhouse plot", reset[1]);
		Assert.Contains("UpgradeHopsLabel: Locked", reset[2]);
		Assert.StartsWith("SCREEN_BREWHOUSE_FOR_SALE\n", reset[3]);
		// The fifth show comes from the hops screen pushed after BuyPlot.
		Assert.Contains("GoalDesc: Buy 1 brewhouse plot\nGoalDoneLabel: Complete", reset[4]);
	}
}
