/*
 * Checks orders, vehicles, shipments and the pub by typing scripts into the game through GameRun.
 * Bottled and Shipping are script prefixes that Run extends with a test's own steps and a closing
 * "quit". Shows cuts the output into one string per show, starting with its screen id. Line and
 * Number read single labelled text lines from those strings, Seconds reads a vehicle countdown,
 * and Saved and Pub read values from the save file, whose _keys and _values arrays are paired by
 * index.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public class DistributionTests
{
	// The tutorial done, a lager brewed in the first brewhouse and all 50 bottles of it in the
	// warehouse; then the orders screen, where a pub restock (50 bottles) comes before the bicycle's
	// order (20 bottles).
	static readonly string[] Bottled = new[]
	{
		"wait 3", "call BreweryManager.DisableTutorial", "call BrewhouseManager.ShowBrewhouseScreen 0",
		"tap SelectForBrewing", "pop", "wait 16", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1",
	}.Concat(Enumerable.Repeat("tap BottlePushButton", 50)).Concat(new[] { "wait 4", "pop", "push SCREEN_SITUATION" }).ToArray();

	// The pub restock declined and the bicycle's order sent, then the headquarters.
	static readonly string[] Shipping = Bottled.Concat(new[] { "tap NoButton", "wait 3", "tap YesButton", "wait 3", "pop", "push SCREEN_HEADQUARTERS" }).ToArray();

	static GameRun Run(string[] first, params string[] then)
	{
		// Without the appended quit the process would only end when GameRun's timeout kills it.
		return GameRun.Start(first.Concat(then).Append("quit").ToArray());
	}

	static string[] Shows(GameRun run)
	{
		// The leading "\n" lets the very first screen line match "\nSCREEN_", and
		// RemoveEmptyEntries drops the empty piece in front of it, so index 0 is the first show
		// whenever the output opens with a screen line. The prefix removed by Split is added back
		// to each piece.
		return ("\n" + run.Output).Split(new[] { "\nSCREEN_" }, StringSplitOptions.RemoveEmptyEntries).Select(s => "SCREEN_" + s).ToArray();
	}

	static string Line(string shown, string name)
	{
		// Returns null when no line has that label; tests use this to assert that a text is
		// absent.
		return shown.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
	}

	static int Number(string shown, string name)
	{
		// Drops the label and then every non-digit, so "Cash: $2,700" gives 2700 and
		// "PubBottlesSold: 12 bottles" gives 12. A missing label throws, because Line returned
		// null.
		return int.Parse(Regex.Replace(Line(shown, name).Substring(name.Length + 2), "[^0-9]", ""));
	}

	static int Seconds(string shown)
	{
		// Character 15 is where "VehicleStatus: " ends, so "00:00:47" gives 47. A status of
		// "Available" does not parse, so this is only used while a delivery is under way.
		return (int)TimeSpan.Parse(Line(shown, "VehicleStatus").Substring(15)).TotalSeconds;
	}

	static string Saved(GameRun run, string key)
	{
		var state = JsonDocument.Parse(run.SaveFile).RootElement;
		var keys = state.GetProperty("_keys").EnumerateArray().Select(k => k.GetString()).ToList();
		// Save values are strings; null means the key was never saved.
		return keys.Contains(key) ? state.GetProperty("_values")[keys.IndexOf(key)].GetString() : null;
	}

	// The pub's storage node as saved in the distribution flow.
	static JsonElement Pub(GameRun run)
	{
		// The flow state is JSON whose Items are themselves JSON strings, so each item is parsed a
		// second time. First throws if no pub node exists.
		return JsonDocument.Parse(Saved(run, "DISTRIBUTION_FLOW_STATE")).RootElement.GetProperty("Items").EnumerateArray()
			.Select(n => JsonDocument.Parse(n.GetString()).RootElement).First(n => n.GetProperty("_id").GetString() == "PUB_STORAGE_NODE");
	}

	[Fact]
	public void OrdersAppearOnceTheTutorialIsDone()
	{
		// Before the tutorial is disabled the orders screen has no message. After it, the pub
		// restock shows first, and declining it brings up the bicycle's 20-bottle order.
		var run = GameRun.Start("wait 3", "push SCREEN_SITUATION", "show", "pop", "call BreweryManager.DisableTutorial", "wait 1",
			"push SCREEN_SITUATION", "show", "tap NoButton", "wait 3", "show", "tap YesButton", "pop", "wait 1", "show",
			"push SCREEN_SITUATION", "tap NoButton", "wait 3", "pop", "wait 1", "show", "quit");
		var shows = Shows(run);

		Assert.Null(Line(shows[0], "SituationMessage"));
		Assert.Matches(@"SituationMessage: .*Classic Lager\.", shows[1]);
		Assert.Contains("OrderAmount: 50 bottles\nOrderReward: Reward: $500", shows[1]);
		Assert.Contains("OrderSlotName: Classic Lager\nOrderSlotAmount: 0\nOrderSlotToGo: 50 to go", shows[1]);
		Assert.Contains("YesLabel: Need more beer\nNoLabel: Not now", shows[1]);
		Assert.Matches(@"SituationMessage: .*Classic Lager\.", shows[2]);
		Assert.Contains("OrderAmount: 20 bottles\nOrderReward: Reward: $200", shows[2]);
		Assert.Contains("NoLabel: Decline", shows[2]);
		// The order being prepared shows on the main screen until it is declined.
		Assert.Contains("PreparingAmount: 20 bottles", shows[3]);
		Assert.DoesNotContain("Preparing", shows[4]);
	}

	[Fact]
	public void YesLoadsTheBottlesAndPaysNoSendsTheOrderAwayEmpty()
	{
		// The restock is declined and the bicycle takes 20 of the 50 bottles, which leaves 30 in
		// stock and 2,500 + 200 = $2,700 in cash.
		var run = Run(Bottled, "tap NoButton", "show", "wait 3", "show", "tap YesButton", "show", "wait 3", "push SCREEN_WAREHOUSE", "show");
		var shows = Shows(run);

		Assert.Matches("SituationMessage: (The pub will wait|The taps stay dry for now)\\.", shows[0]);
		Assert.Contains("OrderSlotAmount: 20\nOrderSlotToGo: 20 bottles", shows[1]);
		Assert.Contains("YesLabel: Send it", shows[1]);
		Assert.Matches("SituationMessage: (On its way|Happy customers)!", shows[2]);
		Assert.Contains("\nStock: 30 bottles", shows[3]);
		Assert.Contains("Cash: $2,700", shows[3]);
		// The declined restock must not have put any bottles in the pub.
		Assert.Equal(0, Pub(run).GetProperty("_packets").EnumerateArray().Sum(p => p.GetProperty("_amount").GetDouble()));
	}

	[Fact]
	public void AShipmentCountsDownAndOnArrivalItsVehicleGetsANewOrder()
	{
		var run = Run(Shipping, "wait 10", "show", "wait 50", "show", "pop", "push SCREEN_SITUATION", "show");
		var shows = Shows(run);

		// A trip takes one minute, so ten seconds in, 45 to 48 seconds should remain.
		Assert.InRange(Seconds(shows[0]), 45, 48);
		Assert.Contains("VehicleStatus: Available", shows[1]);
		Assert.Matches(@"SituationMessage: .*Classic Lager\.", shows[2]);
		Assert.Contains("OrderAmount: 20 bottles", shows[2]);
		Assert.Contains("YesLabel: Send it", shows[2]);
		// The declined pub restock left empty and arrived too.
		Assert.Equal("2", Saved(run, "LIFETIME.STAT_DELIVERIES_COMPLETED"));
	}

	[Fact]
	public void ARestockMovesBottlesToThePubWhichSellsThemForCash()
	{
		// Accepting the restock moves all 50 bottles out of the warehouse into the pub, which then
		// sells for 20 seconds.
		var run = Run(Bottled, "tap YesButton", "show", "wait 3", "pop", "push SCREEN_WAREHOUSE", "show", "pop", "push SCREEN_SELLER", "wait 20", "show");
		var shows = Shows(run);

		Assert.Matches("SituationMessage: (The pub is stocked up\\.|Cheers from the pub!)", shows[0]);
		Assert.Contains("\nStock: 0 bottles", shows[1]);
		int sold = Number(shows[2], "PubBottlesSold");
		Assert.InRange(sold, 5, 49);
		Assert.True(Number(shows[2], "Cash") > 2500);
		// Whatever the pub has not sold stays in its first stock packet.
		Assert.Equal(50 - sold, Pub(run).GetProperty("_packets")[0].GetProperty("_amount").GetDouble());
	}

	[Fact]
	public void TheVehicleListAndThePubCapacityFollowTheBuildings()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_HEADQUARTERS", "show", "tap VehicleSpeedUp",
			"tap VehicleUpgrades", "show", "tap BuyBuilding", "wait 3", "show", "pop", "pop", "call AppManager.SetDebugMode True",
			"push SCREEN_SETTINGS", "tap UpgradeAll", "pop", "push SCREEN_HEADQUARTERS", "show", "quit");
		var shows = Shows(run);

		// The bicycle's first order is not sent yet, so there is no delivery to speed up.
		Assert.Contains("VehicleName: Bicycle\nVehicleStatus: 00:01:00\nVehicleReward: $200\nVehicleUpgradesLabel: Vehicle Upgrades", shows[0]);
		Assert.Single(Regex.Matches(shows[0], "VehicleName:"));
		// With no shipment under way the speed-up button is inactive, so tapping it only prints
		// the no-active-object line.
		Assert.EndsWith("no active object: VehicleSpeedUp", shows[0]);
		Assert.Contains("Title: Vehicle Upgrades", shows[1]);
		Assert.Contains("BuildingRowName: Van\nBuildingRowValue: <style=UpgradeStat_Value>40</style> <style=UpgradeStat_Unit>bottles</style>\nBuildingRowRequires: \nBuyBuildingCost: $800", shows[1]);
		Assert.StartsWith("SCREEN_BUILDING_PURCHASED", shows[2]);
		// The $800 van leaves 2,500 - 800 = $1,700.
		Assert.Contains("Cash: $1,700", shows[2]);
		// Debug mode's UpgradeAll adds a second vehicle to the list and raises the pub's capacity
		// to 100.
		Assert.Equal(2, Regex.Matches(shows[3], "VehicleName:").Count);
		Assert.Equal(100, Pub(run).GetProperty("_max").GetDouble());
	}

	[Fact]
	public void SkippingTheDeliveryWithCapsOrAVideoBringsTheShipmentHome()
	{
		var run = Run(Shipping, "tap VehicleSpeedUp", "show", "tap SkipWithCaps", "wait 1", "show", "pop", "push SCREEN_SITUATION",
			"tap YesButton", "wait 3", "pop", "push SCREEN_HEADQUARTERS", "show", "tap VehicleSpeedUp", "tap VideoAdButton", "wait 1", "show");
		var shows = Shows(run);

		// The speed-up button opens the skip screen, where one cap ends the trip.
		Assert.StartsWith("SCREEN_SKIP_TIME", shows[0]);
		Assert.Contains("SkipTitle: Out on delivery", shows[0]);
		Assert.Contains("SkipCapsCost: 1 cap", shows[0]);
		Assert.Contains("VehicleStatus: Available", shows[1]);
		Assert.Contains("GoldCaps: 4 caps", shows[1]);
		Assert.InRange(Seconds(shows[2]), 55, 60);
		Assert.Contains("VehicleStatus: Available", shows[3]);
		// The video skip has to leave the caps as they were after the first skip, at 4.
		Assert.Contains("GoldCaps: 4 caps", shows[3]);
		// Three deliveries: the declined restock and the two skipped bicycle trips.
		Assert.Equal("3", Saved(run, "LIFETIME.STAT_DELIVERIES_COMPLETED"));
	}

	[Fact]
	public void TimeAwayCatchesUpShipmentsOnceAndThePubsSales()
	{
		var shipping = Run(Shipping, "show", "sleep 5", "pause", "sleep 5", "resume", "show");
		var pub = Run(Bottled, "tap YesButton", "wait 3", "pop", "sleep 5", "pause", "sleep 5", "resume", "wait 1", "show");

		var shows = Shows(shipping);
		// Across the sleep in the background the countdown may drop by only 4 to 7 seconds, so the
		// time away is not counted twice.
		Assert.InRange(Seconds(shows[0]) - Seconds(shows[1]), 4, 7);
		string welcome = Shows(pub)[0];
		Assert.StartsWith("SCREEN_WELCOME_BACK", welcome);
		// The pub run has no show before the pause, so its first show is the welcome-back screen.
		Assert.InRange(Number(welcome, "AwayBottles"), 1, 10);
		Assert.InRange(Number(welcome, "AwayCash"), 8, 80);
	}

	[Fact]
	public void TappingTheDroneAndTheLimoPaysTheirRewards()
	{
		// Twenty minutes, the limo tapped each second, as its pass lasts about two: it drives its route and
		// comes again.
		var taps = Enumerable.Range(0, 1200).SelectMany(i => i % 6 == 5 ? new[] { "wait 1", "tap Limo(Clone)-3", "tap Drone" }
			: new[] { "wait 1", "tap Limo(Clone)-3" }).ToArray();
		var run = Run(new[] { "wait 3", "call BreweryManager.DisableTutorial" }, taps);

		int drone = int.Parse(Saved(run, "LIFETIME.STAT_DRONE_TAPS"));
		int limo = int.Parse(Saved(run, "LIFETIME.STAT_LIMO_TAPS"));
		Assert.True(drone >= 1 && limo >= 2);
		// The cash must cover the starting $2,500 plus $100 per drone tap and $250 per limo tap: 3
		// drone and 4 limo taps need at least $3,800.
		Assert.True(double.Parse(Saved(run, "LIFETIME.STAT_CASH")) >= 2500 + 100 * drone + 250 * limo);
	}

	[Fact]
	public void OrdersVehiclesAndThePubAreSavedRestoredAndReset()
	{
		string dir = GameRun.NewSaveDir();
		var first = GameRun.StartIn(dir, Bottled.Concat(new[] { "tap YesButton", "wait 3", "show", "pop", "push SCREEN_SELLER", "wait 5", "show", "quit" }).ToArray());
		// The second run first checks what was restored, then resets through AskResetGame and
		// Action0, then looks at the same three screens again.
		var again = GameRun.StartIn(dir, "wait 3", "push SCREEN_SITUATION", "show", "pop", "push SCREEN_SELLER", "show", "pop",
			"push SCREEN_HEADQUARTERS", "show", "pop", "call PersistenceManager.AskResetGame", "tap Action0", "wait 1",
			"push SCREEN_SITUATION", "show", "pop", "push SCREEN_SELLER", "show", "pop", "push SCREEN_HEADQUARTERS", "show", "quit");
		var before = Shows(first);
		var shows = Shows(again);

		// The bicycle keeps its saved shipment, so only the restored order can show it.
		Assert.Contains("OrderAmount: 20 bottles\nOrderReward: Reward: $200", before[0]);
		Assert.Matches(@"SituationMessage: .*Classic Lager\.\nOrderAmount: 20 bottles\nOrderReward: Reward: \$200", shows[0]);
		// The pub has to keep selling, or at least keep its count, after the restart.
		Assert.True(Number(shows[1], "PubBottlesSold") >= Number(before[1], "PubBottlesSold"));
		Assert.Contains("VehicleStatus: 00:01:00", shows[2]);
		// After the reset the orders screen is empty again, as in a game whose tutorial is not
		// done.
		Assert.Null(Line(shows[3], "SituationMessage"));
		Assert.Contains("PubBottlesSold: 0 bottles", shows[4]);
		Assert.Contains("VehicleStatus: Available", shows[5]);
	}
}
