// The main scene's production part: the brewhouse, plot, skip-time, research, recipe and hops
// screens with their lists, item templates, buttons and labels.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildProduction(GameObject managers)
	{
		BuildBrewhouseScreens();
		BuildSkipTimeScreen();
	}

	// ------------------------------------------------------
	// A brewhouse: its state, progress and time left, the recipes to brew while it is empty, and
	// emptying it or skipping the brew while it is full.
	static void BuildBrewhouseScreens()
	{
		var screen = s_screenObjects["SCREEN_BREWHOUSE"];
		var brewhouseScreen = screen.GetComponent(GameType("BrewhouseScreen"));
		Label(ProdShowWhen(screen, "Brewing", "BREWHOUSE_STATE_BREWING", true), "StateBrewing", "{loc:MENU_BREWING}");
		Label(ProdShowWhen(screen, "Ready", "BREWHOUSE_STATE_READYFORBOTTLING", true), "StateReady", "{loc:MENU_READY}");
		var filled = ProdShowWhen(screen, "Filled", "BREWHOUSE_STATE_EMPTY", false);
		Label(filled, "BrewProgress", "{t:UNIT_PERCENT:BREWHOUSE_PROGRESS}");
		Label(filled, "BrewTimeRemaining", "{t:UNIT_RACETIME:BREWHOUSE_TIME_REMAINING}");
		ProdButton(filled, "EmptyBrewhouse", brewhouseScreen, "RemoveRecipe");
		ProdButton(filled, "SpeedUpBrewing", brewhouseScreen, "ShowSpeedUpScreen");
		var empty = ProdShowWhen(screen, "Empty", "BREWHOUSE_STATE_EMPTY", true);
		ProdRecipeList(empty, "BrewRecipes", "IsPrototypeCurrent, IsPurchased", "SelectForBrewing");

		// A plot for sale: its price, and the button that spends it.
		var forSale = s_screenObjects["SCREEN_BREWHOUSE_FOR_SALE"];
		var buy = ProdSpend(forSale, "BuyPlot", "STAT_CASH", "BREWHOUSE_PLOT_COST", forSale.GetComponent(GameType("BrewhouseForSaleScreen")), "PurchaseBrewhouse");
		SetField(buy, "_costLabel", Label(forSale, "PlotCost", "").GetComponent(GameType("MarkupText")));
	}

	// The offer to skip a countdown: all of it for caps, or a part for a watched video.
	static void BuildSkipTimeScreen()
	{
		var screen = s_screenObjects["SCREEN_SKIP_TIME"];
		var skip = screen.GetComponent(GameType("SkipTimeScreen"));
		SetField(skip, "_titleLabel", Label(screen, "SkipTitle", "").GetComponent(GameType("MarkupText")));
		SetField(skip, "_timeRemainingLabel", Label(screen, "SkipTimeRemaining", "").GetComponent(GameType("MarkupText")));
		var caps = ProdSpend(screen, "SkipWithCaps", "STAT_GOLD_CAPS", null, skip, "SkipWithCaps");
		SetField(caps, "_costLabel", Label(caps.gameObject, "SkipCapsCost", "").GetComponent(GameType("MarkupText")));
		SetField(skip, "_capsDecrementer", caps);
		var video = Child(screen, "SkipWithVideo", typeof(Button), GameType("RewardVideoButton"));
		var watched = new UnityEvent();
		EngineHost.AddPersistentCall(watched, skip, "SkipWithVideoAd");
		Set(video, "RewardVideoButton", "onWatchedVideo", watched);
		Set(video, "RewardVideoButton", "_tag", "skip_time");
	}

	// ------------------------------------------------------
	// A recipe list with its filter, and a card template whose buttons call the card's methods.
	static Component ProdRecipeList(GameObject parent, string name, string filter, params string[] buttons)
	{
		var card = ProdTemplate("RecipeCard", GameType("RecipeListItem"));
		var item = card.GetComponent(GameType("RecipeListItem"));
		SetField(item, "_nameLabel", ProdText(card, "RecipeName"));
		SetField(item, "_scoreLabel", ProdText(card, "RecipeScore"));
		SetField(item, "_levelLabel", ProdText(card, "RecipeLevel"));
		SetField(item, "_stockLabel", ProdText(card, "RecipeStock"));
		SetField(item, "_useStockUnits", true);
		SetField(item, "_profitLabel", ProdText(card, "RecipeProfit"));
		foreach (var method in buttons)
		{
			ProdButton(card, method, item, method);
		}
		var list = Child(parent, name, GameType("RecipeList"));
		var component = list.GetComponent(GameType("RecipeList"));
		SetField(component, "_filter", Enum.Parse(GameType("RecipeFilter"), filter));
		SetField(component, "_listContent", list.transform);
		SetField(component, "_itemPrefab", item);
		return component;
	}

	// A holder whose children show only while a Transient bool has the given value.
	static GameObject ProdShowWhen(GameObject parent, string name, string transientId, bool value)
	{
		var go = Child(parent, name, GameType("TransientVisibility_Bool"));
		var visibility = go.GetComponent(GameType("TransientVisibility_Bool"));
		SetField(visibility, "transientValue", Activator.CreateInstance(GameType("TransientBool"), transientId));
		SetField(visibility, "showWhenValueIs", value);
		SetField(visibility, "_mode", Enum.Parse(GameType("VisibilityMode"), "ChildGameObjectActive"));
		return go;
	}

	static GameObject ProdButton(GameObject parent, string name, Component target, string method, string argument = null)
	{
		var go = Child(parent, name, typeof(Button));
		EngineHost.AddPersistentCall(go.GetComponent<Button>().onClick, target, method, argument);
		return go;
	}

	// A button that takes a cost from a stat (the cost from a Transient float, or set by its owner)
	// and on success calls the target.
	static Component ProdSpend(GameObject parent, string name, string statId, string costTransientId, Component target, string method)
	{
		var go = Child(parent, name, typeof(Button), GameType("StatDecrementer"));
		var spend = go.GetComponent(GameType("StatDecrementer"));
		SetField(spend, "_stat", Activator.CreateInstance(GameType("StatValue"), statId));
		SetField(spend, "_scope", Enum.Parse(GameType("StatScope"), "Lifetime"));
		SetField(spend, "_amountTransient", Activator.CreateInstance(GameType("TransientFloat"), costTransientId ?? ""));
		var success = new UnityEvent();
		EngineHost.AddPersistentCall(success, target, method);
		SetField(spend, "onSuccess", success);
		return spend;
	}

	static Component ProdText(GameObject parent, string name)
	{
		return Label(parent, name, "").GetComponent(GameType("MarkupText"));
	}

	// A list item template: an asset, cloned by its list.
	static GameObject ProdTemplate(string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		EngineHost.MakeAsset(go);
		foreach (var t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}
}
