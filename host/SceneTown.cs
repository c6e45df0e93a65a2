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
		BuildTownObjects(managers);
		BuildIndicators(managers);
		BuildFlocks();
		TownCharacterArt();
		// The customers' portraits on the order and shipment rows.
		foreach (var row in Canvas.GetComponentsInChildren<Component>(true))
		{
			var field = row.GetType().GetField("_characterRenderer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			if (field != null && field.GetValue(row) == null)
			{
				field.SetValue(row, CharacterPortrait(row.gameObject, "Customer"));
			}
		}
	}

	// A spend button whose cost label shows the cost its owner sets.
	static Component TownSpend(GameObject parent, string name, Component target, string method)
	{
		var spend = Spend(parent, name, target, method);
		SetField(spend, "_useTransient", false);
		SetField(spend, "_costLabel", Text(spend.gameObject, name + "Cost"));
		return spend;
	}

	static void TownList(GameObject parent, string name, string type, Component itemPrefab)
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
		Set(screen, "BuildingUpgradeScreen", "_titleLabel", Text(screen, "Title"));
		TownList(screen, "Buildings", "BuildingList", BuildingRow("BuildingRow", true));
		Set(screen, "BuildingUpgradeScreen", "_buildingList", screen.transform.Find("Buildings").GetComponent(GameType("BuildingList")));

		var ceremony = s_screenObjects["SCREEN_BUILDING_PURCHASED"];
		Set(ceremony, "BuildingPurchasedScreen", "_statValueLabel", Text(ceremony, "NewValue"));
		Set(ceremony, "BuildingPurchasedScreen", "_statUnitLabel", Text(ceremony, "NewValueUnit"));
	}

	// A building's row: its name, value and, unless it is the current one, its price.
	static Component BuildingRow(string name, bool template)
	{
		Component row;
		GameObject go;
		if (template)
		{
			go = Template(name, GameType("BuildingListItem"));
			row = go.GetComponent(GameType("BuildingListItem"));
		}
		else
		{
			go = Child(Canvas, name, GameType("BuildingListItem"));
			row = go.GetComponent(GameType("BuildingListItem"));
		}
		SetField(row, "_nameLabel", Text(go, name + "Name"));
		SetField(row, "_statsLabel", Text(go, name + "Value"));
		SetField(row, "_dependenciesLabel", Text(go, name + "Requires"));
		if (template)
		{
			SetField(row, "_isCurrentObject", Label(go, name + "Current", "{loc:MENU_CURRENT}"));
			SetField(row, "_costStatDecrementer", TownSpend(go, "BuyBuilding", row, "PurchaseBuilding"));
		}
		return row;
	}

	// A building slot row, bound to slot 0 of its type: the building, the count of upgrades the
	// cash covers, the button to its upgrade screen and, in debug mode, the free upgrade.
	static void SlotRow(GameObject screen, string name, string type)
	{
		var go = Child(screen, name + "Building", GameType("BuildingInstanceListItem"));
		var item = go.GetComponent(GameType("BuildingInstanceListItem"));
		SetField(item, "_initStandalone", true);
		SetField(item, "_buildingType", Enum.Parse(GameType("BuildingType"), type));
		var building = BuildingRow(name + "Current", false);
		building.transform.SetParent(go.transform, false);
		SetField(item, "_buildingListItem", building);
		SetField(item, "_titleLabel", Text(go, name + "BuildingTitle"));
		var upgrades = Press(go, name + "Upgrades", item, "ShowBuildingUpgradeScreen");
		SetField(item, "_upgradeLabel", Text(upgrades, name + "UpgradesLabel"));
		var badge = Child(go, name + "UpgradesAvailable");
		SetField(item, "_upgradesAvailableObject", badge);
		SetField(item, "_upgradesAvailableLabel", Text(badge, name + "UpgradesCount"));
		Press(ShowWhen(go, name + "Debug", "DEBUG_MODE", true), name + "FreeUpgrade", item, "UpgradeToNextBuilding");
	}

	// An upgrade's row: its name, effect, level and progress, and the button that buys a level.
	static Component UpgradeRow(string name)
	{
		Component row;
		var go = Template(name + "Row", GameType("UpgradeListItem"));
		row = go.GetComponent(GameType("UpgradeListItem"));
		SetField(row, "_nameLabel", Text(go, name + "Name"));
		SetField(row, "_descriptionLabel", Text(go, name + "Description"));
		SetField(row, "_levelLabel", Text(go, name + "Level"));
		SetField(row, "_valueLabel", Text(go, name + "Value"));
		SetField(row, "_progressSlider", Child(go, name + "Progress", typeof(Slider)).GetComponent<Slider>());
		var active = Child(go, name + "Active");
		SetField(row, "_activeObject", active);
		SetField(row, "_completedObject", Label(go, name + "Completed", "{loc:MENU_COMPLETE}"));
		SetField(row, "_costStatDecrementer", TownSpend(active, "Buy" + name, row, "IncrementLevel"));
		return row;
	}

	// ------------------------------------------------------
	// The upgrades screen lists the current tier's upgrades, shows the tier's progress and the pub
	// it unlocks, and completes the tier once its upgrades are all bought.
	static void BuildUpgradeScreen()
	{
		var screen = s_screenObjects["SCREEN_UPGRADES"];
		TownList(screen, "Upgrades", "UpgradeList", UpgradeRow("Upgrade"));
		var list = screen.transform.Find("Upgrades").GetComponent(GameType("UpgradeList"));
		var title = Template("TierTitle", typeof(TMPro.TextMeshProUGUI));
		SetField(list, "_tierTitlePrefab", title.AddComponent(GameType("MarkupText")));
		Set(screen, "UpgradeScreen", "_upgradeList", list);
		// The upgrades bought with gold caps, of every tier.
		TownList(screen, "CapsUpgrades", "UpgradeList", UpgradeRow("CapsUpgrade"));
		SetField(screen.transform.Find("CapsUpgrades").GetComponent(GameType("UpgradeList")), "_statFilter", "STAT_GOLD_CAPS");

		Text(screen, "Tier", "{t:UNIT_TIER:UPGRADE_TIER}");
		Text(screen, "TierProgress", "{t:UNIT_PERCENT:UPGRADE_TIER_PROGRESS}");
		Text(screen, "TierMessage", "{t:UPGRADE_TIER_MESSAGE}");
		var pub = BuildingRow("TierPub", false);
		pub.transform.SetParent(screen.transform, false);
		SetField(pub, "_transientId", "UPGRADE_TIER_BUILDING");
		var complete = Child(screen, "TierComplete", GameType("TransientVisibility"));
		var visibility = complete.GetComponent(GameType("TransientVisibility"));
		SetField(visibility, "id", "UPGRADE_TIER_PROGRESS");
		SetField(visibility, "target", 1f);
		SetField(visibility, "criteria", Enum.Parse(GameType("TransientVisibility+Criteria"), "ShowWhenGTEq"));
		SetField(visibility, "_mode", Enum.Parse(GameType("VisibilityMode"), "ChildGameObjectActive"));
		Text(Press(complete, "CompleteTier", screen.GetComponent(GameType("UpgradeScreen")), "IncrementCurrentTier"), "CompleteTierLabel", "{loc:MENU_COMPLETE}");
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

	static GameObject TownObj(GameObject parent, string name, params Type[] components)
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
	static Transform TownTargets(GameObject parent, string name, int n)
	{
		var go = TownObj(parent, name);
		for (int i = 0; i < n; i++)
		{
			TownObj(go, name + i).transform.localPosition = new Vector3(i * 10f - 20f, 0f, 0f);
		}
		return go.transform;
	}

	// A prefab whose first child is its model, and the model's first child its drawn body.
	static GameObject TownPrefab(string name, params Type[] components)
	{
		var go = TownObj(null, name);
		EngineHost.MakeAsset(go);
		TownObj(TownObj(go, "model"), "body", typeof(MeshRenderer));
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
		var camera = TownObj(town, "Town Camera", typeof(Camera), GameType("TownCamera"), typeof(UnityStandardAssets.ImageEffects.BlurOptimized));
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
		var particles = TownObj(TownObj(town, "Objects"), "Particles");
		foreach (var reveal in new[] { "Bottler", "Research", "Distribution", "Warehouse", "Pub", "Boat", "Vehicle" })
		{
			TownObj(particles, reveal + "Reveal").SetActive(false);
		}
		for (int i = 1; i <= BrewhousePlots; i++)
		{
			TownObj(particles, "Brewhouse" + i + "Reveal").SetActive(false);
		}
		TownField("particlesHolder", particles.transform);

		var buildings = TownObj(town, "Buildings");
		var plots = new Transform[BrewhousePlots];
		for (int i = 0; i < BrewhousePlots; i++)
		{
			plots[i] = TownObj(buildings, "Plot" + (i + 1)).transform;
			plots[i].localPosition = new Vector3(i * 15f - 20f, 0f, 20f);
		}
		TownField("brewhouseHolders", plots);
		foreach (var holder in new[] { "research", "bottler", "distribution", "warehouse", "pub", "boat" })
		{
			TownField(holder + "Holder", TownObj(buildings, holder).transform);
		}
		TownField("bottlesHolder", TownObj(town, "Bottles").transform);
		TownField("sportsFieldHolder", TownObj(town, "SportsField").transform);

		var people = TownObj(town, "People");
		TownField("pubCharactersHolder", TownObj(people, "PubCharacters").transform);
		TownField("offScreenCharacterTargetsHolder", TownTargets(people, "OffScreenTargets", 4));
		TownField("brewhouseCharacterTargets", TownTargets(people, "BrewhouseTargets", BrewhousePlots));
		TownField("plotCharacterTargets", new[] { TownTargets(people, "PlotTargets", 1).GetChild(0) });

		var roads = TownObj(town, "Roads");
		TownField("distributionVehiclesHolder", TownObj(roads, "DistributionVehicles").transform);
		TownField("randomVehiclesHolder", TownObj(roads, "RandomVehicles").transform);
		TownField("offScreenVehicleTargetsHolder", TownTargets(roads, "OffScreenTargets", 4));
		foreach (var target in new[] { "bottler", "warehouse", "tunnel", "southWestTown" })
		{
			TownField(target + "VehicleTarget", TownObj(roads, target + "Target").transform);
		}
		TownField("brewhouseVehicleTargets", TownTargets(roads, "BrewhouseTargets", BrewhousePlots));
		TownField("plotVehicleTargets", new[] { TownTargets(roads, "PlotTargets", 1).GetChild(0) });
		TownField("distribtionParkingTargets", TownTargets(roads, "ParkingTargets", 3));
		TownField("distribtionPlotTargets", TownTargets(roads, "DistributionPlotTargets", 3));
		var van = TownObj(roads, "BottlerVan", typeof(UnityEngine.AI.NavMeshAgent), GameType("VehicleObject"));
		TownObj(van, "model");
		TownField("bottlerVehicle", van.transform);

		// The drone waits off screen until its event sends it into town.
		var drone = TownObj(town, "Drone", typeof(AudioSource), GameType("SoundControl3D"), GameType("DroneObject"));
		TownObj(TownObj(drone, "inner"), "Drone_Box");
		TownField("drone", drone.transform);
		TownField("droneBoxHolder", TownObj(town, "DroneBoxes").transform);

		var box = TownPrefab("DroneBox", GameType("DroneBoxObject"));
		TownObj(box, "box");
		TownObj(box, "DroneBoxSmokePuff");
		TownField("droneBoxPrefab", box);
		for (int i = 1; i <= 5; i++)
		{
			TownField("car" + i + "Prefab", TownPrefab("Car" + i, typeof(UnityEngine.AI.NavMeshAgent), GameType("VehicleObject")));
		}
		var limo = TownPrefab("Limo", typeof(UnityEngine.AI.NavMeshAgent), typeof(AudioSource), GameType("SoundControl3D"));
		TownObj(limo, "Stars");
		SetField(limo.GetComponent(GameType("SoundControl3D")), "audioStates", Array.CreateInstance(GameType("SoundControl3D+AudioState"), 0));
		SetField(limo.AddComponent(GameType("VehicleObject")), "isLimo", true);
		TownField("limoPrefab", limo);
		foreach (var gender in new[] { "male", "female" })
		{
			var character = TownPrefab(gender + "Character", typeof(UnityEngine.AI.NavMeshAgent), GameType("CharacterObject"));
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
				TownObj(prefab, "model");
				prefab.AddComponent(GameType("VehicleObject"));
				continue;
			}
			var building = prefab.AddComponent(GameType("BuildingObject"));
			SetField(building, "type", Enum.Parse(GameType("BuildingType"), type));
			SetField(building, "materials", new Material[0]);
			SetField(building, "garages", new GameObject[0]);
			TownObj(prefab, "zoom_pos");
			switch (type)
			{
				case "BLD_BREWHOUSE":
					prefab.AddComponent(GameType("BrewhouseModel"));
					TownObj(TownObj(prefab, "plot"), "vat");
					break;
				case "BLD_BOTTLER":
					TownObj(prefab, "projectile_pos");
					prefab.AddComponent(GameType("ShowBottlerScreen"));
					TownBottlerBelt(prefab);
					break;
				case "BLD_WAREHOUSE":
					prefab.AddComponent(GameType("ShowWarehouseScreen"));
					break;
				case "BLD_RESEARCH":
					TownTapOpens(prefab, "SCREEN_RESEARCH");
					break;
				case "BLD_DISTRIBUTOR":
					TownObj(TownObj(prefab, "plot"), "entrance_gate");
					TownTapOpens(prefab, "SCREEN_HEADQUARTERS");
					break;
				case "BLD_SELLER":
					TownObj(prefab, "character_target_pos");
					TownTapOpens(prefab, "SCREEN_SELLER");
					break;
			}
		}
	}

	// The bottler's belt: the animations its manager plays and the path the bottles ride.
	static void TownBottlerBelt(GameObject prefab)
	{
		var animation = prefab.AddComponent<Animation>();
		foreach (var clip in new[] { "doNothing", "bottles", "machine", "laser", "boxing", "loading" })
		{
			animation.AddClip(new AnimationClip(), clip);
		}
		var belt = TownObj(prefab, "belt", GameType("MotionPath")).GetComponent(GameType("MotionPath"));
		SetField(belt, "_points", new[] { Vector3.zero, new Vector3(6f, 0f, 0f) });
		var info = prefab.AddComponent(GameType("BottlerInfo"));
		SetField(info, "bottlerAnimation", animation);
		SetField(info, "bottlerLights", new List<Transform>());
		var path = Activator.CreateInstance(GameType("BottlerInfo+PathInfo"));
		SetField(path, "path", belt);
		SetField(path, "normalisedPosForCapping", 0.5f);
		var paths = (System.Collections.IList)info.GetType().GetField("bottlePaths").GetValue(info);
		paths.Add(path);
	}

	static void TownTapOpens(GameObject prefab, string screenId)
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
			TownIndicator(plot, "Plot" + (i + 1), "BLD_BREWHOUSE", i, brewhouse);
		}
		TownIndicator(world, "Research", "BLD_RESEARCH", 0, new[] { "Researching:INDICATOR_RESEARCHING", "Researched:INDICATOR_RESEARCH_DONE" });
		TownIndicator(world, "Warehouse", "BLD_WAREHOUSE", 0, new[] { "Full:INDICATOR_WAREHOUSE_FULL" });
		TownIndicator(world, "Headquarters", "BLD_DISTRIBUTOR", 0, new[] { "Orders:INDICATOR_ORDERS" });
	}

	static void TownIndicator(GameObject parent, string name, string type, int slot, string[] states)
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
		TownFlockItem("STAT_CASH", panel.Find("Cash").gameObject, 100f);
		TownFlockItem("STAT_GOLD_CAPS", panel.Find("GoldCaps").gameObject, 1f);
	}

	static void TownFlockItem(string statId, GameObject target, float valuePerItem)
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
	static void TownCharacterArt()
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
