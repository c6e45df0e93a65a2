/*
 * Drives the game through scripted runs and checks its services: missions, tutorial, store, ads,
 * analytics, achievements, cloud save, notifications, audio and timed rewards. Most tests give
 * GameRun a list of commands such as wait, tap, call, push, pop, show and quit. They then read the
 * run's printed shows, its log and the files left in its save directory. Tests that need several
 * launches pass one directory to StartIn, so each later run starts from what the earlier ones
 * saved. Splitting Output on "SCREEN_" leaves index 0 for text printed before the first show, so
 * the first shown screen sits at index 1. One test builds the store and ad components directly on
 * a GameObject instead of using a scripted run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// Reads the prefs.json a run leaves in its save directory, so tests can look for stored
	/// preference values as plain text.
	/// </summary>
	static string Prefs(GameRun run)
	{
		return File.ReadAllText(Path.Combine(run.SaveDir, "prefs.json"));
	}

	// ------------------------------------------------------
	// The daily taps mission: 50 taps on the bottler make it claimable, its alert opens the claim
	// popup, and claiming pays its cap and completes it.
	[Fact]
	public void AClaimableMissionsAlertOpensItsPopupAndClaimingPaysTheReward()
	{
		// The brew needs the 16-second wait to be ready before it is dragged onto the bottler,
		// which the taps below then work on.
		var lines = new List<string> { "wait 3", "call BreweryManager.DisableTutorial", "call BrewhouseManager.ShowBrewhouseScreen 0",
			"tap SelectForBrewing", "pop", "wait 16", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1" };
		// Exactly 50 taps, the mission's target, so its progress reads 50 / 50.
		lines.AddRange(Enumerable.Repeat("tap BottlePushButton", 50));
		lines.AddRange(new[] { "wait 4", "show", "tap MissionAlert(Clone)", "wait 1", "show", "tap ClaimButton", "wait 1", "show",
			"push SCREEN_MISSIONS", "wait 1", "show", "quit" });
		var run = GameRun.Start(lines.ToArray());

		// Index 1 is the view with the mission alert, 2 the popup the alert opens, 3 the view
		// after claiming, and 4 the missions screen.
		string[] shows = run.Output.Split("SCREEN_");
		Assert.Contains("MissionAlertText: Mission complete!", shows[1]);
		Assert.StartsWith("MISSION_COMPLETE\nMissionName: Busy Bottler\nMissionDesc: Tap the bottler 50 times\nMissionProgress: 50 / 50\nMissionPercent: 100%\nMissionClaim: Collect 1 cap\nCash", shows[2]);
		// After the claim the popup is gone, GoldCaps reads 6 caps, and the alert text no longer
		// appears.
		Assert.DoesNotMatch("^MISSION_COMPLETE", shows[3]);
		Assert.Contains("GoldCaps: 6 caps", shows[3]);
		Assert.DoesNotContain("MissionAlertText", shows[3]);
		// On the missions screen the claimed mission is listed as Complete with no claim line, and
		// the next mission begins right after it.
		Assert.Contains("MissionName: Busy Bottler\nMissionDesc: Tap the bottler 50 times\nMissionProgress: 50 / 50\nMissionPercent: 100%\nMissionState: Complete\nMissionName: Daily", shows[4]);
		Assert.Contains("Analytics event: Mission Complete {missionId=MISSION_DAILY_TAPS}", run.Log);
		Assert.Contains("User Earned Currency {currencyStatID=STAT_GOLD_CAPS, amount gained=1, reason=Mission Claimed", run.Log);
	}

	// The lifetime upgrades mission: a building upgrade makes it claimable, claiming moves it to its
	// next level, which a restart restores and a game reset undoes.
	[Fact]
	public void AClaimedMissionMovesToItsNextLevelIsRestoredAndReset()
	{
		string dir = GameRun.NewSaveDir();
		// First launch: the missions screen before any upgrade, then one lab building bought. The
		// reward is claimed by calling ClaimReward on MissionListItem#4 rather than by a tap.
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_MISSIONS", "wait 1", "show", "pop",
			"push SCREEN_RESEARCH", "tap ResearchUpgrades", "tap BuyBuilding", "wait 3", "pop", "pop", "push SCREEN_MISSIONS", "wait 1",
			"call MissionListItem#4.ClaimReward", "wait 1", "show", "quit");
		// Second launch from the same directory: the missions screen as restored, then a reset
		// confirmed with Action0, then the screen again.
		var second = GameRun.StartIn(dir, "wait 3", "push SCREEN_MISSIONS", "wait 1", "show", "pop", "call PersistenceManager.AskResetGame",
			"tap Action0", "wait 1", "push SCREEN_MISSIONS", "wait 1", "show", "quit");

		// Skip(1) drops the second run's text from before its first show. This keeps indices
		// running on: 1 and 2 come from the first run, 3 and 4 from the second.
		string[] shows = first.Output.Split("SCREEN_").Concat(second.Output.Split("SCREEN_").Skip(1)).ToArray();
		Assert.Contains("MissionName: Builder\nMissionDesc: Upgrade buildings 1 times\nMissionProgress: 0 / 1\nMissionPercent: 0%\nMissionClaim: Collect 2 caps\nMissionPrize: Prize: 2 caps", shows[1]);
		// At the next level the target is 3 and the one upgrade already made counts, so progress
		// is 1 / 3, shown as 33% since 1/3 is 33.3. The 2-cap prize has been paid, and GoldCaps
		// reads 7 caps.
		Assert.Contains("MissionName: Builder\nMissionDesc: Upgrade buildings 3 times\nMissionProgress: 1 / 3\nMissionPercent: 33%\nMissionClaim: Collect 3 caps", shows[2]);
		Assert.Contains("GoldCaps: 7 caps", shows[2]);
		Assert.Contains("Analytics event: Building Purchased {name=RESEARCH_1", first.Log);
		// The restart shows the same level and count; after the reset the mission is back to 1
		// time at 0 / 1.
		Assert.Contains("MissionDesc: Upgrade buildings 3 times\nMissionProgress: 1 / 3", shows[3]);
		Assert.Contains("MissionDesc: Upgrade buildings 1 times\nMissionProgress: 0 / 1", shows[4]);
	}

	// ------------------------------------------------------
	// The full tutorial, as the player does what each step asks: rename, brewhouse, bottling,
	// research, branding and the headquarters upgrade; saving comes on when it completes.
	[Fact]
	public void TheFullTutorialRunsStepByStepUntilItCompletes()
	{
		// Each show follows the action the previous step asked for. The text that show must
		// contain is the matching entry of expected below.
		var lines = new List<string> { "wait 3", "show", "tap TutorialBackdrop", "wait 0.5", "show", "tap TutorialNext", "wait 0.5",
			"type NameInput Hop Hill", "wait 1", "show", "tap TutorialNext", "wait 1", "show",
			"tap BREWHOUSE_1(Clone)", "wait 1", "show", "tap TutorialBackdrop", "wait 2", "show",
			"tap SelectForBrewing", "wait 16", "show", "pop", "drag ReadyBrew(Clone) BottlerDropZone", "wait 1", "show",
			"tap TutorialBackdrop", "wait 1", "show" };
		// The 50 bottling taps are split 10, 25 and 15, with a show after 10 and another after 35,
		// to catch the two encouragement steps.
		lines.AddRange(Enumerable.Repeat("tap BottlePushButton", 10));
		lines.Add("show");
		lines.AddRange(Enumerable.Repeat("tap BottlePushButton", 25));
		lines.Add("show");
		lines.AddRange(Enumerable.Repeat("tap BottlePushButton", 15));
		lines.AddRange(new[] { "wait 4", "show", "pop", "wait 1", "show", "tap TutorialBackdrop", "wait 1", "show",
			"tap RESEARCH_0(Clone)", "wait 1", "show", "tap TutorialBackdrop", "wait 2", "show",
			"tap StartResearch", "tap TweakBubble", "tap TweakBubble", "tap TweakBubble", "wait 1",
			"call RecipeBoostStageListItem#0.StopBoostDial", "wait 1", "call RecipeBoostStageListItem#1.StopBoostDial", "wait 1",
			"call RecipeBoostStageListItem#2.StopBoostDial", "wait 1", "tap ConfirmRecipe", "wait 1", "show",
			"tap SpeedUpResearch", "wait 1", "show", "tap VideoAdButton", "wait 2", "tap ShowResearchComplete", "wait 1", "show",
			"tap DesignBottle", "wait 1", "show", "tap SaveDesign", "wait 1", "pop", "wait 1", "show",
			"tap TutorialBackdrop", "wait 1", "show", "tap DISTRIBUTOR_0(Clone)", "wait 2", "show",
			"tap HeadquartersUpgrades", "wait 1", "tap BuyBuilding", "wait 3", "pop", "wait 1", "show", "quit" });
		var run = GameRun.Start(lines.ToArray());

		// One entry per show, in order. The null entry is the 12th show: the batch-complete screen
		// after all 50 taps, where no tutorial text may appear.
		string[] expected =
		{
			"Welcome to your new brewery!", "First, give your brewery a name.", "Oh no, the town has run out of beer!",
			"Tap your brewhouse.", "This is your brewhouse.", "Your lager recipe is ready.", "The beer is brewed!",
			"The bottler turns your beer into bottles.", "Tap the button to fill a bottle.", "Great! Keep tapping",
			"Nearly there.", null, "Time to make your beer even better.", "Tap the research lab.", "The lab improves your recipes.",
			"Pick your lager and start research.", "Research takes a while.", "Watch a video or spend caps",
			"Research complete! Now design a bottle", "Pick colours and a label", "Your beer is better than ever.",
			"Tap your headquarters.", "You have sold enough beer to upgrade your headquarters.", "Well done! The brewery is all yours.",
		};
		string[] shows = run.Output.Split("SCREEN_").Skip(1).ToArray();
		// Equal lengths mean every show was checked against an entry and no extra step appeared.
		Assert.Equal(expected.Length, shows.Length);
		for (int i = 0; i < expected.Length; i++)
		{
			if (expected[i] == null)
			{
				Assert.StartsWith("BATCH_COMPLETE", shows[i]);
				Assert.DoesNotContain("TutorialText", shows[i]);
				continue;
			}
			Assert.Contains("TutorialText: " + expected[i], shows[i]);
		}
		// The final show is back on the main screen, and the save file records the tutorial as
		// completed.
		Assert.StartsWith("MAIN", shows[expected.Length - 1]);
		Assert.Contains("LIFETIME.STAT_TUTORIAL_COMPLETED", run.SaveFile);
	}

	[Fact]
	public void DisablingTheTutorialHidesItAndTurnsSavingOn()
	{
		// DisableTutorial alone is enough for the completion stat to appear in the save file.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "wait 1", "show", "quit");

		Assert.DoesNotContain("TutorialText", run.Output);
		Assert.Contains("LIFETIME.STAT_TUTORIAL_COMPLETED", run.SaveFile);
	}

	[Fact]
	public void AStepShownOnceIsNotShownAgainAfterARestart()
	{
		// Three launches share one directory. The first only disables the tutorial, the second
		// opens the warehouse and sees its step, and the third opens the warehouse again and must
		// see no tutorial text.
		string dir = GameRun.NewSaveDir();
		GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "quit");
		var first = GameRun.StartIn(dir, "wait 3", "push SCREEN_WAREHOUSE", "wait 1", "show", "tap TutorialBackdrop", "wait 0.5",
			"tap TutorialBackdrop", "wait 0.5", "pop", "quit");
		var second = GameRun.StartIn(dir, "wait 3", "push SCREEN_WAREHOUSE", "wait 1", "show", "quit");

		Assert.Contains("TutorialText: Bottles are kept in the warehouse.", first.Output);
		Assert.DoesNotContain("TutorialText", second.Output);
	}

	// ------------------------------------------------------
	[Fact]
	public void BuyingAsksFirstAndTheStoreAnswersUnpaid()
	{
		// Split on SCREEN_, index 1 is the store, 2 the confirmation popup from RemoveAdsButton,
		// and 3 the store after Action0 confirms.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_STORE", "wait 1", "show",
			"tap RemoveAdsButton", "wait 1", "show", "tap Action0", "wait 1", "show", "quit");

		Assert.Contains("ProductTitle: Handful of Caps\nProductDesc: 50 gold caps.\nProductAmount: 50 caps\nProductPrice: 0.00", run.Output);
		Assert.Contains("Message: No more adverts between rounds. for 0.00?", run.Output);
		// The log records the purchase as failed. So nothing is owned, no badge shows, the label
		// still offers Remove Ads, and cash stays at $2,500.
		Assert.Contains("OnPurchaseFailed: FAIL. Product: 'remove_ads'", run.Log);
		Assert.DoesNotContain("ProductOwned", run.Output);
		Assert.DoesNotContain("NoAdsBadge", run.Output);
		Assert.Contains("RemoveAdsLabel: Remove Ads\nCash: $2,500", run.Output.Split("SCREEN_")[3]);
	}

	// The billing stand-in pays only when a test says so; the game then keeps the product bought,
	// turns interstitials off for remove-ads, and a game reset clears it.
	[Fact]
	public void APaidRemoveAdsIsKeptAndKeepsInterstitialsOffUntilAReset()
	{
		// Persistent data goes to a new save directory, so the secured prefs read below start from
		// their own location.
		EngineHost.SetPersistentDataPath(GameRun.NewSaveDir());
		var go = new GameObject("Store");
		// Unity defers Awake and OnEnable on an inactive GameObject, so both components initialise
		// only after SetActive(true), by which time the CSV asset is assigned.
		go.SetActive(false);
		var iap = go.AddComponent<InAppPurchaseManager>();
		var ads = go.AddComponent<AdManager>();
		// One product row, by the header: id IAP_REMOVE_ADS, tier 1, default price 2.99, platform
		// id remove_ads, no stat, amount 0, not consumable.
		iap.inAppPurchasesCSVFile = new TextAsset("id,tier,defaultPrice,id_GooglePlayGames,stat,amount,consumable,icon\nIAP_REMOVE_ADS,1,2.99,remove_ads,,0,no,\n");
		go.SetActive(true);
		iap.Init();
		// AppManager.sigAppMainInit is raised by hand, since this test has no scripted launch.
		AppManager.sigAppMainInit();
		var removeAds = iap.FindProduct("IAP_REMOVE_ADS");

		// Without the success flag, the first attempt leaves the product unbought and ads still
		// on.
		iap.TryPurchase(removeAds);
		Assert.False(removeAds.Purchased);
		Assert.True(ads.ShouldShowAds());

		// The flag is set just before the second attempt. After it, the product is bought, the
		// secured pref holds it, and the game_over interstitial is unavailable.
		StandInStore.SucceedNextPurchaseForTest = true;
		iap.TryPurchase(removeAds);
		Assert.True(removeAds.Purchased);
		Assert.True(PrefsManager.GetSecuredBool("IAP_REMOVE_ADS_PURCHASED"));
		Assert.False(ads.IsInterstitialAvailable("game_over"));

		// ResetPurchases clears the stored flag, and ads are shown again.
		iap.ResetPurchases();
		Assert.False(PrefsManager.GetSecuredBool("IAP_REMOVE_ADS_PURCHASED"));
		Assert.True(ads.ShouldShowAds());
	}

	// ------------------------------------------------------
	[Fact]
	public void AWatchedRewardedVideoSkipsTheBrewWithTheGameSavedAroundIt()
	{
		// Starts a brew, opens the speed-up offer and shows it, then taps the video button and
		// shows again.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "call BrewhouseManager.ShowBrewhouseScreen 0",
			"tap SelectForBrewing", "wait 1", "tap SpeedUpBrewing", "wait 1", "show", "tap VideoAdButton", "wait 1", "show", "quit");

		// The log must hold the rewarded ad for placement skip_time, its validation, the
		// time-passed line, and the skip analytics with method VideoAd.
		Assert.Contains("Tapdaq: show REWARD_AD skip_time", run.Log);
		Assert.Contains("OnRewardValidated1skip_time", run.Log);
		Assert.Contains("TIME PASSED SINCE LAST RUN", run.Log);
		Assert.Contains("Analytics event: Brewing Skipped {method=VideoAd}", run.Log);
		// Carriage returns are removed so the \n in the expected text matches. Index 1 is the
		// SKIP_TIME offer with its video label, and index 2 the brewhouse already ready after the
		// reward.
		string[] shows = run.Output.Replace("\r", "").Split("SCREEN_");
		Assert.StartsWith("SKIP_TIME", shows[1]);
		Assert.Contains("\nVideoAdLabel: Watch a video\n", shows[1]);
		Assert.StartsWith("BREWHOUSE\nStateReady: Ready", shows[2]);
	}

	[Fact]
	public void AnInterstitialShowsAtGameOver()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "call GameManager.StartGame", "wait 1", "call GameManager.GameOver", "wait 1", "quit");

		// With carriage returns dropped, the show line and the close line are checked as adjacent.
		Assert.Contains("Tapdaq: show INTERSTITIAL game_over\nOnAdClosedINTERSTITIALgame_over", run.Log.Replace("\r", ""));
	}

	// ------------------------------------------------------
	[Fact]
	public void GameEventsReachAnalyticsAndScreensOnceAcrossARestart()
	{
		string dir = GameRun.NewSaveDir();
		// The first run buys one upgrade and opens missions; the second run opens missions again,
		// then the store.
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_UPGRADES", "tap BuyUpgrade", "pop",
			"push SCREEN_MISSIONS", "wait 1", "quit");
		var second = GameRun.StartIn(dir, "wait 3", "push SCREEN_MISSIONS", "wait 1", "push SCREEN_STORE", "wait 1", "quit");

		Assert.Contains("Analytics event: Viewed UI {name=SCREEN_MISSIONS}", first.Log);
		Assert.Contains("Spent Currency {currencyStatID=STAT_CASH, amount spent=100, reason=Upgrade, upgradeID=UPG_BOTTLES_PER_TAP, upgradeLevel=1}", first.Log);
		// The save file stores this state as JSON inside a string, hence the escaped quotes around
		// lastUIId.
		Assert.Contains("\\\"lastUIId\\\":\\\"SCREEN_MISSIONS\\\"", first.SaveFile);
		// SCREEN_MISSIONS was saved as the last screen, and the second run opening it again logs
		// no Viewed UI event. The store still logs its own event.
		Assert.DoesNotContain("Viewed UI", second.Log);
		Assert.Contains("Analytics event: Seen IAP Screen", second.Log);
	}

	// ------------------------------------------------------
	[Fact]
	public void AnEarnedAchievementIsShownAndReportedAndTheBestsOnSave()
	{
		// Disabling the tutorial earns Graduate. One show catches its popup, and the log holds the
		// platform report and a cash leaderboard score of 2500.
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "wait 1", "show", "quit");

		Assert.Contains("AchievementTitle: Graduate\nAchievementText: You finished the tutorial!", run.Output);
		Assert.Contains("Successfully reported achievement progress for 'ACH_GRADUATE' (PlatformId=ach_graduate)", run.Log);
		Assert.Contains("Social: ReportScore lb_cash 2500", run.Log);
		Assert.Contains("\"Achievement.ACH_GRADUATE.NetworkDirty\": 0", Prefs(run));
	}

	// ------------------------------------------------------
	// A save sent to the cloud, then one kept back while cloud save is off. Turned on, a device without the
	// cloud's copy hears the older save and asks; a fresh install takes the cloud's save.
	[Fact]
	public void TheCloudCopyOfTheSaveRestoresAFreshInstall()
	{
		string dir = GameRun.NewSaveDir();
		// First run: names the brewery Cloud Brewery, pauses and resumes, turns cloud save off,
		// then renames it Off Brewery.
		GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_RENAME", "type NameInput Cloud Brewery", "wait 1",
			"pause", "resume", "push SCREEN_SETTINGS", "tap CloudToggle", "pop", "push SCREEN_RENAME", "type NameInput Off Brewery", "wait 1", "quit");
		// Deleting the local cloud cache leaves this device without the cloud's copy.
		File.Delete(Path.Combine(dir, "cloud_cache.json"));
		// Second run: one show before settings opens, then cloud save is turned on, its popup is
		// shown, and the popup is accepted with Action0.
		var ask = GameRun.StartIn(dir, "wait 3", "show", "push SCREEN_SETTINGS", "tap CloudToggle", "wait 2", "show", "tap Action0", "wait 1", "quit");
		// Removing last_state.txt as well as the cache makes the third run start like a fresh
		// install.
		foreach (var file in new[] { "last_state.txt", "cloud_cache.json" })
		{
			File.Delete(Path.Combine(dir, file));
		}
		var run = GameRun.StartIn(dir, "wait 3", "quit");

		// Split on the settings id, index 0 is the first show, still named Off Brewery and with no
		// popup; index 1 holds the popup's message.
		string[] shows = ask.Output.Split("SCREEN_SETTINGS");
		Assert.Contains("BreweryName: Off Brewery", shows[0]);
		Assert.DoesNotContain("Message:", shows[0]);
		Assert.Contains("Message: An older save was found in the cloud. Load it and replace this game?", shows[1]);
		// The third run logs the cloud changes being applied, and its save holds the name sent to
		// the cloud.
		Assert.Contains("Cloud: Applying changes", run.Log);
		Assert.Contains("Cloud Brewery", run.SaveFile);
	}

	// ------------------------------------------------------
	[Fact]
	public void GoingToTheBackgroundSchedulesTheRemindersAndComingBackCancelsThem()
	{
		// A single pause and resume with nothing in between.
		var run = GameRun.Start("wait 3", "pause", "resume", "quit");

		string log = run.Log.Replace("\r", "");
		// Only the leading digits of each second argument are matched.
		Assert.Contains("Controller.SetNotification(0, 2591", log);
		Assert.Contains("Controller.SetNotification(2, 8639", log);
		Assert.Contains("Come back!, Your brewery is ready to grow again.", log);
		// Cancelling must appear later in the log than the last scheduling.
		Assert.True(log.IndexOf("CancelAllNotifications") > log.IndexOf("SetNotification(2"));
	}

	// ------------------------------------------------------
	[Fact]
	public void MusicAndEffectsFollowTheirPrefsAndThePauseAndScreensAndButtonsSound()
	{
		string dir = GameRun.NewSaveDir();
		// First run: pause, resume, music turned off through its property setter, then a purchase
		// tap in the store. The second run only pauses and resumes.
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "pause", "resume",
			"call MusicManager.set_MusicEnabled False", "push SCREEN_STORE", "wait 1", "tap BuyButton", "wait 1", "quit");
		var second = GameRun.StartIn(dir, "wait 3", "pause", "resume", "quit");

		string log = first.Log.Replace("\r", "");
		// Pause sets both mixer volumes to -80, and resume sets them back to 0.
		Assert.Contains("SFXVolume = -80\nAudioMixer MusicMixer: MusicVolume = -80\n", log);
		Assert.Contains("SFXVolume = 0\nAudioMixer MusicMixer: MusicVolume = 0\n", log);
		// Searching from the first resume onward shows that turning music off sets MusicVolume to
		// -80 again.
		Assert.Contains("MusicVolume = -80", log.Substring(log.IndexOf("MusicVolume = 0")));
		Assert.Contains("play SFX_SCREEN_SHOW", log);
		Assert.Contains("play SFX_BUTTON_CLICK", log);
		// The disabled setting is stored, so the second run's resume keeps music at -80 and never
		// sets it to 0.
		Assert.Contains("\"MUSIC_ENABLED\": 0", Prefs(first));
		Assert.Contains("MusicVolume = -80", second.Log);
		Assert.DoesNotContain("MusicVolume = 0", second.Log);
	}

	// ------------------------------------------------------
	[Fact]
	public void TimedRewardsStartAtLaunchAndAreKeptInThePrefs()
	{
		string dir = GameRun.NewSaveDir();
		var first = GameRun.StartIn(dir, "wait 3", "quit");
		string start = Prefs(first);
		// Cuts the prefs text down to the REWARD_1_START line and drops its trailing comma, so the
		// match holds wherever that key falls in the second file.
		start = start.Substring(start.IndexOf("\"REWARD_1_START\""));
		start = start.Substring(0, start.IndexOf('\n')).TrimEnd(',');
		// The launches are just over a second apart. A start time written anew at the second
		// launch, to the second or finer, would then differ from the first.
		System.Threading.Thread.Sleep(1100);
		var second = GameRun.StartIn(dir, "wait 3", "quit");

		// The first launch has already put REWARD_FREE_CAPS_1 in slot 1.
		Assert.Contains("\"REWARD_1_ID\": \"REWARD_FREE_CAPS_1\"", Prefs(first));
		Assert.Contains(start, Prefs(second));
	}
}
