/*
 * End-to-end checks of saving, time away, reset, settings, renaming, language, spending, daily
 * stats, cash drops, headquarters and debug mode. Each test starts the game as its own process
 * through GameRun, types a script of commands, then reads the printed output, the error log and
 * the save folder. Each "show" prints the top screen's id after a "SCREEN_" prefix, so splitting
 * on "SCREEN_" leaves any text before the first show at index 0 and puts the first show at index
 * 1. Some tests start several runs on one save folder to check what carries over to the next
 * start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CoreTests
{
	const string Ready = "wait 3";
	/// <summary>
	/// Disabling the tutorial is also what lets a save appear: the first run in the save test omits
	/// it and leaves no last_state.txt behind.
	/// </summary>
	const string NoTutorial = "call BreweryManager.DisableTutorial";
	/// <summary>
	/// Buys the research building: the tests then expect $1,000 of the $2,500 that a reset game
	/// starts with. The two pops close the purchase screen and then the research screen.
	/// </summary>
	static readonly string[] BuyResearchLab = { "push SCREEN_RESEARCH", "tap ResearchUpgrades", "tap BuyBuilding", "wait 3", "pop", "pop" };

	/// <summary>
	/// Calls the game directly to turn on debug mode, which makes the developer panel appear in
	/// settings.
	/// </summary>
	const string DebugOn = "call AppManager.SetDebugMode True";

	[Fact]
	public void SaveRestoresTheGameAndRefusesAnotherVersion()
	{
		string dir = GameRun.NewSaveDir();
		GameRun.StartIn(dir, Ready, "quit");
		// This run never disables the tutorial, so it must not write a save.
		Assert.False(File.Exists(Path.Combine(dir, "last_state.txt")));

		GameRun.StartIn(dir, new[] { Ready, NoTutorial }.Concat(BuyResearchLab).Append("quit").ToArray());
		var again = GameRun.StartIn(dir, Ready, "show", "quit");
		Assert.Contains("Cash: $1,000", again.Output);
		Assert.Contains("\"LIFETIME.STAT_CASH\"", again.SaveFile);

		// Rewrites the first saved value from "0" to "1" by plain text replacement, so the next
		// start has to show the out-of-date title rather than load the game.
		File.WriteAllText(Path.Combine(dir, "last_state.txt"), again.SaveFile.Replace("\"_values\":[\"0\"", "\"_values\":[\"1\""));
		var old = GameRun.StartIn(dir, Ready, "show", "quit");
		Assert.Contains("Title: Out of Date Save", old.Output);
	}

	// A lager brewed, bottled and sent to the pub, which sells it while the game is away (the first
	// sleep lets the start catch up, so that the second is the time away), in the background and
	// then, after the save's time is put back ten minutes, closed.
	[Fact]
	public void TimeAwayIsCreditedAndWelcomeBackCollectsTheCashEarned()
	{
		var lines = new List<string> { Ready, NoTutorial, "call BrewhouseManager.ShowBrewhouseScreen 0", "tap SelectForBrewing", "pop",
			"wait 16", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1" };
		// Fifty taps bottle the whole brew before it is sent to the pub.
		lines.AddRange(Enumerable.Repeat("tap BottlePushButton", 50));
		lines.AddRange(new[] { "wait 4", "pop", "push SCREEN_SITUATION", "tap Yes", "pop", "wait 3", "show", "sleep 15", "pause", "sleep 4",
			"resume", "wait 1", "show", "tap CollectButton", "wait 1", "show", "quit" });
		var run = GameRun.Start(lines.ToArray());
		// The pieces are the show before the sleeps (1), the welcome-back screen (2) and the main
		// screen after collecting (3).
		string[] shows = run.Output.Split("SCREEN_");
		Func<string, int> cash = s => int.Parse(Regex.Match(s, @"Cash: \$([\d,]+)").Groups[1].Value.Replace(",", ""));
		Assert.Matches(@"TIME PASSED SINCE LAST RUN: \d+ seconds", run.Log);
		Assert.StartsWith("WELCOME_BACK", shows[2]);
		int earned = int.Parse(Regex.Match(shows[2], @"you earned \$(\d+)").Groups[1].Value);
		Assert.True(earned > 0);
		// The welcome screen must not have credited the earnings yet, but the pub may have sold up
		// to earned minus one since the first show.
		Assert.InRange(cash(shows[2]), cash(shows[1]), cash(shows[1]) + earned - 1);
		Assert.StartsWith("MAIN", shows[3]);
		// Collecting adds the earnings; the 50 allows for sales during the waits. For example,
		// with $2,700 before and $30 earned, the result must fall between $2,730 and $2,780.
		Assert.InRange(cash(shows[3]), cash(shows[1]) + earned, cash(shows[1]) + earned + 50);

		// Four hours away are credited whole: the cap is a week.
		GameRun.EditSave(run.SaveDir, "LAST_TIME", time => (long.Parse(time) - TimeSpan.FromHours(4).Ticks).ToString());
		run = GameRun.StartIn(run.SaveDir, Ready, "show", "tap CollectButton", "wait 1", "show", "quit");
		// The game's log reports four whole hours, which confirms that the edited timestamp was
		// read back.
		Assert.Matches(@"TIME PASSED SINCE LAST RUN: 4 hours", run.Log);
		shows = run.Output.Split("SCREEN_");
		Assert.StartsWith("WELCOME_BACK", shows[1]);
		earned = int.Parse(Regex.Match(shows[1], @"you earned \$(\d+)").Groups[1].Value);
		Assert.True(earned > 0);
		Assert.InRange(cash(shows[2]), cash(shows[1]) + earned, cash(shows[1]) + earned + 50);
	}

	[Fact]
	public void ResetAsksAndOnlyYesResets()
	{
		var run = GameRun.Start(new[] { Ready, NoTutorial }.Concat(BuyResearchLab).Concat(new[] { "push SCREEN_SETTINGS",
			"tap ResetToggle", "show", "tap Action1", "show", "tap ResetToggle", "tap Action0", "wait 1", "show", "quit" }).ToArray());
		// The new game's starting funds are given once, also after a restart.
		string restarted = GameRun.StartIn(run.SaveDir, Ready, "show", "quit").Output;
		// Shows: 1 is the reset question, 2 is after No (Action1), 3 is after Yes (Action0).
		string[] shows = run.Output.Split("SCREEN_");
		Assert.Contains("Message: Reset all progress?", shows[1]);
		Assert.Contains("Cash: $1,000", shows[2]);
		// Declining has to leave both the cash and the toggle as they were.
		Assert.Contains("ResetOff: Off", shows[2]);
		Assert.StartsWith("MAIN", shows[3]);
		Assert.Contains("Cash: $2,500", shows[3]);
		// After the reset the tutorial is no longer marked as done.
		Assert.DoesNotContain("STAT_TUTORIAL_COMPLETED", run.SaveFile);
		Assert.Contains("Cash: $2,500\nGoldCaps: 5 caps", restarted);
	}

	[Fact]
	public void SettingsTogglesKeepTheirStateAcrossARestart()
	{
		string dir = GameRun.NewSaveDir();
		var run = GameRun.StartIn(dir, Ready, "push SCREEN_SETTINGS", "tap MusicToggle", "tap SoundToggle", "tap CloudToggle", "show", "quit");
		Assert.Contains("MusicOff: Off", run.Output);
		// The sound toggle is kept in prefs.json, not in the game save.
		Assert.Contains("\"SFX_ENABLED\": 0", File.ReadAllText(Path.Combine(dir, "prefs.json")));

		// A second tap turns sound back on; music and cloud must stay off from the first run.
		var again = GameRun.StartIn(dir, Ready, "push SCREEN_SETTINGS", "tap SoundToggle", "show", "quit");
		Assert.Contains("MusicOff: Off", again.Output);
		Assert.Contains("CloudOff: Off", again.Output);
		Assert.Contains("SoundOn: On", again.Output);
		Assert.DoesNotContain("MusicOn", again.Output);
	}

	[Fact]
	public void RenameTakesTwoOrMoreCharactersAndKeepsTheName()
	{
		string dir = GameRun.NewSaveDir();
		// One character is too short, so the screen stays on RENAME with the default name; two or
		// more characters return to MAIN.
		var run = GameRun.StartIn(dir, Ready, NoTutorial, "push SCREEN_RENAME", "type NameInput A", "show",
			"type NameInput Hop Heaven", "show", "quit");
		string[] shows = run.Output.Split("SCREEN_");
		Assert.StartsWith("RENAME", shows[1]);
		Assert.Contains("BreweryName: Brew Town", shows[1]);
		Assert.StartsWith("MAIN", shows[2]);
		Assert.Contains("BreweryName: Hop Heaven", shows[2]);

		// A fresh start in the same folder has to show the saved name.
		Assert.Contains("BreweryName: Hop Heaven", GameRun.StartIn(dir, Ready, "show", "quit").Output);
	}

	[Fact]
	public void NextLanguageChangesTheLabels()
	{
		// A single tap on the language button switches the labels from English to German in the
		// next show.
		var run = GameRun.Start(Ready, "push SCREEN_SETTINGS", "show", "tap LanguageButton", "show", "quit");
		string[] shows = run.Output.Split("SCREEN_");
		Assert.Contains("MusicLabel: Music", shows[1]);
		Assert.Contains("SettingsTitle: Einstellungen", shows[2]);
		Assert.Contains("MusicOn: An", shows[2]);
	}

	[Fact]
	public void SpendButtonTakesItsCostOrOpensTheInsufficientFundsPopup()
	{
		// The first purchase succeeds; the second one, at $1,000, must open the not-enough-cash
		// popup and take nothing. Tapping the popup background afterwards closes it.
		var run = GameRun.Start(Ready, NoTutorial, "push SCREEN_RESEARCH", "tap ResearchUpgrades", "tap BuyBuilding", "wait 3", "show",
			"pop", "tap ResearchUpgrades", "tap BuyBuilding", "show", "pop", "pop", "tap PopupBackground", "wait 1", "show", "quit");
		string[] shows = run.Output.Split("SCREEN_");
		Assert.Contains("Cash: $1,000", shows[1]);
		Assert.DoesNotContain("CashPopupLabel", shows[1]);
		Assert.Contains("Cash: $1,000", shows[2]);
		Assert.Contains("CashPopupLabel: Not enough cash", shows[2]);
		Assert.DoesNotContain("CashPopupLabel", shows[3]);
	}

	[Fact]
	public void DailyStatsResetWhenTheDayChanges()
	{
		string dir = GameRun.NewSaveDir();
		var run = GameRun.StartIn(dir, Ready, NoTutorial, "quit");
		string today = DateTime.Today.ToString("dd/MM/yyyy");
		string yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
		// Adds a daily stat with value 7 to the front of both arrays, so keys and values stay
		// paired by index.
		string save = run.SaveFile.Replace("\"_keys\":[", "\"_keys\":[\"DAILY.STAT_BOTTLER_TAPS\",").Replace("\"_values\":[", "\"_values\":[\"7\",");
		File.WriteAllText(Path.Combine(dir, "last_state.txt"), save);
		Assert.Contains("DAILY.STAT_BOTTLER_TAPS", GameRun.StartIn(dir, Ready, "quit").SaveFile);

		// Shifts every occurrence of today's date in dd/MM/yyyy form back one day, so the next
		// start sees a new day and drops the daily stat.
		File.WriteAllText(Path.Combine(dir, "last_state.txt"), save.Replace(today, yesterday));
		Assert.DoesNotContain("DAILY.STAT_BOTTLER_TAPS", GameRun.StartIn(dir, Ready, "quit").SaveFile);
	}

	[Fact]
	public void BrewAlertsComeAndGoAndTheCashDropCreditsThroughAMessageBoxThatPausesTheGame()
	{
		var lines = new List<string> { Ready, NoTutorial };
		// Shows 1 to 40 come one second apart.
		for (int i = 0; i < 40; i++)
		{
			lines.AddRange(new[] { "wait 1", "show" });
		}
		// Thirty-five seconds of taps on the cash drop, followed by show 41.
		for (int i = 0; i < 35; i++)
		{
			lines.AddRange(new[] { "wait 1", "tap CashDrop(Clone)" });
		}
		lines.Add("show");
		for (int i = 0; i < 40; i++)
		{
			lines.AddRange(new[] { "wait 1", "show" });
		}
		// Shows 42 to 81 come from the second loop; Action0 then closes the message box before
		// show 82.
		lines.AddRange(new[] { "tap Action0", "show", "quit" });
		string[] shows = GameRun.Start(lines.ToArray()).Output.Split("SCREEN_");
		// The alert has to appear within the first 34 seconds and be gone six seconds later.
		int shown = Array.FindIndex(shows, s => s.Contains("CashDropLabel: Tap for cash"));
		Assert.InRange(shown, 1, 34);
		Assert.DoesNotContain("CashDropLabel", shows[shown + 6]);

		Assert.Contains("Title: Cash drop!", shows[41]);
		int cash = int.Parse(Regex.Match(shows[41], @"you got\s*\$(\d+)").Groups[1].Value);
		// The invariant "N0" format adds the thousands separator: a $150 drop must print "Cash:
		// $2,650".
		Assert.Contains("Cash: $" + (2500 + cash).ToString("N0", CultureInfo.InvariantCulture), shows[41]);
		// While the message box is open the game is paused, so no new cash drop alert may appear
		// in shows 41 to 81.
		Assert.All(shows.Skip(41).Take(41), s => Assert.DoesNotContain("CashDropLabel", s));
		Assert.DoesNotContain("Title:", shows[82]);
	}

	[Fact]
	public void HeadquartersScreenShowsItsValues()
	{
		var run = GameRun.Start(Ready, "push SCREEN_HEADQUARTERS", "show", "quit");
		Assert.StartsWith("SCREEN_HEADQUARTERS", run.Output);
		Assert.Contains("BottlesSold: Bottles sold: 0 bottles", run.Output);
		Assert.Contains("NextUpgrade: Next upgrade at 500 bottles", run.Output);
		Assert.Contains("Progress: 0%", run.Output);
	}

	[Fact]
	public void DebugModeShowsTheDeveloperPanelAndTheReviewLinkOpens()
	{
		var run = GameRun.Start(Ready, "push SCREEN_SETTINGS", "show", DebugOn, "show", "tap RateButton", "quit");
		string[] shows = run.Output.Split("SCREEN_");
		Assert.DoesNotContain("DebugMode", shows[1]);
		Assert.Contains("DebugMode: TRUE", shows[2]);
		// Tapping the rate button must leave an OpenURL line in the error log.
		Assert.Contains("OpenURL https://", run.Log);
	}
}
