/*
 * Turns game events into building indicator flags. Each handler works out a yes/no condition and
 * passes it to BuildingIndicatorManager.EnableState for one building type, slot and state.
 * Handlers are hooked in Awake, but the cash callback waits for AppManager.sigAppMainReady.
 * Shipment availability is rebuilt each time: UpdateAvailableVehicles fills the shared
 * _vehicleScratch list, then RefreshShipmentAvailable reads it. During a persistence restore,
 * shipment events are ignored and RestoreState refreshes once instead.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 79

public class BuildingIndicatorMonitor : MonoBehaviour
{
	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	private StatValue						_cashValue = "STAT_CASH";

	/// <summary>
	/// Reused rather than reallocated, and cleared at the start of each UpdateAvailableVehicles, so
	/// it holds only the latest fill.
	/// </summary>
	private List<BuildingInstance>			_vehicleScratch = new List<BuildingInstance>();

	//====================================================================================================================
	// MONO METHODS
	//====================================================================================================================
	private void							Awake()
	{
		ResearchManager.sigResearchProgressChanged += OnResearchProgressChanged;

		BuildingManager.sigBuildingChanged += OnBuildingChanged;
		
		BrewhouseManager.sigBrewhouseDestroyed += OnBrewhouseDestroyed;
		BrewhouseManager.sigBrewhouseStateChanged += OnBrewhouseStateChanged;
		BrewhouseManager.sigBrewhousePlotPurchased += OnBrewhousePlotPurchased;

		WarehouseManager.sigStockCountChanged += OnWarehouseStockCountChanged;

		ShipmentManager.sigShipmentStateChanged += OnShipmentStateChanged;

		// RestoreState refreshes shipment availability once, covering the shipment events skipped
		// while restoring.
		PersistenceManager.sigRestoreState.Add(RestoreState, 99);

		// Init
		AppManager.sigAppMainReady += Init;
	}
	
	private void							Init()
	{
		// Listens to the cash stat in lifetime scope, and each change rechecks every building
		// slot.
		_cashValue.AddChangedCallback(StatScope.Lifetime, OnCashChanged, true);
	}

	private void							RestoreState(PersistedState persistedState)
	{
		// Force update shipment available
		RefreshShipmentAvailable();
	}
		
	private void							OnCashChanged(StatInstance statInstance, double value)
	{
		RefreshUpgradeAvailable();
	}

	private void							OnBuildingChanged(BuildingInstance buildingInstance, Building building)
	{
		RefreshUpgradeAvailable(buildingInstance);
	}

	private void							OnBrewhouseDestroyed(Brewhouse brewhouse)
	{
		// A destroyed brewhouse is treated as state None, which clears all three brewhouse flags.
		OnBrewhouseStateChanged(brewhouse, BrewhouseState.None);
	}

	private void							OnBrewhousePlotPurchased(Brewhouse brewhouse)
	{
		// Buying a plot re-applies the current state, so the Empty flag can appear once the
		// building index rises above zero.
		OnBrewhouseStateChanged(brewhouse, brewhouse.State);
	}

	private void							OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState state)
	{
		// There is one call per flag, and each passes true only for its own state, so at most one
		// brewhouse flag stays set. Empty also needs a BuildingIndex above 0, so an empty
		// brewhouse at index 0 shows no flag.
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(BuildingType.BLD_BREWHOUSE, brewhouse.Index, BuildingIndicatorState.BrewhouseEmpty, brewhouse.BuildingInstance.BuildingIndex > 0 && state == BrewhouseState.Empty);
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(BuildingType.BLD_BREWHOUSE, brewhouse.Index, BuildingIndicatorState.BrewhouseInProgress, state == BrewhouseState.Brewing);
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(BuildingType.BLD_BREWHOUSE, brewhouse.Index, BuildingIndicatorState.BrewhouseComplete, state == BrewhouseState.ReadyForBottling);
	}

	private void							OnWarehouseStockCountChanged(double stockCount)
	{
		// The stockCount argument is not used here; fullness comes from the warehouse's IsFull, on
		// slot 0 only.
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(BuildingType.BLD_WAREHOUSE, 0, BuildingIndicatorState.WarehouseFull, SingletonBehaviour<WarehouseManager>.Instance.Warehouse.IsFull);
	}

	private void							OnShipmentStateChanged(Shipment shipment, ShipmentState state)
	{
		// Shipment states applied during a restore are ignored here and covered by the single
		// refresh in RestoreState.
		if (PersistenceManager.IsRestoring)
		{
			return;
		}

		// Refresh whether a shipment is available
		RefreshShipmentAvailable();
	}

	/// <summary>
	/// Returns true if a given vehicle is out for delivery (meaning it shouldn't be available for a new shipment)
	/// </summary>
	private bool							IsVehicleOnShipmentDelivery(BuildingInstance vehicle)
	{
		bool inDelivery = false;
		// A vehicle with no shipment counts as free; one with a shipment is busy only while it is
		// out for delivery.
		Shipment shipment = SingletonBehaviour<ShipmentManager>.Instance.FindShipmentForVehicle(vehicle);
		if (shipment != null)
		{
			inDelivery = shipment.IsOutForDelivery;
		}
		return inDelivery;
	}

	/// <summary>
	/// Fills the scratch list with the vehicles that are available for a new shipment
	/// </summary>
	private void							UpdateAvailableVehicles()
	{
		_vehicleScratch.Clear();

		BuildingTypeInfo vehicleTypeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(BuildingType.BLD_VEHICLE);
		for (int i = 0; i < vehicleTypeInfo.SlotsCount; i++)
		{
			BuildingInstance vehicle = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, i);
			// Empty slots and instances without a Building are skipped, so unbuilt vehicle slots
			// never count as free.
			if (vehicle == null || vehicle.Building == null)
			{
				continue;
			}
			if (!IsVehicleOnShipmentDelivery(vehicle))
			{
				_vehicleScratch.Add(vehicle);
			}
		}
	}

	/// <summary>
	/// Returns true if a suitable availble vehicle can be found for a given shipment. 
	/// </summary>
	private bool 							IsSuitableVehicleAvailable(Shipment shipment)
	{
		// This reads _vehicleScratch, so UpdateAvailableVehicles must run first. The first vehicle
		// whose value covers the amount wins. The value is truncated to int, so 9.8 becomes 9 and
		// fails a 10-bottle shipment.
		bool found = false;
		for (int i = 0; i < _vehicleScratch.Count; i++)
		{
			BuildingInstance vehicleInstance = _vehicleScratch[i];
			int vehicleCapacity = (int)vehicleInstance.GetCurrentValueWithUpgrades();
			if (vehicleCapacity >= shipment.Amount)
			{
				found = true;
				break;
			}
		}
		return found;
	}

	/// <summary>
	/// Enable/disable the 'shipment available' state for the distribtuor based on wether there is stock 
	/// available in the warehouse + at least one vehicle free
	/// </summary>
	private void							RefreshShipmentAvailable()
	{
		// This needs both a free vehicle and warehouse stock above zero; two free vehicles with
		// zero stock still give false.
		bool available = false;
		UpdateAvailableVehicles();

		// There must be at least one vehicle available
		if (_vehicleScratch.Count > 0)
		{	
			// Is there any stock to ship?
			available = SingletonBehaviour<WarehouseManager>.Instance.StockCount > 0;
		}
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(BuildingType.BLD_DISTRIBUTOR, 0, BuildingIndicatorState.ShipmentAvailable, available);
	}

	private void							RefreshUpgradeAvailable()
	{
		// Walks every BuildingType value and every slot below that type's SlotsCount, passing each
		// instance to the per-instance overload with no null check of its own.
		BuildingType[] buildingTypes = (BuildingType[]) System.Enum.GetValues(typeof(BuildingType));
		for (int i = 0; i < buildingTypes.Length; i++)
		{
			BuildingTypeInfo buildingTypeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(buildingTypes[i]);
			for (int j = 0; j < buildingTypeInfo.SlotsCount; j++)
			{
				BuildingInstance buildingInstance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(buildingTypes[i], j);
				RefreshUpgradeAvailable(buildingInstance);
			}
		}
	}

	private void							RefreshUpgradeAvailable(BuildingInstance instance)
	{
	}

	//====================================================================================================================
	// EVENT METHODS
	//====================================================================================================================
	private void							OnResearchProgressChanged(float progress)
	{
		// In progress state
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(
			BuildingType.BLD_RESEARCH, 0,
			BuildingIndicatorState.ResearchInProgress,
			progress > 0 && progress < 1
			);

		// Complete state
		SingletonBehaviour<BuildingIndicatorManager>.Instance.EnableState(
			BuildingType.BLD_RESEARCH, 0,
			BuildingIndicatorState.ResearchComplete,
			progress >= 1
			);
	}
}
