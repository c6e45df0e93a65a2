// The main scene's bottling and warehouse part: the ready brews dragged onto the bottler, the
// bottling, batch-complete, warehouse, fire-sale, pub and cash-converter screens, and the flight
// of the bottles to the warehouse.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildBottling(GameObject managers)
	{
		// The recipe cards' optional parts that the scene leaves out stay empty, as the game checks them.
		s_leaveEmpty.Add("RecipeListItem._tweakList");
		s_leaveEmpty.Add("RecipeListItem._researchCostDecrementer");
		// The ready brews over the town; each is dragged onto the bottler to bottle it.
		var main = s_screenObjects["SCREEN_MAIN"];
		var readyBrew = Template("ReadyBrew", GameType("BrewhouseListItem"));
		readyBrew.AddComponent<Image>();
		readyBrew.AddComponent(GameType("DraggableItem"));
		var readyRecipe = RecipeCard(readyBrew, "ReadyBrewRecipe", "");
		Set(readyBrew, "BrewhouseListItem", "_recipeListItem", readyRecipe);
		var readyList = Child(main, "ReadyBrews", GameType("BrewhouseList"));
		Set(readyList, "BrewhouseList", "_filter", Enum.Parse(GameType("BrewhouseFilter"), "Ready"));
		BotList(readyList, "BrewhouseList", readyBrew, "BrewhouseListItem");
		((RectTransform)readyList.transform).anchoredPosition = new Vector2(0f, -700f);
		var dropZone = Child(main, "BottlerDropZone", GameType("DragReceiver"));
		((RectTransform)dropZone.transform).anchoredPosition = new Vector2(0f, 300f);
		var dropped = (UnityEventBase)Activator.CreateInstance(GameType("DraggedItemDropEvent"));
		EngineHost.AddPersistentCall(dropped, managers.GetComponent(GameType("BottlerManager")), "OnBrewhouseDropped");
		Set(dropZone, "DragReceiver", "_onItemDropped", dropped);

		// The bottling screen: the bottle button (a push button inside), the bottler's upgrades and
		// the batch's progress.
		var bottling = s_screenObjects["SCREEN_BOTTLER"];
		RecipeCard(bottling, "BottlingRecipe", "RECIPE_BOTTLING");
		Label(bottling, "BatchSize", "{t:UNIT_BOTTLES:BOTTLER_BATCH_SIZE}");
		Label(bottling, "LitresLeft", "{t:UNIT_LITRES:BOTTLER_LITRES_REMAINING}");
		Label(bottling, "Progress", "{t:UNIT_PERCENT:BOTTLER_PROGRESS}");
		Label(bottling, "BottlesPerSecond", "{t:UNIT_NULL:BOTTLES_PER_SECOND}");
		Label(bottling, "WarehouseStock", "{t:UNIT_BOTTLES:WAREHOUSE_STOCK_COUNT}");
		Label(bottling, "WarehouseFull", "{t:BOTTLER_WAREHOUSE_FULL}");
		var bottleButton = Child(bottling, "BottleButton", GameType("BottlerButton"));
		Child(bottleButton, "BottlePushButton", typeof(Button), GameType("PushButton"));
		Glue(bottleButton, "RectTransform", "BOTTLER_BOTTLE_BUTTON");
		Glue(Child(bottleButton, "BottleFlockStart"), "RectTransform", "BOTTLE_FLOCK_START");
		Glue(Child(bottling, "BottleUpgrades", typeof(Button), GameType("ShowBottlerScreen")), "RectTransform", "BOTTLER_BOTTLE_UPGRADES");

		// The bottles fly from the bottle button to the warehouse, one icon a bottle.
		var warehouseIcon = Child(Canvas, "WarehouseIcon");
		((RectTransform)warehouseIcon.transform).anchoredPosition = new Vector2(400f, 800f);
		Glue(warehouseIcon, "RectTransform", "STAT_BOTTLES_PRODUCED_FLOCK_TARGET");
		var bottleFlock = Root("BottleFlockItem", GameType("FlockPrefab"));
		var flockPrefab = bottleFlock.GetComponent(GameType("FlockPrefab"));
		SetField(flockPrefab, "_itemToValueRatio", 1f);
		SetField(flockPrefab, "_spread", 100f);
		SetField(flockPrefab, "_maxSpeed", 4000f);
		SetField(flockPrefab, "_acceleration", 4000f);
		Glue(bottleFlock, "FlockPrefab", "STAT_BOTTLES_PRODUCED_FLOCK_PREFAB");

		// The bottler in the town: each bottler building's belt (a path the bottles ride, capped half
		// way) and animation clips; the bottles on the belt and the brew thrown to the bottler.
		foreach (var row in CSVTools.ParseCSV(Data("buildings.csv").text, new List<Dictionary<string, string>>()))
		{
			var bottler = row["type"] == "BLD_BOTTLER" ? Resources.Load<GameObject>(row["prefabPath"]) : null;
			if (bottler == null)
			{
				continue;
			}
			var info = bottler.AddComponent(GameType("BottlerInfo"));
			var animation = bottler.AddComponent<Animation>();
			foreach (var clip in new[] { "doNothing", "bottles", "machine", "laser", "boxing", "loading" })
			{
				animation.AddClip(new AnimationClip(), clip);
			}
			SetField(info, "bottlerAnimation", animation);
			var belt = new GameObject("Belt");
			belt.transform.SetParent(bottler.transform, false);
			SetField(belt.AddComponent(GameType("MotionPath")), "_points", new[] { new Vector3(-2f, 1f, 0f), new Vector3(2f, 1f, 0f) });
			var path = Activator.CreateInstance(GameType("BottlerInfo+PathInfo"));
			SetField(path, "path", belt.GetComponent(GameType("MotionPath")));
			SetField(path, "normalisedPosForCapping", 0.5f);
			var paths = (IList)info.GetType().GetField("bottlePaths").GetValue(info);
			paths.Add(path);
		}
		TownField("bottlePrefab", BotBottle("TownBottle", "BottleObject"));
		var projectile = BotBottle("BottlerProjectile", "ProjectileObject");
		new GameObject("inner").transform.SetParent(projectile.transform, false);
		TownField("bottlerProjectilePrefab", projectile);

		// The batch complete: the recipe bottled and the batches counted.
		RecipeCard(s_screenObjects["SCREEN_BATCH_COMPLETE"], "BatchRecipe", "RECIPE_LAST_BOTTLED");
		StatLabel(s_screenObjects["SCREEN_BATCH_COMPLETE"], "BatchesBrewed", "LIFETIME.STAT_BATCHES_BREWED");

		// The warehouse: capacity and stock, one card a recipe with its stock, the fire sale.
		var warehouse = s_screenObjects["SCREEN_WAREHOUSE"];
		Label(warehouse, "Capacity", "{t:UNIT_BOTTLES:WAREHOUSE_CAPACITY}");
		Label(warehouse, "Stock", "{t:UNIT_BOTTLES:WAREHOUSE_STOCK_COUNT}");
		Label(warehouse, "Usage", "{t:UNIT_PERCENT:WAREHOUSE_USAGE}");
		Label(warehouse, "FireSaleValue", "{t:WAREHOUSE_FIRE_SALE_RATIO_TEXT}");
		RecipeCard(warehouse, "SelectedRecipe", "WAREHOUSE_RECIPE");
		Label(warehouse, "SelectedStock", "{t:UNIT_BOTTLES:WAREHOUSE_RECIPE_STOCK}");
		Label(warehouse, "SelectedFireSalePrice", "{t:UNIT_CASH:RECIPE_FIRE_SALE_PRICE}");
		var grid = Child(warehouse, "RecipeGrid", typeof(ScrollRect), GameType("ScrollRectGridSnap"), GameType("PrototypeList"));
		var content = Child(grid, "Content", typeof(GridLayoutGroup));
		SetField(grid.GetComponent<ScrollRect>(), "_content", content.transform);
		var card = Template("StockCard", GameType("PrototypeListItem"));
		var cardRecipe = RecipeCard(card, "CardRecipe", "");
		SetField(cardRecipe, "_stockLabel", Text(card, "CardStock"));
		SetField(cardRecipe, "_useStockUnits", true);
		Set(card, "PrototypeListItem", "_defaultRecipeListItem", cardRecipe);
		BotList(grid, "PrototypeList", card, "PrototypeListItem");
		Press(warehouse, "FireSaleButton", warehouse.GetComponent(GameType("WarehouseScreen")), "ShowFireSaleScreen");
		Child(warehouse, "WarehouseUpgrades", typeof(Button), GameType("ShowWarehouseScreen"));

		// The fire sale: the share of stock to sell, the price, and the flames that sell it.
		var fireSale = s_screenObjects["SCREEN_FIRE_SALE"];
		var panel = Child(fireSale, "FireSalePanel");
		Child(panel, "Poster", typeof(RawImage));
		Label(panel, "Discount", "{t:FIRE_SALE_DISCOUNT}");
		Label(panel, "SharePercent", "{t:UNIT_PERCENT:FIRE_SALE_STOCK_PERCENT}");
		Label(panel, "ShareStock", "{t:UNIT_BOTTLES:FIRE_SALE_STOCK}");
		Label(panel, "Reward", "{t:UNIT_CASH:FIRE_SALE_REWARD}");
		Press(panel, "LessStock", fireSale.GetComponent(GameType("FireSaleScreen")), "DecreaseStockPercent");
		Press(panel, "MoreStock", fireSale.GetComponent(GameType("FireSaleScreen")), "IncreaseStockPercent");
		Press(panel, "StartFireSale", fireSale.GetComponent(GameType("FireSaleScreen")), "StartFireSale");
		var flames = Child(fireSale, "Flames", typeof(Image), GameType("AnimatedImage"), GameType("FireSaleFlames"));
		flames.SetActive(false);
		Set(flames, "FireSaleFlames", "_panelToHide", panel);
		Set(flames, "FireSaleFlames", "_obscuredDelay", 0.3f);
		Set(flames, "AnimatedImage", "_loop", false);
		for (int i = 0; i < 10; i++)
		{
			var frame = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			frame.name = "flame0" + i;
			EngineHost.AddResource("Sprites/" + frame.name, frame);
			if (i == 0)
			{
				flames.GetComponent<Image>().sprite = frame;
			}
		}

		// The pub's progress to its next level.
		var seller = s_screenObjects["SCREEN_SELLER"];
		Label(seller, "PubBottlesSold", "{t:UNIT_BOTTLES:PUB_BOTTLES_SOLD}");
		Label(seller, "PubNextLevelAt", "{t:UNIT_BOTTLES:PUB_NEXT_UPGRADE_TARGET}");
		Label(seller, "PubProgress", "{t:UNIT_PERCENT:PUB_PROGRESS}");
		Label(seller, "PubUpgradeAvailable", "{t:PUB_UPGRADE_AVAILABLE}");

		// The cash converter: one offer a row, bought with gold caps.
		var converter = Child(Canvas.transform.Find("OffScreen").gameObject, "SCREEN_CASH_CONVERTER", typeof(Screen));
		Stretch(converter);
		SetField(converter.GetComponent<Screen>(), "_id", "SCREEN_CASH_CONVERTER");
		var offer = Template("CashOffer", GameType("CashConverterListItem"));
		Set(offer, "CashConverterListItem", "_cashLabel", Text(offer, "OfferCash"));
		var buy = Child(offer, "BuyCash", typeof(Button), GameType("StatDecrementer"));
		var decrementer = buy.GetComponent(GameType("StatDecrementer"));
		SetField(decrementer, "_costLabel", Text(buy, "OfferCost"));
		SetField(decrementer, "_stat", Activator.CreateInstance(GameType("StatValue"), "STAT_GOLD_CAPS"));
		SetField(decrementer, "_scope", Enum.Parse(GameType("StatScope"), "Lifetime"));
		SetField(decrementer, "_useTransient", false);
		SetField(decrementer, "_testOnly", true);
		var bought = new UnityEvent();
		EngineHost.AddPersistentCall(bought, offer.GetComponent(GameType("CashConverterListItem")), "BuyCash");
		SetField(decrementer, "onSuccess", bought);
		Set(offer, "CashConverterListItem", "_costStatDecrementer", decrementer);
		var offers = Child(converter, "Offers", GameType("CashConverterList"));
		BotList(offers, "CashConverterList", offer, "CashConverterListItem");
	}

	// A drawn bottle (an asset) in the town.
	static GameObject BotBottle(string name, string type)
	{
		var go = new GameObject(name);
		EngineHost.MakeAsset(go);
		go.AddComponent(GameType(type));
		DrawnBottle(go, "");
		return go;
	}

	// A list's content and item template.
	static void BotList(GameObject list, string listType, GameObject template, string itemType)
	{
		var content = list.transform.Find("Content");
		Set(list, listType, "_listContent", content != null ? content : Child(list, "Content").transform);
		Set(list, listType, "_itemPrefab", template.GetComponent(GameType(itemType)));
	}
}
