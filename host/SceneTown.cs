// The main scene's buildings, upgrades and town part: the building upgrade, ceremony and upgrade
// screens with their lists, the building slot rows, the 3D town with its controller and camera,
// the building indicators and the reward flocks' canvas, camera and targets.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildTown(GameObject managers)
	{
		managers.AddComponent(GameType("BuildingIndicatorMonitor"));
		BuildBuildingScreens();
		BuildUpgradeScreen();
		SlotRow(s_screenObjects["SCREEN_RESEARCH"], "Research", "BLD_RESEARCH");
		SlotRow(s_screenObjects["SCREEN_HEADQUARTERS"], "Headquarters", "BLD_DISTRIBUTOR");
		SlotRow(s_screenObjects["SCREEN_WAREHOUSE"], "Warehouse", "BLD_WAREHOUSE");
		Press(Child(s_screenObjects["SCREEN_SETTINGS"], "UpgradeAll", typeof(Button)), s_screenObjects["SCREEN_SETTINGS"], "SettingsScreen", "DEV_UpgradeAllBuildings");
		BuildTownObjects(managers);
		BuildIndicators(managers);
		BuildFlocks();
		CharacterArt();
	}

	// ------------------------------------------------------
	// A button whose click calls a public method of a component on the target.
	static GameObject Press(GameObject button, GameObject target, string type, string method, string argument = null)
	{
		EngineHost.AddPersistentCall(button.GetComponent<Button>().onClick, target.GetComponent(GameType(type)), method, argument);
		return button;
	}

	static Component Markup(GameObject parent, string name, string markup = "")
	{
		return Label(parent, name, markup).GetComponent(GameType("MarkupText"));
	}

	// A spend button: a StatDecrementer with its cost label whose success calls the row's method.
	static Component Spend(GameObject parent, string name, Component target, string method)
	{
		var go = Child(parent, name, typeof(Button));
		var spend = go.AddComponent(GameType("StatDecrementer"));
		SetField(spend, "_useTransient", false);
		SetField(spend, "_costLabel", Markup(go, name + "Cost"));
		var onSuccess = new UnityEngine.Events.UnityEvent();
		EngineHost.AddPersistentCall(onSuccess, target, method);
		SetField(spend, "onSuccess", onSuccess);
		return spend;
	}

	// A list row template (an asset) holding the given component.
	static GameObject Template(string name, string type, out Component component)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		EngineHost.MakeAsset(go);
		component = go.AddComponent(GameType(type));
		return go;
	}

	static void List(GameObject parent, string name, string type, Component itemPrefab)
	{
		var list = Child(parent, name, GameType(type));
		SetField(list.GetComponent(GameType(type)), "_listContent", Child(list, name + "Content").transform);
		SetField(list.GetComponent(GameType(type)), "_itemPrefab", itemPrefab);
	}

	// ------------------------------------------------------
	// The building upgrade screen lists the slot's building and the ones it can be upgraded to;
	// the ceremony counts the value up from the old building to the new one.
	static void BuildBuildingScreens()
	{
		var screen = s_screenObjects["SCREEN_BUILDING_UPGRADE"];
		Set(screen, "BuildingUpgradeScreen", "_titleLabel", Markup(screen, "Title"));
		List(screen, "Buildings", "BuildingList", BuildingRow("BuildingRow", true));
		Set(screen, "BuildingUpgradeScreen", "_buildingList", screen.transform.Find("Buildings").GetComponent(GameType("BuildingList")));

		var ceremony = s_screenObjects["SCREEN_BUILDING_PURCHASED"];
		Set(ceremony, "BuildingPurchasedScreen", "_statValueLabel", Markup(ceremony, "NewValue"));
		Set(ceremony, "BuildingPurchasedScreen", "_statUnitLabel", Markup(ceremony, "NewValueUnit"));
	}

	// A building's row: its name, value and, unless it is the current one, its price.
	static Component BuildingRow(string name, bool template)
	{
		Component row;
		GameObject go;
		if (template)
		{
			go = Template(name, "BuildingListItem", out row);
		}
		else
		{
			go = Child(Canvas, name, GameType("BuildingListItem"));
			row = go.GetComponent(GameType("BuildingListItem"));
		}
		SetField(row, "_nameLabel", Markup(go, name + "Name"));
		SetField(row, "_statsLabel", Markup(go, name + "Value"));
		SetField(row, "_dependenciesLabel", Markup(go, name + "Requires"));
		if (template)
		{
			SetField(row, "_isCurrentObject", Label(go, name + "Current", "{loc:MENU_CURRENT}"));
			SetField(row, "_costStatDecrementer", Spend(go, "Buy", row, "PurchaseBuilding"));
		}
		return row;
	}

	// A building slot row, bound to slot 0 of its type: the building, the count of upgrades the
	// cash covers, the button to its upgrade screen and the free upgrade.
	static void SlotRow(GameObject screen, string name, string type)
	{
		var go = Child(screen, name + "Building", GameType("BuildingInstanceListItem"));
		var item = go.GetComponent(GameType("BuildingInstanceListItem"));
		SetField(item, "_initStandalone", true);
		SetField(item, "_buildingType", Enum.Parse(GameType("BuildingType"), type));
		var building = BuildingRow(name + "Current", false);
		building.transform.SetParent(go.transform, false);
		SetField(item, "_buildingListItem", building);
		SetField(item, "_titleLabel", Markup(go, name + "Title"));
		var upgrades = Child(go, name + "Upgrades", typeof(Button));
		SetField(item, "_upgradeLabel", Markup(upgrades, name + "UpgradesLabel"));
		Press(upgrades, go, "BuildingInstanceListItem", "ShowBuildingUpgradeScreen");
		var badge = Child(go, name + "UpgradesAvailable");
		SetField(item, "_upgradesAvailableObject", badge);
		SetField(item, "_upgradesAvailableLabel", Markup(badge, name + "UpgradesCount"));
		Press(Child(go, name + "FreeUpgrade", typeof(Button)), go, "BuildingInstanceListItem", "UpgradeToNextBuilding");
	}

	// An upgrade's row: its name, effect, level and progress, and the button that buys a level.
	static Component UpgradeRow(string name)
	{
		Component row;
		var go = Template(name + "Row", "UpgradeListItem", out row);
		SetField(row, "_nameLabel", Markup(go, name + "Name"));
		SetField(row, "_descriptionLabel", Markup(go, name + "Description"));
		SetField(row, "_levelLabel", Markup(go, name + "Level"));
		SetField(row, "_valueLabel", Markup(go, name + "Value"));
		SetField(row, "_progressSlider", Child(go, name + "Progress", typeof(Slider)).GetComponent<Slider>());
		var active = Child(go, name + "Active");
		SetField(row, "_activeObject", active);
		SetField(row, "_completedObject", Label(go, name + "Completed", "{loc:MENU_COMPLETE}"));
		SetField(row, "_costStatDecrementer", Spend(active, "Buy" + name, row, "IncrementLevel"));
		return row;
	}

	// ------------------------------------------------------
	// The upgrades screen lists the current tier's upgrades, shows the tier's progress and the pub
	// it unlocks, and completes the tier.
	static void BuildUpgradeScreen()
	{
		var screen = s_screenObjects["SCREEN_UPGRADES"];
		List(screen, "Upgrades", "UpgradeList", UpgradeRow("Upgrade"));
		var list = screen.transform.Find("Upgrades").GetComponent(GameType("UpgradeList"));
		var title = new GameObject("TierTitle");
		title.AddComponent<RectTransform>();
		title.AddComponent<TMPro.TextMeshProUGUI>();
		EngineHost.MakeAsset(title);
		SetField(list, "_tierTitlePrefab", title.AddComponent(GameType("MarkupText")));
		Set(screen, "UpgradeScreen", "_upgradeList", list);
		// The upgrades bought with gold caps, of every tier.
		List(screen, "CapsUpgrades", "UpgradeList", UpgradeRow("CapsUpgrade"));
		SetField(screen.transform.Find("CapsUpgrades").GetComponent(GameType("UpgradeList")), "_statFilter", "STAT_GOLD_CAPS");

		Markup(screen, "Tier", "{t:UNIT_TIER:UPGRADE_TIER}");
		Markup(screen, "TierProgress", "{t:UNIT_PERCENT:UPGRADE_TIER_PROGRESS}");
		Markup(screen, "TierMessage", "{t:UPGRADE_TIER_MESSAGE}");
		var pub = BuildingRow("TierPub", false);
		pub.transform.SetParent(screen.transform, false);
		SetField(pub, "_transientId", "UPGRADE_TIER_BUILDING");
		Markup(Press(Child(screen, "CompleteTier", typeof(Button)), screen, "UpgradeScreen", "IncrementCurrentTier"), "CompleteTierLabel", "{loc:MENU_COMPLETE}");
	}

	// ------------------------------------------------------
	// The town: one TownController with its camera, holders, targets and prefabs. Other parts of
	// the scene (the drone, limo and vehicles) set their fields through Town() before this part
	// runs; whatever they leave empty is given here.
	static GameObject s_town;
	const int BrewhousePlots = 4;

	static GameObject Town()
	{
		if (s_town == null)
		{
			s_town = Root("Town", GameType("TownController"));
		}
		return s_town;
	}

	static GameObject Obj(GameObject parent, string name, params Type[] components)
	{
		var go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
		}
		foreach (var t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}

	// A holder of n target points spread along x.
	static Transform Targets(GameObject parent, string name, int n)
	{
		var go = Obj(parent, name);
		for (int i = 0; i < n; i++)
		{
			Obj(go, name + i).transform.localPosition = new Vector3(i * 10f - 20f, 0f, 0f);
		}
		return go.transform;
	}

	// A prefab whose first child is its model, and the model's first child its drawn body.
	static GameObject Prefab(string name, params Type[] components)
	{
		var go = Obj(null, name);
		EngineHost.MakeAsset(go);
		Obj(Obj(go, "model"), "body", typeof(MeshRenderer));
		foreach (var t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}

	static void TownField(string field, object value)
	{
		var town = Town().GetComponent(GameType("TownController"));
		var f = town.GetType().GetField(field);
		var current = f.GetValue(town);
		if (current == null || (current is UnityEngine.Object o && o == null) || (current is Array a && a.Length == 0))
		{
			f.SetValue(town, value);
		}
	}

	static void BuildTownObjects(GameObject managers)
	{
		var town = Town();
		var camera = Obj(town, "Town Camera", typeof(Camera), GameType("TownCamera"), typeof(UnityStandardAssets.ImageEffects.BlurOptimized));
		var townCamera = camera.GetComponent(GameType("TownCamera"));
		SetField(townCamera, "minBounds", new Vector3(-100f, 0f, -100f));
		SetField(townCamera, "maxBounds", new Vector3(100f, 0f, 100f));
		SetField(townCamera, "minBoundsPanning", new Vector3(-50f, 0f, -50f));
		SetField(townCamera, "maxBoundsPanning", new Vector3(50f, 0f, 50f));
		SetField(townCamera, "minDistance", 30f);
		SetField(townCamera, "maxDistance", 120f);
		SetField(townCamera, "minTilt", 30f);
		SetField(townCamera, "maxTilt", 60f);
		TownField("townCamera", townCamera);
		town.AddComponent(GameType("HackyTempCameraFix"));

		// The reveal effects the upgrades play, found by path under the controller.
		var particles = Obj(Obj(town, "Objects"), "Particles");
		foreach (var reveal in new[] { "Bottler", "Research", "Distribution", "Warehouse", "Pub", "Boat", "Vehicle" })
		{
			Obj(particles, reveal + "Reveal").SetActive(false);
		}
		for (int i = 1; i <= BrewhousePlots; i++)
		{
			Obj(particles, "Brewhouse" + i + "Reveal").SetActive(false);
		}
		TownField("particlesHolder", particles.transform);

		var buildings = Obj(town, "Buildings");
		var plots = new Transform[BrewhousePlots];
		for (int i = 0; i < BrewhousePlots; i++)
		{
			plots[i] = Obj(buildings, "Plot" + (i + 1)).transform;
			plots[i].localPosition = new Vector3(i * 15f - 20f, 0f, 20f);
		}
		TownField("brewhouseHolders", plots);
		foreach (var holder in new[] { "research", "bottler", "distribution", "warehouse", "pub", "boat" })
		{
			TownField(holder + "Holder", Obj(buildings, holder).transform);
		}
		TownField("bottlesHolder", Obj(town, "Bottles").transform);
		TownField("sportsFieldHolder", Obj(town, "SportsField").transform);

		var people = Obj(town, "People");
		TownField("pubCharactersHolder", Obj(people, "PubCharacters").transform);
		TownField("offScreenCharacterTargetsHolder", Targets(people, "OffScreenTargets", 4));
		TownField("brewhouseCharacterTargets", Targets(people, "BrewhouseTargets", BrewhousePlots));
		TownField("plotCharacterTargets", new[] { Targets(people, "PlotTargets", 1).GetChild(0) });

		var roads = Obj(town, "Roads");
		TownField("distributionVehiclesHolder", Obj(roads, "DistributionVehicles").transform);
		TownField("randomVehiclesHolder", Obj(roads, "RandomVehicles").transform);
		TownField("offScreenVehicleTargetsHolder", Targets(roads, "OffScreenTargets", 4));
		foreach (var target in new[] { "bottler", "warehouse", "tunnel", "southWestTown" })
		{
			TownField(target + "VehicleTarget", Obj(roads, target + "Target").transform);
		}
		TownField("brewhouseVehicleTargets", Targets(roads, "BrewhouseTargets", BrewhousePlots));
		TownField("plotVehicleTargets", new[] { Targets(roads, "PlotTargets", 1).GetChild(0) });
		TownField("distribtionParkingTargets", Targets(roads, "ParkingTargets", 3));
		TownField("distribtionPlotTargets", Targets(roads, "DistributionPlotTargets", 3));
		var van = Obj(roads, "BottlerVan", typeof(UnityEngine.AI.NavMeshAgent), GameType("VehicleObject"));
		Obj(van, "model");
		TownField("bottlerVehicle", van.transform);

		// The drone waits off screen until its event sends it into town.
		var drone = Obj(town, "Drone", typeof(AudioSource), GameType("SoundControl3D"), GameType("DroneObject"));
		Obj(Obj(drone, "inner"), "Drone_Box");
		TownField("drone", drone.transform);
		TownField("droneBoxHolder", Obj(town, "DroneBoxes").transform);

		var projectile = Prefab("BottlerProjectile", GameType("ProjectileObject"));
		Obj(projectile, "inner");
		TownField("bottlerProjectilePrefab", projectile);
		var box = Prefab("DroneBox", GameType("DroneBoxObject"));
		Obj(box, "box");
		Obj(box, "DroneBoxSmokePuff");
		TownField("droneBoxPrefab", box);
		for (int i = 1; i <= 5; i++)
		{
			TownField("car" + i + "Prefab", Prefab("Car" + i, typeof(UnityEngine.AI.NavMeshAgent), GameType("VehicleObject")));
		}
		var limo = Prefab("Limo", typeof(UnityEngine.AI.NavMeshAgent), typeof(AudioSource), GameType("SoundControl3D"));
		Obj(limo, "Stars");
		SetField(limo.GetComponent(GameType("SoundControl3D")), "audioStates", Array.CreateInstance(GameType("SoundControl3D+AudioState"), 0));
		SetField(limo.AddComponent(GameType("VehicleObject")), "isLimo", true);
		TownField("limoPrefab", limo);
		foreach (var gender in new[] { "male", "female" })
		{
			var character = Prefab(gender + "Character", typeof(UnityEngine.AI.NavMeshAgent), GameType("CharacterObject"));
			SetField(character.GetComponent(GameType("CharacterObject")), "materials", new[] { new Material((Shader)null) });
			TownField(gender + "CharacterPrefab", character);
		}

		BuildingPrefabs();
	}

	// The buildings' prefabs (blank art named by the buildings file) get what the town and a tap
	// on them need: the building, the camera's zoom point and what a tap opens.
	static void BuildingPrefabs()
	{
		foreach (var row in CSVTools.ParseCSV(Data("buildings.csv").text, new List<Dictionary<string, string>>()))
		{
			var prefab = Resources.Load<GameObject>(row["prefabPath"]);
			if (prefab == null || prefab.GetComponent(GameType("BuildingObject")) != null || prefab.GetComponent(GameType("VehicleObject")) != null)
			{
				continue;
			}
			string type = row["type"];
			if (type == "BLD_VEHICLE")
			{
				prefab.AddComponent<UnityEngine.AI.NavMeshAgent>();
				Obj(prefab, "model");
				prefab.AddComponent(GameType("VehicleObject"));
				continue;
			}
			var building = prefab.AddComponent(GameType("BuildingObject"));
			SetField(building, "type", Enum.Parse(GameType("BuildingType"), type));
			SetField(building, "materials", new Material[0]);
			SetField(building, "garages", new GameObject[0]);
			Obj(prefab, "zoom_pos");
			switch (type)
			{
				case "BLD_BREWHOUSE":
					prefab.AddComponent(GameType("BrewhouseModel"));
					Obj(Obj(prefab, "plot"), "vat");
					break;
				case "BLD_BOTTLER":
					Obj(prefab, "projectile_pos");
					prefab.AddComponent(GameType("ShowBottlerScreen"));
					break;
				case "BLD_WAREHOUSE":
					prefab.AddComponent(GameType("ShowWarehouseScreen"));
					break;
				case "BLD_RESEARCH":
					TapOpens(prefab, "SCREEN_RESEARCH");
					break;
				case "BLD_DISTRIBUTOR":
					Obj(Obj(prefab, "plot"), "entrance_gate");
					TapOpens(prefab, "SCREEN_HEADQUARTERS");
					break;
				case "BLD_SELLER":
					Obj(prefab, "character_target_pos");
					TapOpens(prefab, "SCREEN_SELLER");
					break;
			}
		}
	}

	static void TapOpens(GameObject prefab, string screenId)
	{
		var action = prefab.AddComponent(GameType("ScreenAction"));
		SetField(action, "_screenId", screenId);
	}

	// ------------------------------------------------------
	// The world canvas over the town: a marker over each building that shows the state the game
	// sets on it (the state's own child, named as in the indicators file), and over each
	// brewhouse plot a button that opens it.
	static void BuildIndicators(GameObject managers)
	{
		var world = Child(Canvas, "WorldCanvas", typeof(Canvas));
		Glue(world, "Canvas", "WORLD_CANVAS");
		var brewhouse = new[] { "Empty:INDICATOR_BREWHOUSE_EMPTY", "Brewing:INDICATOR_BREWHOUSE_BREWING", "Ready:INDICATOR_BREWHOUSE_READY" };
		for (int i = 0; i < BrewhousePlots; i++)
		{
			var plot = Child(world, "Plot" + (i + 1), typeof(Image), typeof(Button));
			EngineHost.AddPersistentCall(plot.GetComponent<Button>().onClick, managers.GetComponent(GameType("BrewhouseManager")), "ShowBrewhouseScreen", i.ToString());
			Indicator(plot, "Plot" + (i + 1), "BLD_BREWHOUSE", i, brewhouse);
		}
		Indicator(world, "Research", "BLD_RESEARCH", 0, new[] { "Researching:INDICATOR_RESEARCHING", "Researched:INDICATOR_RESEARCH_DONE" });
		Indicator(world, "Warehouse", "BLD_WAREHOUSE", 0, new[] { "Full:INDICATOR_WAREHOUSE_FULL" });
		Indicator(world, "Headquarters", "BLD_DISTRIBUTOR", 0, new[] { "Orders:INDICATOR_ORDERS" });
	}

	static void Indicator(GameObject parent, string name, string type, int slot, string[] states)
	{
		var go = Child(parent, name + "Indicator", GameType("BuildingIndicator"));
		var indicator = go.GetComponent(GameType("BuildingIndicator"));
		SetField(indicator, "_buildingType", Enum.Parse(GameType("BuildingType"), type));
		SetField(indicator, "_buildingSlot", slot);
		var panel = Child(go, name + "Marker");
		SetField(indicator, "_mainPanel", panel);
		var icon = Child(panel, name + "Icon", typeof(Image), GameType("ScalePulse"));
		SetField(indicator, "_iconImage", icon.GetComponent<Image>());
		SetField(indicator, "_scalePulse", icon.GetComponent(GameType("ScalePulse")));
		foreach (var state in states)
		{
			string[] parts = state.Split(':');
			Label(panel, "Indicator" + parts[0], "{loc:" + parts[1] + "}");
		}
	}

	// ------------------------------------------------------
	// Reward flocks: the main canvas and the camera that shows it (for rewards that start in the
	// town), and for cash and gold caps an icon that flies to its counter in the info panel.
	static void BuildFlocks()
	{
		var uiCamera = Root("UI Camera", typeof(Camera));
		var camera = uiCamera.GetComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 960f;
		uiCamera.transform.position = new Vector3(0f, 0f, -100f);
		var canvas = Canvas.GetComponent<Canvas>();
		SetField(canvas, "_renderMode", RenderMode.ScreenSpaceCamera);
		SetField(canvas, "_worldCamera", camera);
		Glue(Canvas, "Canvas", "MAIN_CANVAS");

		var panel = s_screenObjects["SCREEN_MAIN"].transform.Find("MainInfoPanel");
		FlockItem("STAT_CASH", panel.Find("Cash").gameObject, 100f);
		FlockItem("STAT_GOLD_CAPS", panel.Find("GoldCaps").gameObject, 1f);
	}

	static void FlockItem(string statId, GameObject target, float valuePerItem)
	{
		Glue(target, "RectTransform", statId + "_FLOCK_TARGET");
		var item = Root(statId + "_FlockItem", GameType("FlockPrefab"));
		var flock = item.GetComponent(GameType("FlockPrefab"));
		SetField(flock, "_itemToValueRatio", valuePerItem);
		SetField(flock, "_spread", 100f);
		SetField(flock, "_maxSpeed", 4000f);
		SetField(flock, "_acceleration", 4000f);
		Glue(item, "FlockPrefab", statId + "_FLOCK_PREFAB");
	}

	// ------------------------------------------------------
	// The random customers' parts: blank sprites in the two character atlases, named by the
	// category they belong to ("<Gender>-<part>").
	static void CharacterArt()
	{
		string[][] atlases =
		{
			new[] { "Male-body-1", "Male-body-2", "Male-hair-1", "Male-hair-2" },
			new[] { "Male-hair-3", "Any-hat-1", "Any-hat-2" },
		};
		for (int i = 0; i < atlases.Length; i++)
		{
			foreach (var name in atlases[i])
			{
				var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				EngineHost.AddResource("Sprites/characters-random-" + (i + 1) + "/" + name, sprite);
			}
		}
	}

	// A customer's portrait for list rows: a preset (the barman) or the parts of a random one.
	static Component CharacterPortrait(GameObject parent, string name)
	{
		var go = Child(parent, name, GameType("CharacterRenderer"));
		var renderer = go.GetComponent(GameType("CharacterRenderer"));
		var presets = Child(go, "Presets");
		Child(presets, "Barman", typeof(Image));
		SetField(renderer, "_presetRoot", presets.transform);
		var custom = Child(go, "Custom");
		foreach (var gender in new[] { "Male", "Any" })
		{
			var parts = Child(custom, gender);
			foreach (var part in gender == "Male" ? new[] { "body", "hair" } : new[] { "hat" })
			{
				Child(parts, part, typeof(Image));
			}
		}
		SetField(renderer, "_customRoot", custom.transform);
		return renderer;
	}
}
