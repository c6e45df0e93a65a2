// The main scene's content: which objects hold which of the game's components, and the values and
// references that the scene file would give them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class SceneBuilder
{
	// The game's managers, on one object, in the order their Awake runs.
	static readonly string[] s_managers =
	{
		"AppManager", "PersistenceManager", "StatsManager", "LocalizationManager", "TimeManager", "ScreenManager", "GameManager",
		"AttributesManager", "JallaDexManager", "BuildingManager", "UpgradeManager", "RecipeManager", "HopsManager",
		"RecipeBoostManager", "ResearchManager", "BrewhouseManager", "BottlerManager", "WarehouseManager",
		"DistributionManager", "ShipmentManager", "SituationManager", "ShipmentSituationController",
		"CashConverterManager", "RandomEventManager", "MissionManager", "ChallengeManager", "RewardManager",
		"BreweryManager", "BreweryStatsHelper", "InAppPurchaseManager", "StoreManager", "AdManager", "CloudManager",
		"SocialManager", "NotificationManager", "TutorialManager", "SFXManager", "MusicManager", "SpriteManager",
		"ColorPaletteManager", "CharacterManager", "BuildingIndicatorManager", "ParticleEffectsManager",
		"CinematicManager", "LateFixedUpdateManager", "PlaceholderManager", "Flocker", "SymbolManager",
		"AnalyticsManager", "AnalyticsMonitor",
	};

	// Each screen: its id, then the components beside its Screen.
	static readonly string[][] s_screens =
	{
		new[] { "SCREEN_MAIN", "MainScreen" },
		new[] { "SCREEN_SETTINGS", "SettingsScreen" },
		new[] { "SCREEN_RENAME", "RenameBreweryScreen" },
		new[] { "SCREEN_WELCOME_BACK", "WelcomeBackScreen" },
		new[] { "SCREEN_HEADQUARTERS", "HeadquartersScreen" },
		new[] { "SCREEN_BREWHOUSE", "BrewhouseScreen" },
		new[] { "SCREEN_BREWHOUSE_FOR_SALE", "BrewhouseForSaleScreen" },
		new[] { "SCREEN_SKIP_TIME", "SkipTimeScreen" },
		new[] { "SCREEN_RESEARCH", "ResearchScreen" },
		new[] { "SCREEN_RECIPE_TWEAKS", "RecipeTweakScreen" },
		new[] { "SCREEN_RECIPE_BOOST", "RecipeBoostScreen" },
		new[] { "SCREEN_RECIPE_BOOSTED", "RecipeBoostedScreen" },
		new[] { "SCREEN_RESEARCH_COMPLETE", "ResearchCompleteScreen" },
		new[] { "SCREEN_RECIPE_UPGRADED", "RecipeUpgradedScreen" },
		new[] { "SCREEN_RECIPE_DESIGN", "RecipeDesignScreen" },
		new[] { "SCREEN_HOPS", "HopsScreen" },
		new[] { "SCREEN_HOPS_UPGRADED", "HopsUpgradedScreen" },
		new[] { "SCREEN_BOTTLER_UPGRADE", "BottlerScreen" },
		new[] { "SCREEN_BOTTLER", "BottlingScreen" },
		new[] { "SCREEN_BATCH_COMPLETE" },
		new[] { "SCREEN_WAREHOUSE", "WarehouseScreen" },
		new[] { "SCREEN_FIRE_SALE", "FireSaleScreen" },
		new[] { "SCREEN_SELLER", "SellerScreen" },
		new[] { "SCREEN_SITUATION" },
		new[] { "SCREEN_BUILDING_UPGRADE", "BuildingUpgradeScreen" },
		new[] { "SCREEN_BUILDING_PURCHASED", "BuildingPurchasedScreen" },
		new[] { "SCREEN_UPGRADES", "UpgradeScreen" },
		new[] { "SCREEN_MISSIONS", "MissionScreen" },
		new[] { "SCREEN_MISSION_COMPLETE", "MissionCompleteScreen" },
		new[] { "SCREEN_DESIGNER", "BottleDesignerScreen" },
		new[] { "SCREEN_BOTTLE_COLOR", "BottleColorScreen" },
		new[] { "SCREEN_CAP_DESIGNER", "CapDesignerScreen" },
		new[] { "SCREEN_LABEL_DESIGNER", "LabelDesignerScreen" },
		new[] { "SCREEN_SHARE", "ShareBottleScreen" },
	};

	// Serialized fields the scene leaves empty: "Type.field".
	static readonly HashSet<string> s_leaveEmpty = new HashSet<string>
	{
		"GameManager._mainMenuScreen", "GameManager._hudScreen", "GameManager._reviveScreen",
		"GameManager._gameOverScreen", "GameManager._pauseScreen",
	};

	/// <summary>
	/// Filled by BuildScene with one entry per row of s_screens, keyed by the screen id, so lookups
	/// such as s_screenObjects["SCREEN_MAIN"] only work after that loop has run; a repeated id
	/// would replace the earlier entry here, while both objects stay in the scene.
	/// </summary>
	static readonly Dictionary<string, GameObject> s_screenObjects = new Dictionary<string, GameObject>();

	/// <summary>
	/// The order of steps matters. The managers exist before any Set names them, the screens exist
	/// before BuildCoreScreens and the labels look them up in s_screenObjects, and the area
	/// builders run once the canvas, message boxes and alerts are in place.
	/// </summary>
	static void BuildScene()
	{
		var managers = Root("Managers");
		foreach (var name in s_managers)
		{
			// Each manager is added by its type name, one component per name on the single
			// Managers object, in the order of s_managers.
			managers.AddComponent(GameType(name));
		}
		// Every Set names a component by its type name and a field by its exact spelling, as the
		// game declares it. A field renamed on the game side needs the string here changed with
		// it.
		Set(managers, "StatsManager", "csvStats", Data("stats.csv"));
		Set(managers, "StatsManager", "csvUnits", Data("units.csv"));
		// This field takes a list of assets rather than one, so the single localization file is
		// wrapped in a List<TextAsset>.
		Set(managers, "LocalizationManager", "csvFiles", new List<TextAsset> { Data("localization.csv") });
		Set(managers, "AttributesManager", "_csvAttributes", Data("attributes.csv"));
		Set(managers, "BuildingManager", "_csvBuildings", Data("buildings.csv"));
		Set(managers, "BuildingManager", "_csvBuildingSlots", Data("building_slots.csv"));
		Set(managers, "UpgradeManager", "_csvUpgrades", Data("upgrades.csv"));
		Set(managers, "RecipeManager", "_csvPrototypes", Data("prototypes.csv"));
		Set(managers, "RecipeManager", "_csvRecipes", Data("recipes.csv"));
		Set(managers, "RecipeManager", "_csvTweaks", Data("tweaks.csv"));
		Set(managers, "HopsManager", "_csvHops", Data("hops.csv"));
		Set(managers, "RecipeBoostManager", "_csvBoostStages", Data("boost_stages.csv"));
		Set(managers, "CashConverterManager", "_csvCashConverterItems", Data("cash_converter.csv"));
		Set(managers, "RandomEventManager", "_csvRandomEvents", Data("random_events.csv"));
		Set(managers, "MissionManager", "_csvMissions", Data("missions.csv"));
		Set(managers, "ChallengeManager", "_csvChallenges", Data("challenges.csv"));
		Set(managers, "RewardManager", "_csvRewards", Data("rewards.csv"));
		Set(managers, "InAppPurchaseManager", "inAppPurchasesCSVFile", Data("in_app_purchases.csv"));
		Set(managers, "StoreManager", "cvsStoreItems", Data("store_items.csv"));
		Set(managers, "SocialManager", "_achievementsCSVFile", Data("achievements.csv"));
		Set(managers, "SocialManager", "_leaderboardsCSVFile", Data("leaderboards.csv"));
		Set(managers, "TutorialManager", "_csvTutorialItems", Data("tutorial.csv"));
		Set(managers, "CharacterManager", "_csvCharacterParts", Data("character_parts.csv"));
		Set(managers, "BuildingIndicatorManager", "_csvIndiciatorStateInfo", Data("building_indicators.csv"));

		// The flows need the managers object already built, because BuildFlows hands the brewhouse
		// template to BrewhouseManager.
		BuildFlows(managers);

		// Commands builds every PointerEventData it sends from EventSystem.current, so taps, drags
		// and pinches need this object in the scene.
		Root("EventSystem", typeof(EventSystem));

		// The canvas: shown screens go under the visible parent, all others wait off screen.
		Canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas));
		((RectTransform)Canvas.transform).sizeDelta = new Vector2(1080f, 1920f);
		// All three children are stretched to fill the 1080 by 1920 canvas, and ScreenManager
		// receives their transforms as its visible, off-screen and root parents.
		var visible = Child(Canvas, "Visible");
		var offScreen = Child(Canvas, "OffScreen");
		var screenRoot = Child(Canvas, "ScreenRoot");
		Stretch(visible);
		Stretch(offScreen);
		Stretch(screenRoot);
		Set(managers, "ScreenManager", "_visibleParent", visible.transform);
		Set(managers, "ScreenManager", "_offScreenParent", offScreen.transform);
		Set(managers, "ScreenManager", "_screenRoot", screenRoot.transform);

		// Each screen starts under the off-screen parent, named by its id, with a Screen whose _id
		// is that same id. The rest of the row adds components beside it, so SCREEN_BATCH_COMPLETE
		// and SCREEN_SITUATION carry a Screen alone.
		foreach (var screen in s_screens)
		{
			var go = Child(offScreen, screen[0], typeof(Screen));
			Stretch(go);
			SetField(go.GetComponent<Screen>(), "_id", screen[0]);
			for (int i = 1; i < screen.Length; i++)
			{
				go.AddComponent(GameType(screen[i]));
			}
			s_screenObjects[screen[0]] = go;
		}

		// The intro wipe: a screen with an Animator, shown over everything until the game is ready.
		var wipe = Child(offScreen, "SCREEN_WIPE", typeof(Screen));
		// The wipe is not a row of s_screens, so it has no entry in s_screenObjects; MainScreen
		// reaches it only through _wipeScreen.
		SetField(wipe.GetComponent<Screen>(), "_id", "SCREEN_WIPE");
		ShowHideClips(wipe, "OnShowCompleted", "OnHideCompleted");
		var main = s_screenObjects["SCREEN_MAIN"];
		Set(main, "MainScreen", "_wipeScreen", wipe.GetComponent<Screen>());
		// The info panel sits on the main screen. The separate InfoPanelContainer object publishes
		// its RectTransform under MAIN_INFO_PANEL_CONTAINER.
		var infoPanel = Child(main, "MainInfoPanel", GameType("MainInfoPanel"));
		Glue(Child(Canvas, "InfoPanelContainer"), "RectTransform", "MAIN_INFO_PANEL_CONTAINER");
		Set(main, "MainScreen", "_mainInfoPanel", infoPanel.GetComponent(GameType("MainInfoPanel")));
		// Stat labels start with empty markup; their StatText component holds the stat id to show.
		StatLabel(infoPanel, "Cash", "LIFETIME.STAT_CASH");
		StatLabel(infoPanel, "GoldCaps", "LIFETIME.STAT_GOLD_CAPS");
		Label(infoPanel, "BreweryName", "{t:BREWERY_NAME}");
		// The popups' background: it fades in behind an open popup, and a press on it closes them.
		var background = Press(infoPanel, "PopupBackground", infoPanel.GetComponent(GameType("MainInfoPanel")), "HideAllPopups");
		// The background is added fully transparent and with _fadingIn false, so it starts unseen
		// until its FadeCanvasGroup is driven.
		background.AddComponent<CanvasGroup>().alpha = 0f;
		SetField(background.AddComponent(GameType("FadeCanvasGroup")), "_fadingIn", false);
		Set(infoPanel, "MainInfoPanel", "_popupBackgroundFade", background.GetComponent(GameType("FadeCanvasGroup")));
		InfoPopup(infoPanel, "CashPopup", "STAT_CASH", "{loc:MENU_NOT_ENOUGH_CASH}");
		InfoPopup(infoPanel, "CapsPopup", "STAT_GOLD_CAPS", "{loc:MENU_NOT_ENOUGH_CAPS}");

		// The rename screen's field is named NameInput so that Commands' type command can find it.
		// That command takes the first active object with the name, and it needs a TMP_InputField
		// on it.
		Label(s_screenObjects["SCREEN_RENAME"], "RenameTitle", "{loc:MENU_RENAME_BREWERY}");
		Child(s_screenObjects["SCREEN_RENAME"], "NameInput", typeof(TMP_InputField));
		BuildCoreScreens(managers);

		// The share overlay hides itself when it is not sharing.
		Child(Canvas, "ShareOverlay", GameType("ShareController"));
		Glue(Child(Canvas, "ShareOverlayContainer"), "RectTransform", "SHARE_OVERLAY_CONTAINER");

		// Message boxes, shown over everything, and the alerts.
		var messageBoxes = Child(Canvas, "MessageBoxes", GameType("MessageBoxManager"));
		// The message box template is passed as the manager's prefab, and the manager object is
		// stretched to cover the canvas.
		Stretch(messageBoxes);
		Set(messageBoxes, "MessageBoxManager", "_messageBoxPrefab", MessageBoxTemplate());
		// The PiggyBank alert manager is told apart from the BrewAlerts one by its _id.
		SetField(Child(Canvas, "PiggyBank", GameType("AlertManager")).GetComponent(GameType("AlertManager")), "_id", "PIGGY_BANK_DISPLAY");
		BuildBrewAlerts();

		// Each area builder gets the managers object, so it can wire its own manager fields in the
		// same way as the calls above.
		BuildProduction(managers);
		BuildBottling(managers);
		BuildDistribution(managers);
		BuildTown(managers);
		BuildServices(managers);
		BuildDesigner(managers);

		// The button that the start's push and pop commands press.
		var presses = Root("Presses", typeof(Button));
		// Commands.PressScreenAction rewrites this ScreenAction's _action, _screen and _screenId
		// before each click, so the fields set here at build time do not matter.
		presses.AddComponent(GameType("ScreenAction"));
		ScreenActionButton = presses.GetComponent<Button>();
	}

	// Each area's part of the scene, in its own file.
	static partial void BuildProduction(GameObject managers);
	static partial void BuildBottling(GameObject managers);
	static partial void BuildDistribution(GameObject managers);
	static partial void BuildTown(GameObject managers);
	static partial void BuildServices(GameObject managers);
	static partial void BuildDesigner(GameObject managers);

	// ------------------------------------------------------
	// The production flows as the scene held them: nodes by id, their input links and ratios.
	static void BuildFlows(GameObject managers)
	{
		// The research flow lives on a root named FLOW_RESEARCH with the same flow id. Its
		// researcher is fed from the storage node with index -1.
		var research = Flow(Root("FLOW_RESEARCH"), "FLOW_RESEARCH");
		var researchInput = Node(research, "Storage", "CF_NODE_RESEARCH_INPUT");
		Processor(Node(research, "Researcher", "CF_NODE_RESEARCHER"), researchInput, -1);

		// The brewhouse flow is a template: each brewhouse gets a clone.
		var brewhouse = new GameObject("BrewhouseFlow");
		// Unlike the other flows, this object is not made through Root and is passed to
		// EngineHost.MakeAsset. Its flow id is left empty.
		EngineHost.MakeAsset(brewhouse);
		var brewhouseFlow = Flow(brewhouse, "");
		var brewingInput = Node(brewhouseFlow, "Storage", "CF_NODE_BREWING_INPUT");
		Processor(Node(brewhouseFlow, "Processor", "CF_NODE_BREWER"), brewingInput, -1);
		Set(managers, "BrewhouseManager", "_brewhouseFlowPrefab", brewhouse.GetComponent(GameType("JallaDex.Flow")));

		// Bottling drains a brewer into the dam; the warehouse and the pub store bottles.
		var distribution = Flow(Root("FLOW_DISTRIBUTION"), "FLOW_DISTRIBUTION");
		// The dam processor gets a link with a null input node and index 0. The sink storage below
		// is fed from the dam with index -1 and gets _max set to 1e12.
		var dam = Processor(Node(distribution, "Processor", "CF_BOTTLER_DAM"), null, 0);
		SetField(Processor(Node(distribution, "Storage", "CF_BOTTLER_SINK"), dam, -1), "_max", 1e12);
		// The warehouse and pub storage nodes are added with no input links.
		Node(distribution, "Storage", "CF_WAREHOUSE");
		Node(distribution, "Storage", "PUB_STORAGE_NODE");
	}

	/// <summary>
	/// The object is returned rather than the Flow component, so callers can pass it straight to
	/// Node as the parent.
	/// </summary>
	static GameObject Flow(GameObject go, string id)
	{
		SetField(go.AddComponent(GameType("JallaDex.Flow")), "_id", id);
		return go;
	}

	static Component Node(GameObject flow, string type, string id)
	{
		// Each node is its own child object named by its id. SetParent with false keeps the local
		// position at the origin under the flow.
		var go = new GameObject(id);
		go.transform.SetParent(flow.transform, false);
		// The type string is joined to the JallaDex namespace, so Node(flow, "Storage", ...) adds
		// JallaDex.Storage.
		var node = go.AddComponent(GameType("JallaDex." + type));
		SetField(node, "_id", id);
		return node;
	}

	// A node fed by one input (index -1 takes every output of the input node) at the ratio 1.
	static Component Processor(Component node, Component input, int index)
	{
		var link = Activator.CreateInstance(GameType("JallaDex.InputLink"));
		SetField(link, "_node", input);
		SetField(link, "_index", index);
		// The list is built with the game's own element type through MakeGenericType, so it
		// matches the typed _inputLinks field; a list of objects would not fit that field.
		var links = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(link.GetType()));
		links.Add(link);
		SetField(node, "_inputLinks", links);
		// The test is on the exact type name, so only JallaDex.Storage nodes go without ratios.
		// The researcher, for example, gets one link and one UnitRatio, while the bottler sink, a
		// Storage, gets its link and no ratios.
		if (!(node.GetType().Name == "Storage"))
		{
			var ratioType = GameType("JallaDex.Processor+UnitRatio");
			var ratios = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ratioType));
			// A single UnitRatio is made with its parameterless constructor, one for the one input
			// link.
			ratios.Add(Activator.CreateInstance(ratioType));
			SetField(node, "_inRatios", ratios);
		}
		return node;
	}

	// A message box: its title, its message and three buttons, each answering with its index.
	static Component MessageBoxTemplate()
	{
		var go = Template("MessageBox");
		var box = go.AddComponent(GameType("MessageBox"));
		SetField(box, "_title", Text(go, "Title"));
		SetField(box, "_message", Text(go, "Message"));
		var labelType = typeof(List<>).MakeGenericType(GameType("MarkupText"));
		var labels = (System.Collections.IList)Activator.CreateInstance(labelType);
		var objects = new List<GameObject>();
		// Buttons Action0, Action1 and Action2 each call HideWithAction on the box, with their own
		// index as a string argument, "0" to "2".
		for (int i = 0; i < 3; i++)
		{
			var button = Child(go, "Action" + i, typeof(Button));
			EngineHost.AddPersistentCall(button.GetComponent<Button>().onClick, box, "HideWithAction", i.ToString());
			labels.Add(Text(button, "Action" + i + "Label"));
			objects.Add(button);
		}
		// Labels and button objects are added in the same loop, so the entry at index i of both
		// lists belongs to button i.
		SetField(box, "_actionLabels", labels);
		SetField(box, "_actionObjects", objects);
		return box;
	}

	// The settings, welcome-back and headquarters screens' controls and labels.
	static void BuildCoreScreens(GameObject managers)
	{
		var settings = s_screenObjects["SCREEN_SETTINGS"];
		Label(settings, "SettingsTitle", "{loc:MENU_SETTINGS}");
		PrefToggle(settings, "Music", "MUSIC_ENABLED", true);
		PrefToggle(settings, "Sound", "SFX_ENABLED", true);
		PrefToggle(settings, "Cloud", "CLOUD_SAVE_ENABLED", true);
		// Reset is the only toggle whose default is off.
		PrefToggle(settings, "Reset", "RESET_USER_DATA", false);
		// Unlike most targets here, these are found with the compile-time types
		// LocalizationManager and AppManager rather than by name through GameType.
		TextButton(settings, "LanguageButton", "{loc:MENU_LANGUAGE}", managers.GetComponent<LocalizationManager>(), "NextLanguage");
		Set(managers, "AppManager", "_googlePlayReviewURL", "https://play.google.com/store/apps/details?id=com.example.brewery");
		TextButton(settings, "RateButton", "{loc:MENU_RATE_US}", managers.GetComponent<AppManager>(), "OpenReviewPage");

		// The developer's panel, shown in debug mode: the flag and the upgrade of every building.
		var debug = ShowWhen(settings, "DebugPanel", "DEBUG_MODE", true);
		Label(debug, "DebugMode", "{t:DEBUG_MODE}");
		Press(debug, "UpgradeAll", settings.GetComponent(GameType("SettingsScreen")), "DEV_UpgradeAllBuildings");

		var welcome = s_screenObjects["SCREEN_WELCOME_BACK"];
		Label(welcome, "WelcomeTitle", "{loc:MENU_WELCOME_BACK}");
		Label(welcome, "AwayCash", "{loc:MENU_WELCOME_BACK_CASH} {t:UNIT_CASH:PASSED_TIME_CASH}");
		// The collect button is both the target of its own click and handed to WelcomeBackScreen
		// as _collectCashButton, so the screen holds a reference to the Button itself.
		var collect = TextButton(welcome, "CollectButton", "{loc:MENU_COLLECT}", welcome.GetComponent<WelcomeBackScreen>(), "CollectCash");
		Set(welcome, "WelcomeBackScreen", "_collectCashButton", collect.GetComponent<Button>());

		var hq = s_screenObjects["SCREEN_HEADQUARTERS"];
		Label(hq, "HeadquartersTitle", "{loc:MENU_HEADQUARTERS}");
		Label(hq, "BottlesSold", "{loc:MENU_HQ_BOTTLES_SOLD} {t:UNIT_BOTTLES:HQ_BOTTLES_SOLD}");
		Label(hq, "NextUpgrade", "{loc:MENU_HQ_NEXT_UPGRADE} {t:UNIT_BOTTLES:HQ_NEXT_UPGRADE_TARGET}");
		Label(hq, "Progress", "{t:UNIT_PERCENT:HQ_PROGRESS}");
	}

	/// <summary>
	/// For the name "Music", this builds MusicToggle with the label MusicLabel, the markup
	/// {loc:MENU_MUSIC}, and the on and off labels MusicOn and MusicOff. ToUpperInvariant keeps the
	/// key the same under any culture.
	/// </summary>
	static void PrefToggle(GameObject parent, string name, string pref, bool defaultValue)
	{
		var go = Child(parent, name + "Toggle", typeof(Button), typeof(PrefsToggleButton));
		Label(go, name + "Label", "{loc:MENU_" + name.ToUpperInvariant() + "}");
		var toggle = go.GetComponent<PrefsToggleButton>();
		SetField(toggle, "_pref", new PrefBool(pref));
		SetField(toggle, "_defaultValue", defaultValue);
		SetField(toggle, "_onObject", Label(go, name + "On", "{loc:MENU_ON}"));
		SetField(toggle, "_offObject", Label(go, name + "Off", "{loc:MENU_OFF}"));
	}

	/// <summary>
	/// The label is a child named after the button plus Label, and the button object is returned,
	/// not its label.
	/// </summary>
	static GameObject TextButton(GameObject parent, string name, string markup, Object target, string method)
	{
		var go = Press(parent, name, target, method);
		Label(go, name + "Label", markup);
		return go;
	}

	// A main info panel popup that opens when a spend button finds too little of its stat; its hide
	// clip deactivates it.
	static void InfoPopup(GameObject panel, string name, string statId, string markup)
	{
		var go = Child(panel, name, typeof(MainInfoPanelPopup));
		// Only the hide callback is named; the show one is passed as null.
		ShowHideClips(go, null, "OnHideComplete");
		SetField(go.GetComponent<MainInfoPanelPopup>(), "_insufficentFundsStatId", statId);
		Label(go, name + "Label", markup);
	}

	// Random brew alerts: a cash drop, tapped for a little cash, shown every 10 to 30 seconds of play.
	static void BuildBrewAlerts()
	{
		// One object carries both alert components, and BrewAlertManager's _alertManager points at
		// its sibling.
		var alerts = Child(Canvas, "BrewAlerts", typeof(AlertManager), typeof(BrewAlertManager));
		Set(alerts, "BrewAlertManager", "_alertManager", alerts.GetComponent<AlertManager>());
		var drop = Template("CashDrop");
		var cashDrop = drop.AddComponent<BrewAlert_CashDrop>();
		cashDrop.MessageBoxTitle = "{loc:MENU_CASH_DROP}";
		Label(drop, "CashDropLabel", "{loc:MENU_CASH_DROP_TAP}");
		drop.AddComponent<Button>();
		// The drop's button calls Activate with no argument, and the drop is the only entry in the
		// random alerts list.
		EngineHost.AddPersistentCall(drop.GetComponent<Button>().onClick, cashDrop, "Activate");
		Set(alerts, "BrewAlertManager", "_randomAlerts", new List<BrewAlert> { cashDrop });
	}

	// Publishes a component of the object (or its transform) as a Transient object under an id.
	static void Glue(GameObject go, string propertyId, string transientId)
	{
		// Each glue holds one item in a list of the game's TransientGlueItem type. Both callers
		// here pass the property id RectTransform.
		var itemType = GameType("TransientGlueItem");
		var item = Activator.CreateInstance(itemType);
		SetField(item, "_propertyId", propertyId);
		SetField(item, "_transientId", transientId);
		var items = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
		items.Add(item);
		SetField(go.AddComponent(GameType("TransientGlue")), "_glueItems", items);
	}

	// ------------------------------------------------------
	static void Stretch(GameObject go)
	{
		// The cast needs a RectTransform; on an object with a plain Transform it throws
		// InvalidCastException. Anchors at 0 and 1 with a zero sizeDelta make the rect fill its
		// parent exactly.
		var rt = (RectTransform)go.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
	}

	static GameObject Label(GameObject parent, string name, string markup)
	{
		// TextMeshProUGUI is a TMP_Text, which is what Commands' show command lists. The
		// MarkupText beside it keeps the markup in its text field.
		var go = Child(parent, name, typeof(TextMeshProUGUI));
		var markupText = go.AddComponent(GameType("MarkupText"));
		SetField(markupText, "text", markup);
		return go;
	}

	/// <summary>A new label's markup component.</summary>
	static Component Text(GameObject parent, string name, string markup = "")
	{
		// Markup defaults to empty, so message box titles, messages and action labels start blank,
		// and the caller gets the MarkupText component rather than the object.
		return Label(parent, name, markup).GetComponent(GameType("MarkupText"));
	}

	// A recipe card showing its name, of the recipe published under a Transient id (or set by its list).
	static Component RecipeCard(GameObject parent, string name, string transientId)
	{
		// The card's name label is a child named after the card plus Name, and is set as
		// _nameLabel together with the Transient id.
		var go = Child(parent, name, GameType("RecipeListItem"));
		var item = go.GetComponent(GameType("RecipeListItem"));
		SetField(item, "_transientId", transientId);
		SetField(item, "_nameLabel", Text(go, name + "Name"));
		return item;
	}

	static GameObject StatLabel(GameObject parent, string name, string statId)
	{
		var go = Label(parent, name, "");
		SetField(go.AddComponent(GameType("StatText")), "stat", statId);
		return go;
	}
}
