// The main scene's production part: the brewhouse, plot, skip-time, research, recipe and hops
// screens with their lists, item templates, buttons and labels.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildProduction(GameObject managers)
	{
		// The cards' optional parts that the scene leaves out stay empty, as the game checks them.
		foreach (var field in new[] { "RecipeListItem._researchCostDecrementer", "RecipeListItem._tweakList",
			"RecipeListItem._prototypeListItem", "RecipeListItem._bottleRenderer", "RecipeListItem._popupPanel",
			"PrototypeListItem._bottleRenderer", "PrototypeListItem._defaultRecipeListItem",
			"HopsListItem._modelParent", "HopsListItem._upgradeButton", "HopsListItem._challengeList" })
		{
			s_leaveEmpty.Add(field);
		}
		BuildBrewhouseScreens();
		BuildSkipTimeScreen();
		BuildResearchScreen();
		BuildResearchSetupScreens();
		BuildResearchResultScreens();
		BuildHopsScreens();
	}

	// ------------------------------------------------------
	// A brewhouse: its state, progress and time left, the recipes to brew while it is empty, and
	// emptying it or skipping the brew while it is full.
	static void BuildBrewhouseScreens()
	{
		var screen = s_screenObjects["SCREEN_BREWHOUSE"];
		var brewhouseScreen = screen.GetComponent(GameType("BrewhouseScreen"));
		Label(ShowWhen(screen, "Brewing", "BREWHOUSE_STATE_BREWING", true), "StateBrewing", "{loc:MENU_BREWING}");
		Label(ShowWhen(screen, "Ready", "BREWHOUSE_STATE_READYFORBOTTLING", true), "StateReady", "{loc:MENU_READY}");
		var filled = ShowWhen(screen, "Filled", "BREWHOUSE_STATE_EMPTY", false);
		Label(filled, "BrewProgress", "{t:UNIT_PERCENT:BREWHOUSE_PROGRESS}");
		Label(filled, "BrewTimeRemaining", "{t:UNIT_RACETIME:BREWHOUSE_TIME_REMAINING}");
		Press(filled, "EmptyBrewhouse", brewhouseScreen, "RemoveRecipe");
		Press(filled, "SpeedUpBrewing", brewhouseScreen, "ShowSpeedUpScreen");
		var empty = ShowWhen(screen, "Empty", "BREWHOUSE_STATE_EMPTY", true);
		ProdRecipeList(empty, "BrewRecipes", "IsPrototypeCurrent, IsPurchased", "SelectForBrewing");

		// The beers in stock; a card's popup lifts it out and shows its recipe's card buttons.
		var stocked = ProdRecipeList(screen, "StockedRecipes", "InStock", "ShowPopupPanel");
		var popup = Child(screen, "RecipePopup", GameType("PopupPanel"));
		SetField(stocked, "_popupPanel", popup.GetComponent(GameType("PopupPanel")));
		var popupCard = ProdCard(popup, "PopupRecipe", "POPUP_BEER_RECIPE");
		SetField(popupCard, "_stockLabel", Text(popupCard.gameObject, "PopupRecipeStock"));
		SetField(popupCard, "_fireSalePriceLabel", Text(popupCard.gameObject, "PopupRecipeFireSalePrice"));
		SetField(popupCard, "_popupPanel", popup.GetComponent(GameType("PopupPanel")));
		foreach (var method in new[] { "DumpFromWarehouse", "ShowShareScreen", "ShowBottleDesignScreen", "CopyCustomisationToClipboard" })
		{
			Press(popupCard.gameObject, method, popupCard, method);
		}

		// A plot for sale: its price, and the button that spends it.
		var forSale = s_screenObjects["SCREEN_BREWHOUSE_FOR_SALE"];
		var buy = ProdSpend(forSale, "BuyPlot", "STAT_CASH", "BREWHOUSE_PLOT_COST", forSale.GetComponent(GameType("BrewhouseForSaleScreen")), "PurchaseBrewhouse");
		SetField(buy, "_costLabel", Text(forSale, "PlotCost"));
	}

	// The offer to skip a countdown: all of it for caps (the watched video's button is the services
	// part's).
	static void BuildSkipTimeScreen()
	{
		var screen = s_screenObjects["SCREEN_SKIP_TIME"];
		var skip = screen.GetComponent(GameType("SkipTimeScreen"));
		SetField(skip, "_titleLabel", Text(screen, "SkipTitle"));
		SetField(skip, "_timeRemainingLabel", Text(screen, "SkipTimeRemaining"));
		var caps = ProdSpend(screen, "SkipWithCaps", "STAT_GOLD_CAPS", null, skip, "SkipWithCaps");
		SetField(caps, "_costLabel", Text(caps.gameObject, "SkipCapsCost"));
		SetField(skip, "_capsDecrementer", caps);
	}

	// ------------------------------------------------------
	// Research: the prototypes on a grid, the selected one with its purchase, the recipe it would
	// research, and the buttons for each research state.
	static void BuildResearchScreen()
	{
		var screen = s_screenObjects["SCREEN_RESEARCH"];
		var research = screen.GetComponent(GameType("ResearchScreen"));
		var card = Template("PrototypeCard", GameType("PrototypeListItem"));
		var cardItem = card.GetComponent(GameType("PrototypeListItem"));
		SetField(cardItem, "_nameLabel", Text(card, "PrototypeName"));
		var locked = Child(card, "Locked");
		SetField(cardItem, "_lockedObject", locked);
		SetField(cardItem, "_lockedCriteriaLabel", Text(locked, "PrototypeLocked"));
		var grid = ProdGrid(screen, "PrototypeGrid", GameType("PrototypeList"), cardItem);
		SetField(grid.GetComponent(GameType("PrototypeList")), "_showUnpurchased", true);
		SetField(research, "_prototypeGridSnap", grid.GetComponent(GameType("ScrollRectGridSnap")));
		SetField(research, "_prototypeList", grid.GetComponent(GameType("PrototypeList")));

		// The selected prototype: its details, and its purchase while it is unlocked and not bought.
		var selected = Child(screen, "SelectedPrototype", GameType("PrototypeListItem"));
		var prototype = selected.GetComponent(GameType("PrototypeListItem"));
		SetField(prototype, "_transientId", "RESEARCH_PROTOTYPE");
		SetField(prototype, "_nameLabel", Text(selected, "PrototypeName"));
		SetField(prototype, "_descLabel", Text(selected, "PrototypeDesc"));
		SetField(prototype, "_scoreLabel", Text(selected, "PrototypeScore"));
		SetField(prototype, "_timeToBrewLabel", Text(selected, "PrototypeBrewTime"));
		SetField(prototype, "_timeToResearchLabel", Text(selected, "PrototypeResearchTime"));
		var forSale = ShowWhen(ShowWhen(selected, "Unlocked", "RESEARCH_PROTOTYPE_UNLOCKED", true), "NotPurchased", "RESEARCH_PROTOTYPE_PURCHASED", false);
		var buy = ProdSpend(forSale, "BuyPrototype", "STAT_CASH", null, prototype, "Purchase");
		SetField(buy, "_costLabel", Text(buy.gameObject, "PrototypeCost"));
		SetField(prototype, "_purchaseStatDecrementer", buy);

		// The recipe to research, with its level's research cost; the press that starts the research
		// only tests the funds, as the research takes its cost when it starts.
		var recipe = ProdCard(screen, "ResearchRecipe", "RESEARCH_RECIPE");
		var idle = ShowWhen(ShowWhen(screen, "ResearchEmpty", "RESEARCH_STATE_EMPTY", true), "Purchased", "RESEARCH_PROTOTYPE_PURCHASED", true);
		var cost = Text(idle, "ResearchCost");
		Label(idle, "ResearchTime", "{t:RESEARCH_TIME_STRING}");
		var start = ProdSpend(idle, "StartResearch", "STAT_CASH", null, research, "StartResearch");
		SetField(start, "_useTransient", false);
		SetField(start, "_testOnly", true);
		SetField(start, "_costLabel", cost);
		SetField(recipe, "_researchCostDecrementer", start);
		var running = ShowWhen(screen, "Researching", "RESEARCH_STATE_RESEARCHING", true);
		Label(running, "ResearchProgress", "{t:UNIT_PERCENT:RESEARCH_PROGRESS}");
		Label(running, "ResearchTimeRemaining", "{t:RESEARCH_TIME_STRING}");
		Press(running, "CancelResearch", research, "CancelResearch");
		Press(running, "SpeedUpResearch", research, "ShowSpeedUpScreen");
		var done = ShowWhen(screen, "ResearchDone", "RESEARCH_STATE_READYFORDESIGN", true);
		Label(done, "ResearchReady", "{loc:MENU_READY}");
		Press(done, "ShowResearchComplete", research, "ShowCompleteScreen");
		Glue(Child(screen, "ResearchCompleteContainer"), "RectTransform", "RESEARCH_COMPLETE_CONTAINER");
	}

	// The tweak bubbles to pop with the tier points, then the boost dials to stop.
	static void BuildResearchSetupScreens()
	{
		var tweaks = s_screenObjects["SCREEN_RECIPE_TWEAKS"];
		Label(tweaks, "TierPoints", "{t:AVAILABLE_TIER_POINTS}");
		var panel = Child(tweaks, "Bubbles");
		Set(tweaks, "RecipeTweakScreen", "_bubblesPanel", panel);
		var bubble = Template("Tweak", GameType("RecipeTweakListItem"), typeof(CircleCollider2D), typeof(Rigidbody2D));
		var tweak = bubble.GetComponent(GameType("RecipeTweakListItem"));
		var background = Child(bubble, "TweakBubble", typeof(Image), typeof(Button));
		EngineHost.AddPersistentCall(background.GetComponent<Button>().onClick, tweak, "Activate");
		SetField(tweak, "_background", background.GetComponent<Image>());
		SetField(tweak, "_nameLabel", Text(background, "TweakName"));
		Child(bubble, "Pop", typeof(ParticleSystem)).SetActive(false);
		var list = Child(panel, "TweakList", GameType("RecipeTweakList"));
		Set(list, "RecipeTweakList", "_listContent", list.transform);
		Set(list, "RecipeTweakList", "_itemPrefab", tweak);
		Set(list, "RecipeTweakList", "_displayAllTweaks", true);

		var boost = s_screenObjects["SCREEN_RECIPE_BOOST"];
		var stage = Template("BoostStage", GameType("RecipeBoostStageListItem"));
		var stageItem = stage.GetComponent(GameType("RecipeBoostStageListItem"));
		SetField(stageItem, "_nameLabel", Text(stage, "BoostName"));
		SetField(stageItem, "_iconImage", Child(stage, "BoostIcon", typeof(Image)).GetComponent<Image>());
		var dial = Child(stage, "Dial", GameType("BoostDial"));
		SetField(dial.GetComponent(GameType("BoostDial")), "_hand", Child(dial, "Hand").transform);
		SetField(dial.GetComponent(GameType("BoostDial")), "_slider", Child(dial, "HandSlider", typeof(Slider)).GetComponent<Slider>());
		SetField(stageItem, "_boostDial", dial.GetComponent(GameType("BoostDial")));
		SetField(stageItem, "_button", Press(stage, "StopDial", stageItem, "StopBoostDial").GetComponent<Button>());
		var slow = ProdSpend(stage, "SlowDial", "STAT_GOLD_CAPS", null, stageItem, "SlowBoostDial");
		SetField(slow, "_costLabel", Text(slow.gameObject, "SlowDialCost"));
		SetField(stageItem, "_slowDialStatDecrementer", slow);
		var grid = ProdGrid(boost, "BoostGrid", GameType("RecipeBoostStageList"), stageItem);
		Set(boost, "RecipeBoostScreen", "_boostStageList", grid.GetComponent(GameType("RecipeBoostStageList")));
		Set(boost, "RecipeBoostScreen", "_boostListGridSnap", grid.GetComponent(GameType("ScrollRectGridSnap")));
	}

	// The boost result and its confirmation, the research-complete overlay, the upgraded recipes
	// and the naming of a recipe.
	static void BuildResearchResultScreens()
	{
		var boosted = s_screenObjects["SCREEN_RECIPE_BOOSTED"];
		Label(boosted, "BoostTitle", "{t:RESEARCH_FINISHED_TITLE}");
		Label(boosted, "BoostMessage", "{t:RESEARCH_FINISHED_MSG}");
		Label(boosted, "BoostOldScore", "{t:RESEARCH_FINISHED_OLD_SCORE}");
		Label(boosted, "BoostNewScore", "{t:RESEARCH_FINISHED_NEW_SCORE}");
		var confirm = Press(boosted, "ConfirmRecipe", boosted.GetComponent(GameType("RecipeBoostedScreen")), "ConfirmRecipe");
		Label(confirm, "ConfirmRecipeLabel", "{t:RESEARCH_FINISHED_BTN}");

		var complete = s_screenObjects["SCREEN_RESEARCH_COMPLETE"];
		var completeScreen = complete.GetComponent(GameType("ResearchCompleteScreen"));
		Label(complete, "PrevRecipeScore", "{t:PREV_RECIPE_SCORE}");
		Label(complete, "NewRecipeScore", "{t:NEW_RECIPE_SCORE}");
		Press(complete, "ConfirmResearch", completeScreen, "Confirm");
		Press(complete, "DesignBottle", completeScreen, "DesignBottle");
		var bubble = Template("Bubble", typeof(Image), GameType("BubbleMovement"));
		SetField(completeScreen, "_bubblePrefab", bubble.GetComponent<Image>());

		var upgraded = s_screenObjects["SCREEN_RECIPE_UPGRADED"];
		Label(upgraded, "RangeScore", "{t:RECIPE_UPGRADED_SCORE}");
		ProdRecipeList(upgraded, "UpgradedRecipes", "0");

		var design = s_screenObjects["SCREEN_RECIPE_DESIGN"];
		var input = Child(design, "RecipeNameInput", typeof(TMP_InputField), GameType("RecipeNameEdit"));
		Set(design, "RecipeDesignScreen", "_nameInput", input.GetComponent<TMP_InputField>());
		Set(input, "RecipeNameEdit", "_inputField", input.GetComponent<TMP_InputField>());
		Set(input, "RecipeNameEdit", "_confirmButton", Press(design, "ConfirmName", input.GetComponent(GameType("RecipeNameEdit")), "ConfirmInput").GetComponent<Button>());
	}

	// ------------------------------------------------------
	// Hops: each on a grid with its value, its challenge's goals and the upgrade button; every
	// challenge with its state and its cancel and stop buttons; the upgraded hops.
	static void BuildHopsScreens()
	{
		var screen = s_screenObjects["SCREEN_HOPS"];
		var card = Template("HopsCard", GameType("HopsListItem"));
		var hops = card.GetComponent(GameType("HopsListItem"));
		SetField(hops, "_nameLabel", Text(card, "HopsName"));
		SetField(hops, "_descLabel", Text(card, "HopsDesc"));
		SetField(hops, "_valueLabel", Text(card, "HopsValue"));
		SetField(hops, "_challengeList", ProdGoals(card, "HopsGoals"));
		var upgrade = Child(Child(card, "UpgradeHops", typeof(Button)), "UpgradeHopsPush", GameType("PushButton"));
		Set(upgrade, "PushButton", "_label", Text(upgrade, "UpgradeHopsLabel"));
		SetField(hops, "_upgradeButton", upgrade.GetComponent(GameType("PushButton")));
		ProdGrid(screen, "HopsGrid", GameType("HopsList"), hops);
		Label(screen, "HopsUpgradeDesc", "{t:HOPS_UPGRADE_DESC}");

		var row = Template("ChallengeRow", GameType("ChallengeListItem"));
		var challenge = row.GetComponent(GameType("ChallengeListItem"));
		SetField(challenge, "_nameLabel", Text(row, "ChallengeName"));
		SetField(challenge, "_challengeItemList", ProdGoals(row, "ChallengeGoals"));
		var inProgress = Child(row, "ChallengeInProgress");
		Label(inProgress, "ChallengeInProgressLabel", "{loc:MENU_IN_PROGRESS}");
		SetField(challenge, "_inProgressObject", inProgress);
		var complete = Child(row, "ChallengeComplete");
		Label(complete, "ChallengeCompleteLabel", "{loc:MENU_COMPLETE}");
		SetField(challenge, "_completedObject", complete);
		Press(row, "CancelChallenge", challenge, "CancelChallenge");
		Press(row, "StopChallenge", challenge, "StopChallenge");
		var list = Child(screen, "Challenges", GameType("ChallengeList"));
		Set(list, "ChallengeList", "_listContent", list.transform);
		Set(list, "ChallengeList", "_itemPrefab", challenge);

		var upgraded = s_screenObjects["SCREEN_HOPS_UPGRADED"];
		var active = Child(upgraded, "ActiveHops", GameType("HopsListItem"));
		Set(active, "HopsListItem", "_transientId", "HOPS_ACTIVE");
		Set(active, "HopsListItem", "_nameLabel", Text(active, "ActiveHopsName"));
		Set(active, "HopsListItem", "_valueLabel", Text(active, "ActiveHopsValue"));
	}

	// A challenge's goals: each with what to do, how much is left, and a mark once done.
	static Component ProdGoals(GameObject parent, string name)
	{
		var row = Template("Goal", GameType("ChallengeItemListItem"));
		var goal = row.GetComponent(GameType("ChallengeItemListItem"));
		SetField(goal, "_descLabel", Text(row, "GoalDesc"));
		SetField(goal, "_progressLabel", Text(row, "GoalToGo"));
		var done = Child(row, "GoalDone");
		Label(done, "GoalDoneLabel", "{loc:MENU_COMPLETE}");
		SetField(goal, "_completedObject", done);
		var go = Child(parent, name, GameType("ChallengeItemList"));
		var list = go.GetComponent(GameType("ChallengeItemList"));
		SetField(list, "_listContent", go.transform);
		SetField(list, "_itemPrefab", goal);
		return list;
	}

	// ------------------------------------------------------
	// A recipe list with its filter, and its card template (returned), whose buttons call the card's
	// methods.
	static Component ProdRecipeList(GameObject parent, string name, string filter, params string[] buttons)
	{
		var card = Template("RecipeCard", GameType("RecipeListItem"));
		var item = card.GetComponent(GameType("RecipeListItem"));
		SetField(item, "_nameLabel", Text(card, "RecipeName"));
		SetField(item, "_scoreLabel", Text(card, "RecipeScore"));
		SetField(item, "_levelLabel", Text(card, "RecipeLevel"));
		SetField(item, "_stockLabel", Text(card, "RecipeStock"));
		SetField(item, "_useStockUnits", true);
		SetField(item, "_profitLabel", Text(card, "RecipeProfit"));
		foreach (var method in buttons)
		{
			Press(card, method, item, method);
		}
		var list = Child(parent, name, GameType("RecipeList"));
		var component = list.GetComponent(GameType("RecipeList"));
		SetField(component, "_filter", Enum.Parse(GameType("RecipeFilter"), filter));
		SetField(component, "_listContent", list.transform);
		SetField(component, "_itemPrefab", item);
		return item;
	}

	// A card for the recipe a Transient object holds.
	static Component ProdCard(GameObject parent, string name, string transientId)
	{
		var card = RecipeCard(parent, name, transientId);
		SetField(card, "_scoreLabel", Text(card.gameObject, name + "Score"));
		SetField(card, "_levelLabel", Text(card.gameObject, name + "Level"));
		return card;
	}

	// A list on a snapping grid: a scroll view whose content holds the items on a grid.
	static GameObject ProdGrid(GameObject parent, string name, Type listType, Component itemTemplate)
	{
		var go = Child(parent, name, typeof(ScrollRect), GameType("ScrollRectGridSnap"), listType);
		var content = Child(go, "Content", typeof(GridLayoutGroup));
		// The content starts on the first cell's centre.
		content.transform.localPosition = new Vector3(-content.GetComponent<GridLayoutGroup>().cellSize.x * 0.5f, 0f, 0f);
		SetField(go.GetComponent<ScrollRect>(), "_content", content.transform);
		var list = go.GetComponent(listType);
		SetField(list, "_listContent", content.transform);
		SetField(list, "_itemPrefab", itemTemplate);
		return go;
	}

	// A button that takes a cost from a stat (the cost from a Transient float, or set by its owner)
	// and on success calls the target.
	static Component ProdSpend(GameObject parent, string name, string statId, string costTransientId, Component target, string method)
	{
		var spend = Spend(parent, name, target, method);
		SetField(spend, "_stat", Activator.CreateInstance(GameType("StatValue"), statId));
		SetField(spend, "_scope", Enum.Parse(GameType("StatScope"), "Lifetime"));
		SetField(spend, "_amountTransient", Activator.CreateInstance(GameType("TransientFloat"), costTransientId ?? ""));
		return spend;
	}
}
