// The main scene's missions, tutorial, store, ads, analytics, social, notifications, music and
// sound part.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	/// <summary>
	/// The order matters: BuildStore registers SCREEN_STORE before BuildSocial reads it for
	/// analytics. BuildAds and the other steps fill s_withClicks before BuildSound, which runs last
	/// so that it reaches every registered screen and button.
	/// </summary>
	static partial void BuildServices(GameObject managers)
	{
		BuildTutorial(managers);
		BuildMissions(managers);
		BuildStore(managers);
		BuildAds(managers);
		BuildSocial(managers);
		BuildSound(managers);
	}

	// ------------------------------------------------------
	// The tutorial overlay: a backdrop and a message (each a push button that moves it on), the
	// guide and a highlight template, placed in its container over the screens.
	static void BuildTutorial(GameObject managers)
	{
		// The controller sits on the managers object. The overlay built below is handed to
		// TutorialManager at the end of this method.
		managers.AddComponent(GameType("TutorialController"));
		var container = Child(Canvas, "TutorialOverlayContainer");
		Stretch(container);
		// The overlay is registered for clicks, so its backdrop and next buttons get the click
		// sound in BuildSound.
		var overlay = Child(Canvas, "TutorialOverlay", GameType("TutorialOverlay"));
		s_withClicks.Add(overlay);
		var highlights = Child(overlay, "TutorialHighlights");
		Stretch(highlights);
		Set(overlay, "TutorialOverlay", "_highlightParent", highlights.transform);
		// The backdrop is stretched over the whole overlay before it gets its Button and
		// PushButton, so a press anywhere on it reaches those components.
		var backdrop = TutorialElement(overlay, "TutorialBackdrop", "TutorialElement", "Backdrop", "BACKDROP");
		Stretch(backdrop);
		backdrop.AddComponent<Button>();
		backdrop.AddComponent(GameType("PushButton"));
		TutorialElement(overlay, "TutorialGuide", "TutorialElement", "Character", "GUIDE");
		var message = TutorialElement(overlay, "TutorialMessage", "TutorialMessage", "Highlight", "MESSAGE");
		Set(message, "TutorialMessage", "_label", Text(message, "TutorialText"));
		Child(message, "TutorialNext", typeof(Button), GameType("PushButton"));
		TutorialElement(overlay, "TutorialHighlight", "TutorialHighlight", "Highlight", "HIGHLIGHT");
		Set(managers, "TutorialManager", "_tutorialOverlay", overlay.GetComponent(GameType("TutorialOverlay")));
		Set(managers, "TutorialManager", "_tutorialOverlayContainer", container.transform);
	}

	// The objects whose buttons click: this part's screens, overlay and templates.
	static readonly List<GameObject> s_withClicks = new List<GameObject>();

	/// <summary>
	/// Template builds the item template, and this also registers it, so the list items cloned from
	/// it keep their buttons' click sounds.
	/// </summary>
	static GameObject ClickTemplate(string name)
	{
		var go = Template(name);
		s_withClicks.Add(go);
		return go;
	}

	/// <summary>
	/// The type string does two jobs: it names the component added and it names the component Set
	/// writes to. Enum.Parse throws if elementType is not a TutorialElementType member name.
	/// </summary>
	static GameObject TutorialElement(GameObject overlay, string name, string type, string elementType, string id)
	{
		var go = Child(overlay, name, GameType(type));
		Set(go, type, "_elementType", Enum.Parse(GameType("TutorialElementType"), elementType));
		Set(go, type, "_id", id);
		return go;
	}

	// ------------------------------------------------------
	// The mission screen's three lists, the claim popup that an alert opens, and the alert (shown by
	// the brew alerts' manager).
	static void BuildMissions(GameObject managers)
	{
		var screen = s_screenObjects["SCREEN_MISSIONS"];
		s_withClicks.Add(screen);
		s_withClicks.Add(s_screenObjects["SCREEN_MISSION_COMPLETE"]);
		// Each scope string must be a MissionType member name for Enum.Parse. Each pass builds its
		// own list and its own "Mission" template, so the three lists do not share one prefab.
		foreach (var scope in new[] { "Daily", "Epic", "LIFETIME_STATS" })
		{
			var list = Child(screen, scope + "Missions", GameType("MissionList"));
			Set(list, "MissionList", "_scope", Enum.Parse(GameType("MissionType"), scope));
			Set(list, "MissionList", "_listContent", Child(list, "Content").transform);
			var template = ClickTemplate("Mission");
			MissionItem(template);
			Set(list, "MissionList", "_itemPrefab", template.GetComponent(GameType("MissionListItem")));
		}

		var popup = Child(s_screenObjects["SCREEN_MISSION_COMPLETE"], "SelectedMission");
		// MissionItem returns the object itself, so Set can find the MissionListItem it just
		// added. The popup shows whichever mission the SELECTED_MISSION transient holds.
		Set(MissionItem(popup), "MissionListItem", "_transientId", "SELECTED_MISSION");

		var alert = ClickTemplate("MissionAlert");
		var alertButton = alert.AddComponent<Button>();
		var missionAlert = alert.AddComponent(GameType("BrewAlert_MissionCompleted"));
		Label(alert, "MissionAlertText", "{loc:MENU_MISSION_COMPLETE}");
		// Pressing the alert calls Activate. The ScreenAction on the same object carries the
		// mission-complete screen id.
		EngineHost.AddPersistentCall(alertButton.onClick, missionAlert, "Activate");
		SetField(alert.AddComponent(GameType("ScreenAction")), "_screenId", "SCREEN_MISSION_COMPLETE");
		managers.AddComponent(GameType("MissionAlertMonitor"));
		Set(managers, "MissionAlertMonitor", "_missionCompleteAlert", missionAlert);
	}

	/// <summary>
	/// This adds a MissionListItem to go and binds its labels, claim button and prize. It serves
	/// both the list templates and the popup.
	/// </summary>
	static GameObject MissionItem(GameObject go)
	{
		var item = go.AddComponent(GameType("MissionListItem"));
		string[] labels = { "_nameLabel", "MissionName", "_descLabel", "MissionDesc", "_progressLabel", "MissionProgress",
			"_progressPercentLabel", "MissionPercent", "_stateLabel", "MissionState" };
		// The array holds pairs of field name and child name, so the step is two. For example, i =
		// 0 binds _nameLabel to the text child MissionName, and i = 8 binds _stateLabel to
		// MissionState.
		for (int i = 0; i < labels.Length; i += 2)
		{
			SetField(item, labels[i], Text(go, labels[i + 1]));
		}
		var claim = Child(go, "ClaimButton", typeof(Button));
		EngineHost.AddPersistentCall(claim.GetComponent<Button>().onClick, item, "ClaimReward");
		SetField(item, "_claimObject", claim);
		SetField(item, "_claimButton", claim.GetComponent<Button>());
		SetField(item, "_claimLabel", Text(claim, "MissionClaim"));
		// Label returns the object, which is kept whole as _prizeObject. Its MarkupText is fetched
		// separately for _prizeLabel.
		var prize = Label(go, "MissionPrize", "");
		SetField(item, "_prizeLabel", prize.GetComponent(GameType("MarkupText")));
		SetField(item, "_prizeObject", prize);
		return go;
	}

	// ------------------------------------------------------
	// The store: the in-app products' list, and a remove-ads button that asks first and hides
	// once bought, with a badge shown only then.
	static void BuildStore(GameObject managers)
	{
		// The store is created beside SCREEN_MAIN under the same parent. It is added to
		// s_screenObjects so that the analytics list and the screen-show sound include it.
		var store = Child(s_screenObjects["SCREEN_MAIN"].transform.parent.gameObject, "SCREEN_STORE", typeof(Screen));
		Stretch(store);
		SetField(store.GetComponent<Screen>(), "_id", "SCREEN_STORE");
		s_screenObjects["SCREEN_STORE"] = store;
		s_withClicks.Add(store);
		var list = Child(store, "Products", GameType("IapList"));
		Set(list, "IapList", "_listContent", Child(list, "Content").transform);
		var template = ClickTemplate("Product");
		var item = template.AddComponent(GameType("IapListItem"));
		// These are field and child name pairs, read two at a time as in MissionItem.
		string[] labels = { "_titleLabel", "ProductTitle", "_descLabel", "ProductDesc", "_amountLabel", "ProductAmount", "costLabel", "ProductPrice" };
		for (int i = 0; i < labels.Length; i += 2)
		{
			SetField(item, labels[i], Text(template, labels[i + 1]));
		}
		var buy = Child(template, "BuyButton", typeof(Button));
		EngineHost.AddPersistentCall(buy.GetComponent<Button>().onClick, item, "TryPurchase");
		// Two transforms are kept: the buy button's, and the purchased label's.
		SetField(item, "_purchaseControls", buy.transform);
		SetField(item, "_purchasedControls", Label(template, "ProductOwned", "{loc:MENU_PURCHASED}").transform);
		Set(list, "IapList", "_itemPrefab", item);

		// Both components key on the same product. The button leaves _showIfPurchased at the
		// component's default, while the badge below sets it to true.
		var removeAds = Child(store, "RemoveAdsButton", typeof(Button), GameType("AskPurchaseIap"), GameType("IapPurchasedOnly"));
		Set(removeAds, "AskPurchaseIap", "_productId", "IAP_REMOVE_ADS");
		Set(removeAds, "IapPurchasedOnly", "_productId", "IAP_REMOVE_ADS");
		Label(removeAds, "RemoveAdsLabel", "{loc:IAP_REMOVE_ADS}");
		var noAds = Label(store, "NoAdsBadge", "{loc:IAP_REMOVE_ADS_DESC}");
		noAds.AddComponent(GameType("IapPurchasedOnly"));
		Set(noAds, "IapPurchasedOnly", "_productId", "IAP_REMOVE_ADS");
		Set(noAds, "IapPurchasedOnly", "_showIfPurchased", true);
	}

	// The ads fetched at start, and the skip-time screen's rewarded-video button.
	static void BuildAds(GameObject managers)
	{
		// The reward-video tag must match the button's _tag below for that button's video to be
		// one the manager knows.
		Set(managers, "AdManager", "_interstitialTags", new List<string> { "game_over" });
		Set(managers, "AdManager", "_rewardVideoTags", new List<string> { "skip_time" });
		var skipTime = s_screenObjects["SCREEN_SKIP_TIME"];
		s_withClicks.Add(skipTime);
		var video = Child(skipTime, "VideoAdButton", typeof(Button), GameType("RewardVideoButton"));
		Set(video, "RewardVideoButton", "_tag", "skip_time");
		// The watched-video event is built here with a persistent call to SkipWithVideoAd, then
		// stored on the button as onWatchedVideo.
		var onWatched = new UnityEngine.Events.UnityEvent();
		EngineHost.AddPersistentCall(onWatched, skipTime.GetComponent(GameType("SkipTimeScreen")), "SkipWithVideoAd");
		Set(video, "RewardVideoButton", "onWatchedVideo", onWatched);
		Label(video, "VideoAdLabel", "{loc:MENU_WATCH_VIDEO}");
	}

	// The achievements' alerts, the return reminders, and what the analytics monitor watches.
	static void BuildSocial(GameObject managers)
	{
		var achievements = Child(Canvas, "AchievementAlerts", GameType("AlertManager"), GameType("AchievementDisplayManager"));
		Set(achievements, "AlertManager", "_id", "ACHIEVEMENT_ALERTS");
		var alert = ClickTemplate("AchievementAlert");
		var prefab = alert.AddComponent(GameType("AlertPrefab"));
		SetField(prefab, "_title", Text(alert, "AchievementTitle"));
		SetField(prefab, "_message", Text(alert, "AchievementText"));
		Set(achievements, "AchievementDisplayManager", "_achievementDisplayPrefab", prefab);

		var notifications = managers.AddComponent(GameType("NotificationHelper"));
		// The word picks the field names and the number picks the keys. For example, "five" sets
		// fiveDayTitleKey to NOTIFY_5_DAYS_TITLE and fiveDayMessageKey to NOTIFY_5_DAYS_MSG.
		foreach (var days in new[] { "three", "five", "ten" })
		{
			string n = days == "three" ? "3" : days == "five" ? "5" : "10";
			SetField(notifications, days + "DayTitleKey", "NOTIFY_" + n + "_DAYS_TITLE");
			SetField(notifications, days + "DayMessageKey", "NOTIFY_" + n + "_DAYS_MSG");
		}

		// This copies every screen in s_screenObjects at this point, including the store, which
		// BuildStore added earlier.
		Set(managers, "AnalyticsMonitor", "screenWhiteList", s_screenObjects.Values.ToList());
		Set(managers, "AnalyticsMonitor", "storeScreenList", new List<Screen> { s_screenObjects["SCREEN_STORE"].GetComponent<Screen>() });
		var tutorial = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(Data("tutorial.csv").text, tutorial);
		// Each row's id column becomes a whitelisted tutorial step, in file order.
		Set(managers, "AnalyticsMonitor", "tutorialWhiteList", tutorial.Select(row => row["id"]).ToList());
	}

	// Music and sound: the mixers, the music's audio source, a click for the buttons that have one
	// and a sound for every screen shown.
	static void BuildSound(GameObject managers)
	{
		Set(managers, "MusicManager", "_musicMixer", new AudioMixer { name = "MusicMixer" });
		Set(managers, "MusicManager", "_musicAudioSource", Child(managers, "Music", typeof(AudioSource)).GetComponent<AudioSource>());
		Set(managers, "SFXManager", "_sfxMixer", new AudioMixer { name = "SFXMixer" });
		// A single preset is shared by every screen in s_screenObjects.
		var show = Sound("SFX_SCREEN_SHOW");
		foreach (var screen in s_screenObjects.Values)
		{
			SetField(screen.GetComponent<Screen>(), "_sfxShow", show);
		}
		var click = Sound("SFX_BUTTON_CLICK");
		// SelectMany flattens the Buttons under every registered root. The true argument includes
		// inactive children, such as buttons on hidden parts.
		foreach (var button in s_withClicks.SelectMany(go => go.GetComponentsInChildren<Button>(true)))
		{
			SetField(button.gameObject.AddComponent(GameType("ButtonClickSFX")), "_sfxPreset", click);
		}
	}

	static ScriptableObject Sound(string name)
	{
		// The true argument lets Activator use a non-public parameterless constructor.
		var preset = (ScriptableObject)Activator.CreateInstance(GameType("SFXPreset"), true);
		preset.name = name;
		// This is 4410 samples at 44100 Hz on one channel, a 0.1-second mono clip that is not
		// streamed.
		SetField(preset, "clip", AudioClip.Create(name, 4410, 1, 44100, false));
		return preset;
	}
}
