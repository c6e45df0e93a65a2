/*
 * Creates shipment offers for the player. After first start, reset, restore and tutorial
 * completion, it queues a pub restock if stock is low, then queues a vehicle offer for each
 * distributor slot whose vehicle has no shipment. When a vehicle's shipment completes, that
 * vehicle gets a new offer. It also tracks the current situation and publishes its shipment to
 * Transient as "CURRENT_SHIPMENT".
 */
using UnityEngine;
using System.Collections.Generic;
using JallaDex;

public class ShipmentSituationController : SingletonBehaviour<ShipmentSituationController>
{
	ShipmentSituation _situation;
	
	
	///////////////////////////////////////////////////////
	
	protected override void Awake()
	{
		base.Awake();
		
		// First-time and reset handlers are registered with priority 7. Restore uses a plain
		// event.
		PersistenceManager.sigFirstTime.Add(FirstTime, 7);
		PersistenceManager.sigResetState.Add(ResetState, 7);
		PersistenceManager.sigAfterRestoreState += AfterRestoreState;
		
		ShipmentManager.sigShipmentCompleted += OnShipmentCompleted;
		SituationManager.sigSituationChanged += OnSituationChanged;

		BreweryManager.sigTutorialCompleted += OnTutorialCompleted;
	}

	void FirstTime()
	{
		UpdateShipmentSituations();
	}

	void AfterRestoreState()
	{
		UpdateShipmentSituations();
	}
	
	void OnTutorialCompleted()
	{
		UpdateShipmentSituations();
	}
	
	void ResetState()
	{
		UpdateShipmentSituations();
	}
	
	void OnShipmentCompleted(Shipment shipment)
	{
		var vehicle = shipment.Vehicle;
		if (vehicle != null)
		{
			CreateSituationForVehicle(vehicle);
		}
	}

	void CheckPubStock()
	{
		// A recipe counts as low when its stock is at or below 15% of its share of pub capacity.
		float pubStockMinimumRatio = 0.15f;

		// check if pub stock is already in queue
		if (SingletonBehaviour<SituationManager>.Instance.Situation is PubStockSituation ||
			SingletonBehaviour<SituationManager>.Instance.SituationQueue.Find((x) => x as PubStockSituation != null) != null)
		{
			return;
		}
		
		// Returns early when a pub restock is already current or queued, so at most one is
		// pending.
		int pubStockCapacity = SingletonBehaviour<DistributionManager>.Instance.GetMaxPubStock();

		var currentRecipes = new List<Recipe>();
		var lowStockRecipes = new List<Recipe>();

		SingletonBehaviour<RecipeManager>.Instance.GetCurrentRecipes(currentRecipes);
		for (int i = 0; i < currentRecipes.Count; ++i)
		{
			Recipe recipe = currentRecipes[i];

			float popularityRatio = SingletonBehaviour<RecipeManager>.Instance.GetPopularityRatio(recipe);
			// Each recipe's share is its popularity ratio times total capacity, truncated. With
			// capacity 200 and ratio 0.25, the share is 50 and the low level is (int)7.5 = 7, so a
			// stock of 7 or less qualifies.
			int recipePubStockCapacity = (int)(popularityRatio * pubStockCapacity);

			int stock = SingletonBehaviour<DistributionManager>.Instance.GetPubStock(recipe);
			int lowStockLevel = (int)(pubStockMinimumRatio * recipePubStockCapacity);
			if (stock <= lowStockLevel)
			{
				lowStockRecipes.Add(recipe);
			}

			// At most three recipes are taken, the first low ones in GetCurrentRecipes order.
			if (lowStockRecipes.Count == 3)
			{
				break;
			}
		}

		if (lowStockRecipes.Count > 0)
		{
			int totalStock = SingletonBehaviour<DistributionManager>.Instance.GetTotalPubStock();
			// The restock is sized to fill the remaining room, for example 200 - 140 = 60.
			int spareCapacity = pubStockCapacity - totalStock;

			var s = CreatePubStockSituation(lowStockRecipes, spareCapacity);
			SingletonBehaviour<SituationManager>.Instance.PushSituation(s);
		}
	}
	
	void UpdateShipmentSituations()
	{
		// Nothing is created before the tutorial is complete. OnTutorialCompleted runs this again.
		if (!SingletonBehaviour<BreweryManager>.Instance.GetTutorialCompleted())
			return;

		CheckPubStock();
		
		var buildingDef = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR);
		// The distributor's upgraded value, truncated, is the number of vehicle slots checked. A
		// value of 2.0 checks indexes 0 and 1.
		int maxShipments = (int)buildingDef.GetCurrentValueWithUpgrades();
		for (int ix = 0; ix < maxShipments; ++ix)
		{
			BuildingInstance vehicle = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, ix);
			if (vehicle == null)
				continue;

			Shipment existingShipment = SingletonBehaviour<ShipmentManager>.Instance.FindShipmentForVehicle(vehicle);
			// Vehicles whose shipment is already found are skipped, so repeated calls do not add
			// more offers for them.
			if (existingShipment != null)
				continue;
			
			CreateSituationForVehicle(vehicle);
			Debug.Log ("Adding shipment for vehicle ix=" + ix);
		}
	}

	PubStockSituation CreatePubStockSituation(List<Recipe> recipes, int capacity)
	{
		var shipment = SingletonBehaviour<ShipmentManager>.Instance.ShipmentPool.Take();
		shipment.InitSlots(recipes, capacity);
		shipment.TimeRemaining = 1;

		var s = SingletonBehaviour<SituationManager>.Instance.TakeSituation<PubStockSituation>();

		var ch = new CharacterDesc();
		// Pub restocks always use the "Barman" preset, while vehicle offers get a random
		// character.
		ch.PresetName = "Barman";
		shipment.CharacterDesc = ch;

		// The CharacterDesc is set before Shipment because the situation copies the shipment's
		// character when the shipment is assigned.
		s.Shipment = shipment;
		return s;
	}
	
	ShipmentSituation CreateSituationForVehicle(BuildingInstance vehicle)
	{
		var shipment = SingletonBehaviour<ShipmentManager>.Instance.ShipmentPool.Take();
		shipment.SetVehicle(vehicle);
		
		// The vehicle's upgraded value, truncated, is the shipment's capacity.
		int shipmentCapacity = (int)vehicle.GetCurrentValueWithUpgrades();

		SingletonBehaviour<ShipmentManager>.Instance.ConfigureRandomShipment(shipment, shipmentCapacity);

		var ch = SingletonBehaviour<CharacterManager>.Instance.RandomCharacter();
		shipment.CharacterDesc = ch;

		var s = SingletonBehaviour<SituationManager>.Instance.TakeSituation<ShipmentSituation>();
		s.Shipment = shipment;
		// Vehicle offers are pushed here. Pub restocks are pushed by CheckPubStock.
		SingletonBehaviour<SituationManager>.Instance.PushSituation(s);

		return s;
	}

	void OnSituationChanged(Situation situation)
	{
		var shipmentSituation = situation as ShipmentSituation;
		SetShipmentSituation(shipmentSituation);
	}
	
	void SetShipmentSituation(ShipmentSituation situation)
	{
		if (_situation != situation)
		{
			_situation = situation;

			Shipment shipment = null;
			if (_situation != null)
			{
				shipment = _situation.Shipment;
			}

			// Publishes null when the current situation is not a shipment situation.
			Transient.SetObject<Shipment>("CURRENT_SHIPMENT", shipment);
		}
	}
}
