using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServicesTests
{
	static string Prefs(GameRun run)
	{
		return File.ReadAllText(Path.Combine(run.SaveDir, "prefs.json"));
	}

	// ------------------------------------------------------
	[Fact]
	public void MissionsAreListedWithTheirProgressAndSaved()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_MISSIONS", "wait 1", "show", "quit");

		Assert.Contains("MissionName: Busy Bottler\nMissionDesc: Tap the bottler 50 times\nMissionProgress: 0 / 50\nMissionPercent: 0%\nMissionClaim: Collect 1 cap", run.Output);
		Assert.Contains("MissionName: Builder", run.Output);
		Assert.Contains("\"MISSIONS_DAILY\"", run.SaveFile);
		Assert.Contains("MISSIONS_LIFETIME_STATS", run.SaveFile);
	}

	// ------------------------------------------------------
	[Fact]
	public void TheTutorialRunsStepByStepAsThePlayerDoesWhatItAsks()
	{
		var run = GameRun.Start("wait 3", "show", "tap TutorialBackdrop", "wait 0.5", "show", "tap TutorialNext", "wait 0.5", "show",
			"type NameInput Hop Hill", "wait 1", "show", "quit");

		string[] shows = run.Output.Split("SCREEN_");
		Assert.Contains("TutorialText: Welcome to your new brewery!", shows[1]);
		Assert.Contains("TutorialText: First, give your brewery a name.", shows[2]);
		Assert.StartsWith("RENAME", shows[3]);
		Assert.Contains("TutorialText: Oh no, the town has run out of beer!", shows[4]);
		Assert.Contains("Viewed Tutorial {tutorial Id=OUT_OF_BEER_001", run.Log);
		Assert.False(File.Exists(Path.Combine(run.SaveDir, "last_state.txt")));
	}

	[Fact]
	public void DisablingTheTutorialHidesItAndTurnsSavingOn()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "wait 1", "show", "quit");

		Assert.DoesNotContain("TutorialText", run.Output);
		Assert.Contains("LIFETIME.STAT_TUTORIAL_COMPLETED", run.SaveFile);
	}

	[Fact]
	public void AStepShownOnceIsNotShownAgainAfterARestart()
	{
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
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_STORE", "wait 1", "show",
			"tap RemoveAdsButton", "wait 1", "show", "tap Action0", "wait 1", "show", "quit");

		Assert.Contains("ProductTitle: Handful of Caps\nProductDesc: 50 gold caps.\nProductAmount: 50 caps\nProductPrice: 0.00", run.Output);
		Assert.Contains("Message: No more adverts between rounds. for 0.00?", run.Output);
		Assert.Contains("OnPurchaseFailed: FAIL. Product: 'remove_ads'", run.Log);
		Assert.DoesNotContain("ProductOwned", run.Output);
		Assert.DoesNotContain("NoAdsBadge", run.Output);
		Assert.EndsWith("RemoveAdsLabel: Remove Ads\nCash: $2,500\nGoldCaps: 5 caps\n", run.Output.Replace("\r", ""));
	}

	// The billing stand-in pays only when a test says so; the game then keeps the product bought,
	// turns interstitials off for remove-ads, and a game reset clears it.
	[Fact]
	public void APaidRemoveAdsIsKeptAndKeepsInterstitialsOffUntilAReset()
	{
		EngineHost.SetPersistentDataPath(GameRun.NewSaveDir());
		var go = new GameObject("Store");
		go.SetActive(false);
		var iap = go.AddComponent<InAppPurchaseManager>();
		var ads = go.AddComponent<AdManager>();
		iap.inAppPurchasesCSVFile = new TextAsset("id,tier,defaultPrice,id_GooglePlayGames,stat,amount,consumable,icon\nIAP_REMOVE_ADS,1,2.99,remove_ads,,0,no,\n");
		go.SetActive(true);
		iap.Init();
		AppManager.sigAppMainInit();
		var removeAds = iap.FindProduct("IAP_REMOVE_ADS");

		iap.TryPurchase(removeAds);
		Assert.False(removeAds.Purchased);
		Assert.True(ads.ShouldShowAds());

		StandInStore.SucceedNextPurchaseForTest = true;
		iap.TryPurchase(removeAds);
		Assert.True(removeAds.Purchased);
		Assert.True(PrefsManager.GetSecuredBool("IAP_REMOVE_ADS_PURCHASED"));
		Assert.False(ads.IsInterstitialAvailable("game_over"));

		iap.ResetPurchases();
		Assert.False(PrefsManager.GetSecuredBool("IAP_REMOVE_ADS_PURCHASED"));
		Assert.True(ads.ShouldShowAds());
	}

	// ------------------------------------------------------
	[Fact]
	public void AWatchedRewardedVideoSkipsTimeWithTheGameSavedAroundIt()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_SKIP_TIME", "wait 1", "show",
			"tap VideoAdButton", "wait 1", "show", "quit");

		Assert.Contains("\nVideoAdLabel: Watch a video", run.Output.Replace("\r", "").Split("SCREEN_")[1]);
		Assert.Contains("Tapdaq: show REWARD_AD rewarded_video", run.Log);
		Assert.Contains("OnRewardValidated1rewarded_video", run.Log);
		Assert.Contains("TIME PASSED SINCE LAST RUN", run.Log);
		Assert.StartsWith("MAIN", run.Output.Split("SCREEN_")[2]);
	}

	[Fact]
	public void AnInterstitialShowsAtGameOver()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "call GameManager.StartGame", "wait 1", "call GameManager.GameOver", "wait 1", "quit");

		Assert.Contains("Tapdaq: show INTERSTITIAL game_over\nOnAdClosedINTERSTITIALgame_over", run.Log.Replace("\r", ""));
	}

	// ------------------------------------------------------
	[Fact]
	public void ScreensViewedReachAnalyticsOnceAcrossARestart()
	{
		string dir = GameRun.NewSaveDir();
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_MISSIONS", "wait 1", "quit");
		var second = GameRun.StartIn(dir, "wait 3", "push SCREEN_MISSIONS", "wait 1", "push SCREEN_STORE", "wait 1", "quit");

		Assert.Contains("Analytics event: Viewed UI {name=SCREEN_MISSIONS}", first.Log);
		Assert.Contains("\\\"lastUIId\\\":\\\"SCREEN_MISSIONS\\\"", first.SaveFile);
		Assert.DoesNotContain("Viewed UI", second.Log);
		Assert.Contains("Analytics event: Seen IAP Screen", second.Log);
	}

	// ------------------------------------------------------
	[Fact]
	public void AnEarnedAchievementIsShownAndReportedAndTheBestsOnSave()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "wait 1", "show", "quit");

		Assert.Contains("AchievementTitle: Graduate\nAchievementText: You finished the tutorial!", run.Output);
		Assert.Contains("Successfully reported achievement progress for 'ACH_GRADUATE' (PlatformId=ach_graduate)", run.Log);
		Assert.Contains("Social: ReportScore lb_cash 2500", run.Log);
		Assert.Contains("\"Achievement.ACH_GRADUATE.NetworkDirty\": 0", Prefs(run));
	}

	// ------------------------------------------------------
	[Fact]
	public void TheCloudCopyOfTheSaveRestoresAFreshInstall()
	{
		string dir = GameRun.NewSaveDir();
		GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_RENAME", "type NameInput Cloud Brewery", "wait 1", "quit");
		foreach (var file in new[] { "last_state.txt", "cloud_cache.json" })
		{
			File.Delete(Path.Combine(dir, file));
		}
		var run = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "quit");

		Assert.Contains("Cloud: Applying changes", run.Log);
		Assert.Contains("Cloud Brewery", run.SaveFile);
	}

	// ------------------------------------------------------
	[Fact]
	public void GoingToTheBackgroundSchedulesTheRemindersAndComingBackCancelsThem()
	{
		var run = GameRun.Start("wait 3", "pause", "resume", "quit");

		string log = run.Log.Replace("\r", "");
		Assert.Contains("Controller.SetNotification(0, 2591", log);
		Assert.Contains("Controller.SetNotification(2, 8639", log);
		Assert.Contains("Come back!, Your brewery is ready to grow again.", log);
		Assert.True(log.IndexOf("CancelAllNotifications") > log.IndexOf("SetNotification(2"));
	}

	// ------------------------------------------------------
	[Fact]
	public void MusicAndEffectsFollowTheirPrefsAndThePauseAndScreensAndButtonsSound()
	{
		string dir = GameRun.NewSaveDir();
		var first = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "pause", "resume",
			"call MusicManager.set_MusicEnabled False", "push SCREEN_STORE", "wait 1", "tap BuyButton", "wait 1", "quit");
		var second = GameRun.StartIn(dir, "wait 3", "pause", "resume", "quit");

		string log = first.Log.Replace("\r", "");
		Assert.Contains("SFXVolume = -80\nAudioMixer MusicMixer: MusicVolume = -80\n", log);
		Assert.Contains("SFXVolume = 0\nAudioMixer MusicMixer: MusicVolume = 0\n", log);
		Assert.Contains("MusicVolume = -80", log.Substring(log.IndexOf("MusicVolume = 0")));
		Assert.Contains("play SFX_SCREEN_SHOW", log);
		Assert.Contains("play SFX_BUTTON_CLICK", log);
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
		start = start.Substring(start.IndexOf("\"REWARD_1_START\""));
		start = start.Substring(0, start.IndexOf('\n')).TrimEnd(',');
		System.Threading.Thread.Sleep(1100);
		var second = GameRun.StartIn(dir, "wait 3", "quit");

		Assert.Contains("\"REWARD_1_ID\": \"REWARD_FREE_CAPS_1\"", Prefs(first));
		Assert.Contains(start, Prefs(second));
	}
}
