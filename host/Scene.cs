// The main scene's content: which objects hold which of the game's components, and the values and
// references that the scene file would give them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	// The game's managers, on one object, in the order their Awake runs.
	static readonly string[] s_managers =
	{
		"AppManager", "PersistenceManager", "StatsManager", "LocalizationManager", "TimeManager", "GameManager",
		"AttributesManager", "JallaDexManager", "BuildingManager", "UpgradeManager", "RecipeManager", "HopsManager",
		"RecipeBoostManager", "ResearchManager", "BrewhouseManager", "BottlerManager", "WarehouseManager",
		"DistributionManager", "ShipmentManager", "SituationManager", "ShipmentSituationController",
		"CashConverterManager", "RandomEventManager", "MissionManager", "ChallengeManager", "RewardManager",
		"BreweryManager", "BreweryStatsHelper", "InAppPurchaseManager", "StoreManager", "AdManager", "CloudManager",
		"SocialManager", "NotificationManager", "TutorialManager", "SFXManager", "MusicManager", "SpriteManager",
		"ColorPaletteManager", "CharacterManager", "BuildingIndicatorManager", "ParticleEffectsManager",
		"CinematicManager", "LateFixedUpdateManager", "ShareController", "PlaceholderManager", "Flocker",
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
	};

	// Serialized fields the scene leaves empty: "Type.field".
	static readonly HashSet<string> s_leaveEmpty = new HashSet<string>
	{
		"GameManager._mainMenuScreen", "GameManager._hudScreen", "GameManager._reviveScreen",
		"GameManager._gameOverScreen", "GameManager._pauseScreen",
	};

	static readonly Dictionary<string, GameObject> s_screenObjects = new Dictionary<string, GameObject>();

	static void BuildScene()
	{
		var managers = Root("Managers");
		foreach (var name in s_managers)
		{
			managers.AddComponent(GameType(name));
		}
		Set(managers, "StatsManager", "csvStats", Data("stats.csv"));
		Set(managers, "StatsManager", "csvUnits", Data("units.csv"));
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

		Root("EventSystem", typeof(EventSystem));

		// The canvas: shown screens go under the visible parent, all others wait off screen.
		Canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas));
		((RectTransform)Canvas.transform).sizeDelta = new Vector2(1080f, 1920f);
		var visible = Child(Canvas, "Visible");
		var offScreen = Child(Canvas, "OffScreen");
		var screenRoot = Child(Canvas, "ScreenRoot");
		Stretch(visible);
		Stretch(offScreen);
		Stretch(screenRoot);
		Set(managers, "ScreenManager", "_visibleParent", visible.transform);
		Set(managers, "ScreenManager", "_offScreenParent", offScreen.transform);
		Set(managers, "ScreenManager", "_screenRoot", screenRoot.transform);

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
		var wipe = Child(offScreen, "SCREEN_WIPE", typeof(Screen), typeof(Animator));
		SetField(wipe.GetComponent<Screen>(), "_id", "SCREEN_WIPE");
		var main = s_screenObjects["SCREEN_MAIN"];
		Set(main, "MainScreen", "_wipeScreen", wipe.GetComponent<Screen>());
		var infoPanel = Child(main, "MainInfoPanel", GameType("MainInfoPanel"));
		Set(main, "MainScreen", "_mainInfoPanel", infoPanel.GetComponent(GameType("MainInfoPanel")));
		StatLabel(infoPanel, "Cash", "LIFETIME.STAT_CASH");
		StatLabel(infoPanel, "GoldCaps", "LIFETIME.STAT_GOLD_CAPS");

		Child(s_screenObjects["SCREEN_RENAME"], "NameInput", typeof(TMP_InputField));

		// The button that the start's push and pop commands press.
		var presses = Root("Presses", typeof(Button));
		presses.AddComponent(GameType("ScreenAction"));
		ScreenActionButton = presses.GetComponent<Button>();
	}

	// ------------------------------------------------------
	static void Stretch(GameObject go)
	{
		var rt = (RectTransform)go.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
	}

	static GameObject Label(GameObject parent, string name, string markup)
	{
		var go = Child(parent, name, typeof(TextMeshProUGUI));
		var markupText = go.AddComponent(GameType("MarkupText"));
		SetField(markupText, "text", markup);
		return go;
	}

	static GameObject StatLabel(GameObject parent, string name, string statId)
	{
		var go = Label(parent, name, "");
		SetField(go.AddComponent(GameType("StatText")), "stat", statId);
		return go;
	}
}
