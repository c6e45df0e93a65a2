// The main scene's distribution part: the order screen, the shipment panel, the headquarters'
// vehicle list and the pub's bottles sold while away.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildDistribution(GameObject managers)
	{
		// The order screen: the customer's message, the order and its slots, and the Yes and No buttons.
		var item = Child(s_screenObjects["SCREEN_SITUATION"], "Situation", GameType("SituationListItem"));
		var situation = item.GetComponent(GameType("SituationListItem"));
		var message = Child(item, "MessageShowHide", GameType("ShowHideComponent"));
		SetField(situation, "_messageShowHide", message.GetComponent(GameType("ShowHideComponent")));
		SetField(situation, "_messageLabel", Text(message, "SituationMessage", ""));
		SetField(situation, "_characterRenderer", DistCharacter(item));
		var order = Child(item, "ShipmentShowHide", GameType("ShowHideComponent"));
		SetField(situation, "_shipmentShowHide", order.GetComponent(GameType("ShowHideComponent")));
		SetField(situation, "_shipmentListItem", DistShipment(order, "Order", ""));
		SetField(situation, "_yesButton", DistResponse(item, "Yes", situation, "OnYes"));
		SetField(situation, "_noButton", DistResponse(item, "No", situation, "OnNo"));

		// The bottles the pub sold while the player was away.
		Label(s_screenObjects["SCREEN_WELCOME_BACK"], "AwayBottles", "{t:UNIT_BOTTLES:PASSED_TIME_BOTTLES}");

		// The panel over the main, brewhouse and bottling screens while an order is being prepared.
		Glue(Child(Canvas, "CurrentOrderContainer"), "RectTransform", "CURRENT_ORDER_CONTAINER");
		var panel = Child(Canvas, "ShipmentPanel", GameType("ShipmentPanel"));
		ShowHideClips(panel, "OnShowCompleted", "OnHideCompleted");
		DistShipment(panel, "Preparing", "CURRENT_SHIPMENT");
		Press(panel, "PreparingHeadquarters", panel.GetComponent(GameType("ShipmentPanel")), "ShowHeadquartersScreen");

		// The headquarters' vehicles: each one's state, its shipment's reward, the button to its
		// upgrades and, while it is out for delivery, a speed-up button.
		var vehicle = Template("Vehicle");
		var vehicleItem = vehicle.AddComponent(GameType("VehicleListItem"));
		var building = Child(vehicle, "VehicleBuilding", GameType("BuildingListItem"));
		SetField(building.GetComponent(GameType("BuildingListItem")), "_nameLabel", Text(building, "VehicleName", ""));
		SetField(vehicleItem, "_buildingListItem", building.GetComponent(GameType("BuildingListItem")));
		SetField(vehicleItem, "_statusLabel", Text(vehicle, "VehicleStatus", ""));
		SetField(vehicleItem, "_rewardLabel", Text(vehicle, "VehicleReward", ""));
		var upgrades = Press(vehicle, "VehicleUpgrades", vehicleItem, "ShowBuildingUpgradeScreen");
		SetField(vehicleItem, "_upgradeLabel", Text(upgrades, "VehicleUpgradesLabel"));
		var outForDelivery = Child(vehicle, "OutForDelivery");
		SetField(vehicleItem, "_outForDeliveryObject", outForDelivery);
		Press(outForDelivery, "VehicleSpeedUp", vehicleItem, "ShowSpeedUpScreen");
		var vehicles = Child(s_screenObjects["SCREEN_HEADQUARTERS"], "Vehicles", GameType("VehicleList"));
		SetField(vehicles.GetComponent(GameType("VehicleList")), "_listContent", Child(vehicles, "VehiclesContent").transform);
		SetField(vehicles.GetComponent(GameType("VehicleList")), "_itemPrefab", vehicleItem);
	}

	// A response button: the Button that calls the list item, its PushButton inside with the label.
	static Component DistResponse(GameObject parent, string name, Component target, string method)
	{
		var button = Child(parent, name + "Button", typeof(Button));
		EngineHost.AddPersistentCall(button.GetComponent<Button>().onClick, target, method);
		var push = Child(button, name, GameType("PushButton"));
		SetField(push.GetComponent(GameType("PushButton")), "_label", Text(push, name + "Label", ""));
		return push.GetComponent(GameType("PushButton"));
	}

	// A customer's picture: the barman preset, or one image for each part the characters file names.
	static Component DistCharacter(GameObject parent)
	{
		var go = Child(parent, "Character", GameType("CharacterRenderer"));
		var presets = Child(go, "Presets");
		Child(presets, "Barman", typeof(Image));
		var custom = Child(go, "Custom");
		foreach (var row in CSVTools.ParseCSV(Data("character_parts.csv").text, new List<Dictionary<string, string>>()))
		{
			var gender = custom.transform.Find(row["gender"]);
			Child(gender != null ? gender.gameObject : Child(custom, row["gender"]), row["part"], typeof(Image));
		}
		SetField(go.GetComponent(GameType("CharacterRenderer")), "_presetRoot", presets.transform);
		SetField(go.GetComponent(GameType("CharacterRenderer")), "_customRoot", custom.transform);
		return go.GetComponent(GameType("CharacterRenderer"));
	}

	// A shipment's amount, reward, delivery time and countdown, and its slots with their recipe and
	// bottles still to load; bound to a Transient shipment, or set by its owner when the id is empty.
	static Component DistShipment(GameObject parent, string name, string transientId)
	{
		var go = Child(parent, name, GameType("ShipmentListItem"));
		var shipment = go.GetComponent(GameType("ShipmentListItem"));
		SetField(shipment, "_transientId", transientId);
		SetField(shipment, "_amountLabel", Text(go, name + "Amount", ""));
		SetField(shipment, "_rewardLabel", Text(go, name + "Reward", ""));
		SetField(shipment, "_timeLabel", Text(go, name + "Time", ""));
		SetField(shipment, "_timeRemainingLabel", Text(go, name + "TimeRemaining", ""));
		SetField(shipment, "_characterRenderer", DistCharacter(go));

		var slot = Template(name + "Slot");
		var slotItem = slot.AddComponent(GameType("ShipmentSlotListItem"));
		var recipe = Child(slot, name + "SlotRecipe", GameType("RecipeListItem"));
		SetField(recipe.GetComponent(GameType("RecipeListItem")), "_nameLabel", Text(recipe, name + "SlotName", ""));
		SetField(slotItem, "_recipeListItem", recipe.GetComponent(GameType("RecipeListItem")));
		SetField(slotItem, "_amountLabel", Text(slot, name + "SlotAmount", ""));
		SetField(slotItem, "_amountRemainingLabel", Text(slot, name + "SlotToGo", ""));
		var slots = Child(go, name + "Slots", GameType("ShipmentSlotList"));
		SetField(slots.GetComponent(GameType("ShipmentSlotList")), "_listContent", Child(slots, name + "SlotsContent").transform);
		SetField(slots.GetComponent(GameType("ShipmentSlotList")), "_itemPrefab", slotItem);
		SetField(shipment, "_slotList", slots.GetComponent(GameType("ShipmentSlotList")));
		return shipment;
	}
}
