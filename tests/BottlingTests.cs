/*
 * Plays scripted runs through the bottling loop and checks what each screen prints. Each test
 * joins command lists (the shared Bottling opening, runs of bottle taps and its own steps) into
 * one script and starts it with GameRun. It then cuts the output into one chunk per show and looks
 * for the expected lines. A few tests also read a number out of a line or a key out of the save
 * file. Several tests bottle a whole batch with 50 taps and wait 4 before leaving the bottler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

public class BottlingTests
{
	// A lager brewed in the first brewhouse and waited out, then its ready brew dragged onto the bottler.
	static readonly string[] Bottling =
	{
		"wait 3", "call BreweryManager.DisableTutorial", "call BrewhouseManager.ShowBrewhouseScreen 0",
		"tap SelectForBrewing", "pop", "wait 16", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1",
	};

	/// <summary>
	/// One tap command per bottle; Taps(50) fills a whole 50-bottle batch, as the BatchSize line
	/// shows.
	/// </summary>
	static string[] Taps(int count)
	{
		return Enumerable.Repeat("tap BottlePushButton", count).ToArray();
	}

	static GameRun Run(params IEnumerable<string>[] parts)
	{
		// Parts are joined in the order given and quit is added at the end, so callers never end
		// their scripts themselves.
		return GameRun.Start(parts.SelectMany(p => p).Append("quit").ToArray());
	}

	// What each `show` printed, in order.
	static string[] Shows(GameRun run)
	{
		// Each show's dump begins with SCREEN_ and the screen's name; splitting there and skipping
		// the first piece drops whatever came before the first show (nothing when the output opens
		// with one), so index 0 is the first show.
		return run.Output.Split("SCREEN_").Skip(1).ToArray();
	}

	static int Number(string shown, string name)
	{
		string line = shown.Split('\n').First(l => l.StartsWith(name + ": "));
		// Only the digits after "name: " are kept, so "Cash: $2,532" gives 2532 and "PubProgress:
		// 45%" gives 45; a sign or a decimal point would be dropped too.
		return int.Parse(new string(line.Substring(name.Length + 2).Where(char.IsDigit).ToArray()));
	}

	static string Saved(GameRun run, string key)
	{
		// The save file keeps parallel _keys and _values arrays; the value at the key's index is
		// returned, or null when the key was never saved.
		var state = JsonDocument.Parse(run.SaveFile).RootElement;
		var keys = state.GetProperty("_keys").EnumerateArray().Select(k => k.GetString()).ToList();
		return keys.Contains(key) ? state.GetProperty("_values")[keys.IndexOf(key)].GetString() : null;
	}

	[Fact]
	public void AReadyBrewDroppedOnTheBottlerOpensBottlingOfThatBatch()
	{
		var run = Run(Bottling, new[] { "show" });

		string shown = Shows(run)[0];
		Assert.StartsWith("BOTTLER", shown);
		// 50 bottles from 25 litres is half a litre per bottle, which every later litre count in
		// these tests follows.
		Assert.Contains("BottlingRecipeName: Classic Lager", shown);
		Assert.Contains("BatchSize: 50 bottles", shown);
		Assert.Contains("LitresLeft: 25 litres", shown);
	}

	[Fact]
	public void OnAFirstStartTheTutorialTeachesTheBottling()
	{
		var firstStart = Bottling.Where(line => !line.Contains("DisableTutorial"));
		// Without the switch-off the tutorial runs; its text is read before the first tap, after
		// one tap and after ten more.
		var run = Run(firstStart, new[] { "show", "tap BottlePushButton", "show" }, Taps(10), new[] { "show" });

		string[] shows = Shows(run);
		Assert.Contains("TutorialText: The bottler turns your beer into bottles.", shows[0]);
		Assert.Contains("TutorialText: Tap the button to fill a bottle.", shows[1]);
		Assert.Contains("TutorialText: Great! Keep tapping", shows[2]);
	}

	[Fact]
	public void EachTapBottlesAndTheBottlesFlyIntoTheWarehouse()
	{
		var run = Run(Bottling, Taps(10), new[] { "show", "wait 2", "show", "push SCREEN_WAREHOUSE", "show" });

		string[] shows = Shows(run);
		// Right after ten taps the warehouse still shows 0 and the litres 21; two seconds later
		// all 10 have landed and 25 - 10 × 0.5 = 20 litres are left, the 80% shown.
		Assert.Contains("LitresLeft: 21 litres", shows[0]);
		Assert.Contains("WarehouseStock: 0 bottles", shows[0]);
		Assert.Contains("LitresLeft: 20 litres", shows[1]);
		Assert.Contains("Progress: 80%", shows[1]);
		Assert.Contains("WarehouseStock: 10 bottles", shows[1]);
		// The third show is the warehouse screen, where the lager's card holds the 10 landed
		// bottles.
		Assert.Contains("CardStock: 10 bottles", shows[2]);
	}

	// Holding for the last bottle, which spawns none, completes the batch; then holding bottles on at the
	// conveyor upgrade's rate, and the release counts as a tap.
	[Fact]
	public void HoldingTheBottleButtonBottlesOnWithTheConveyor()
	{
		var conveyor = new[] { "wait 3", "push SCREEN_UPGRADES", "tap BuyUpgrade", "pop" };
		// Skip(1) drops the opening wait, already spent before buying the conveyor, and Skip(2)
		// also drops the tutorial switch-off, which is done already; this script ends with its own
		// quit because it does not go through Run.
		var run = GameRun.StartIn(GameRun.SavedGame("UPGRADE_TIER=2"), new[] { conveyor, Bottling.Skip(1), Taps(49),
			new[] { "hold BottlePushButton 1", "wait 2", "show", "pop" }, Bottling.Skip(2), new[] { "hold BottlePushButton 5", "wait 2", "show", "quit" } }
			.SelectMany(p => p).ToArray());

		// The first show follows the 49 taps and the hold for the last bottle; the last show
		// follows the five-second hold on the second batch.
		Assert.StartsWith("BATCH_COMPLETE", Shows(run)[0]);
		Assert.Contains("WarehouseStock: 55 bottles", Shows(run).Last());
	}

	[Fact]
	public void LeavingEarlyKeepsTheRestAndTheDrainedBatchCompletes()
	{
		// Leaving after 10 bottles keeps the brew ready; coming back resumes at 20 litres, and the
		// remaining 40 taps finish the 50-bottle batch.
		var run = Run(Bottling, Taps(10), new[] { "pop", "wait 2", "show", "push SCREEN_BOTTLER", "wait 1", "show" }, Taps(40),
			new[] { "wait 4", "show", "pop", "show" });

		string[] shows = Shows(run);
		// This show is taken two seconds after leaving, on the screen that pop returned to, which
		// still lists the ready lager.
		Assert.Contains("ReadyBrewRecipeName: Classic Lager", shows[0]);
		Assert.Contains("LitresLeft: 20 litres", shows[1]);
		Assert.StartsWith("BATCH_COMPLETE", shows[2]);
		Assert.Contains("BatchRecipeName: Classic Lager", shows[2]);
		Assert.Contains("BatchesBrewed: 1", shows[2]);
		Assert.DoesNotContain("ReadyBrew", shows[3]);
		// The save keeps the recipe's key, RECIPE_LAGER, while the screens show the name Classic
		// Lager.
		Assert.Equal("RECIPE_LAGER", Saved(run, "RECIPE_LAST_BOTTLED"));
	}

	[Fact]
	public void TheWarehouseListsStockAndCapacityAndFollowsLandingBottles()
	{
		var run = Run(Bottling, Taps(10), new[] { "push SCREEN_WAREHOUSE", "show", "wait 2", "show" });

		string[] shows = Shows(run);
		// The lager's card is already listed at 0 while the ten bottles are still in the air.
		Assert.Contains("Capacity: 100 bottles", shows[0]);
		Assert.Contains("CardRecipeName: Classic Lager", shows[0]);
		Assert.Contains("CardStock: 0 bottles", shows[0]);
		// The leading newline tells the warehouse's own Stock line apart from CardStock, which
		// also ends in "Stock: ".
		Assert.Contains("\nStock: 10 bottles", shows[1]);
		Assert.Contains("CardStock: 10 bottles", shows[1]);
	}

	[Fact]
	public void AFireSaleSellsTheChosenShareForItsPrice()
	{
		var run = Run(Bottling, Taps(50), new[] { "wait 4", "pop", "push SCREEN_WAREHOUSE", "tap FireSaleButton",
			"show", "tap MoreStock", "show", "tap MoreStock", "show", "tap LessStock", "tap LessStock", "tap LessStock", "show",
			"tap StartFireSale", "wait 2", "show" });

		string[] shows = Shows(run);
		// A full batch leaves 50 bottles: 50% is 25; two MoreStock taps give 60% and then 70%
		// (35); three LessStock taps give 40% (20 bottles, $32); after the sale 50 - 20 = 30
		// remain and cash is $2,500 + $32.
		Assert.Contains("SharePercent: 50%", shows[0]);
		Assert.Contains("ShareStock: 25 bottles", shows[0]);
		Assert.Contains("SharePercent: 60%", shows[1]);
		Assert.Contains("SharePercent: 70%\nShareStock: 35 bottles", shows[2]);
		Assert.Contains("ShareStock: 20 bottles", shows[3]);
		Assert.Contains("Reward: $32", shows[3]);
		Assert.StartsWith("WAREHOUSE", shows[4]);
		Assert.Contains("\nStock: 30 bottles", shows[4]);
		Assert.Contains("Cash: $2,532", shows[4]);
	}

	[Fact]
	public void ThePubScreenFollowsThePubsSalesToItsNextLevel()
	{
		var run = Run(Bottling, Taps(50), new[] { "wait 4", "pop", "push SCREEN_SITUATION", "tap YesButton", "wait 3", "pop",
			"push SCREEN_SELLER", "show", "wait 10", "show" });

		string[] shows = Shows(run);
		int before = Number(shows[0], "PubBottlesSold"), after = Number(shows[1], "PubBottlesSold");
		// Sales come over time after the situation is accepted with YesButton, so ten seconds must
		// sell at least one more bottle.
		Assert.True(after > before);
		Assert.Contains("PubNextLevelAt: 200 bottles", shows[1]);
		// PubProgress is checked as a percentage of the 200-bottle level, sold / 200 × 100 = sold
		// / 2, within half a point for rounding.
		Assert.InRange(Number(shows[1], "PubProgress") - after / 2.0, -0.5, 0.5);
	}

	[Fact]
	public void TheCashConverterSwapsCapsForCashOnlyWhenThereAreEnough()
	{
		var run = GameRun.Start("wait 3", "push SCREEN_CASH_CONVERTER", "show", "tap BuyCash", "show", "tap Action0", "wait 1",
			"show", "tap BuyCash", "wait 1", "show", "quit");

		string[] shows = Shows(run);
		// The BuyCash offer swaps the 5 starting caps for $1,000, so confirming with Action0 turns
		// $2,500 into $3,500 and leaves 0 caps; a second BuyCash with no caps asks nothing and
		// changes nothing.
		Assert.Contains("OfferCash: $6,000", shows[0]);
		Assert.Contains("Message: Swap 5 caps for $1,000?", shows[1]);
		Assert.Contains("Cash: $3,500", shows[2]);
		Assert.Contains("GoldCaps: 0 caps", shows[2]);
		Assert.DoesNotContain("Message:", shows[3]);
		Assert.Contains("Cash: $3,500", shows[3]);
	}

	[Fact]
	public void WarehouseStockTheBottlerAndTheLastBottledRecipeAreRestoredAndReset()
	{
		// A whole batch bottled, then a second one left after 10 bottles.
		string dir = GameRun.NewSaveDir();
		// The first run bottles 50, then 10 from a second brew, and waits 2 so that they land,
		// leaving 60 bottles in stock and 25 - 10 × 0.5 = 20 litres in the bottler; the second run
		// restarts from that save.
		GameRun.StartIn(dir, Bottling.Concat(Taps(50)).Concat(new[] { "wait 4", "pop" }).Concat(Bottling.Skip(2))
			.Concat(Taps(10)).Concat(new[] { "wait 2", "quit" }).ToArray());
		// AskResetGame confirmed with Action0 resets the game, after which the ready brew and the
		// stock are gone.
		var again = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_WAREHOUSE", "show", "pop",
			"push SCREEN_BATCH_COMPLETE", "show", "pop", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1", "show", "pop",
			"call PersistenceManager.AskResetGame", "tap Action0", "wait 1", "show", "push SCREEN_WAREHOUSE", "show", "quit");

		string[] shows = Shows(again);
		Assert.Contains("CardStock: 60 bottles", shows[0]);
		Assert.Contains("BatchRecipeName: Classic Lager", shows[1]);
		Assert.Contains("LitresLeft: 20 litres", shows[2]);
		Assert.DoesNotContain("ReadyBrew", shows[3]);
		Assert.Contains("\nStock: 0 bottles", shows[4]);
	}
}
