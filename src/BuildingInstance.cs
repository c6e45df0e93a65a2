/*
 * Tracks one building slot of a given type: which catalogue building currently occupies it and
 * which buildings have been bought for it. Only the occupant's id and the purchased-id list are
 * serialized, so a JSON round trip keeps the type and slot index. OnAfterDeserialize then turns
 * the stored id back into a Building through BuildingManager. SetBuilding and PurchaseBuilding
 * raise per-instance events that BuildingManager re-broadcasts. The value and upgrade-count
 * helpers read from BuildingManager, UpgradeManager and the lifetime cash stat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuildingInstance : ISerializationCallbackReceiver
{
	#region Member Variables

	private BuildingType _type;

	/// <summary>
	/// Id of the occupant, kept in step with _building by SetBuilding; together with the purchased
	/// list it is the only state written by JsonUtility.
	/// </summary>
	[SerializeField]
	private string _buildingId;
	private int _slotIx;
	private Building _building;

	[SerializeField]
	private List<string> _purchasedBuildings = new List<string>();

	public System.Action<BuildingInstance,Building,float,bool> sigBuildingPurchased;
	public System.Action<BuildingInstance,Building> sigBuildingChanged;

	#endregion
	
	#region Setup

	public BuildingInstance(BuildingType type, int slotIx)
	{
		_type = type;
		_slotIx = slotIx;
	}
	
	#endregion

	#region Getters/Setters

	public BuildingType BuildingType {get{return _type;}}
	public List<string> PurchasedBuildings {get{return _purchasedBuildings;}}
	public int SlotIx {get{return _slotIx;}}
	public Building Building {get{return _building;}}
	public int BuildingIndex
	{
		get
		{
			// -1 marks an empty slot, so it sits below every real level index, which starts at 0.
			int result = -1;
			if (_building != null)
			{
				result = _building.Index;
			}
			return result;
		}
	}
	public bool IsEmpty {get{return _building == null;}}

	#endregion

	#region Serialization
	
	public void OnBeforeSerialize()
	{
		// Nothing Needed
	}
	public void OnAfterDeserialize()
	{
		Building building = null;
		if (!string.IsNullOrEmpty(_buildingId))
		{
			// An id with no match makes FindBuilding log an error and return null, which leaves
			// the slot empty.
			building = BuildingManager.Instance.FindBuilding(_buildingId);
		}
		SetBuilding(building);
	}
	
	#endregion

	#region Public Methods

	public void SetBuilding(Building building)
	{
		// Events fire only when the occupant reference actually changes, so setting the same
		// building again raises nothing.
		if (_building != building)
		{
			_building = building;

			if (_building != null)
			{
				_buildingId = building.Id;
			}
			else
			{
				_buildingId = null;
			}

			if (sigBuildingChanged != null)
			{
				sigBuildingChanged(this, building);
			}
		}
	}
	
	public void PurchaseBuilding(Building building, float price, bool defaultBuilding)
	{
		// A repeat purchase of an id already in the list is ignored and raises no event.
		if (_purchasedBuildings.Contains(building.Id))
		{
			return;
		}
		
		_purchasedBuildings.Add(building.Id);

		if (sigBuildingPurchased != null)
		{
			sigBuildingPurchased(this, building, price, defaultBuilding);
		}
	}
	
	/// <summary>
	/// Records the purchase at price 0 before placing the building, so listeners receive the
	/// purchase event ahead of the change event.
	/// </summary>
	public void SetDefaultBuilding()
	{
		// Find default Building
		Building defaultBuilding = BuildingManager.Instance.GetDefaultBuilding(_type);
		
		// Assume it is purchased
		PurchaseBuilding(defaultBuilding, 0, true);
		
		// Setup building
		SetBuilding(defaultBuilding);
	}

	public float GetCurrentValue()
	{
		return _building != null ? _building.Value : 0;
	}
	
	public double GetCurrentValueWithUpgrades()
	{
		double value = GetCurrentValue();

		// An empty slot gives a base of 0, which is still passed through the type's upgrades; if
		// no type info exists, the raw value is returned.
		BuildingTypeInfo typeInfo = BuildingManager.Instance.GetBuildingTypeInfo(_type);
		if (typeInfo != null)
		{
			value = UpgradeManager.Instance.ApplyUpgrades(typeInfo.UpgradeTarget, value);	
		}

		return value;
	}

	/// <summary>
	/// Shared by every instance and cleared at the start of each count, so candidates never carry
	/// over between calls.
	/// </summary>
	private static List<Building> _scratchBuildings = new List<Building>();

	/// <summary>
	/// Counts candidate upgrades that cost no more than lifetime cash and whose dependencies are
	/// met; for example, with 500 cash and candidates costing 300 and 800, at most one is counted.
	/// </summary>
	public int GetUpgradesPurchasableCount()
	{
		int numPurchasableUpgrades = 0;

		// Get list of currently available upgrades
		_scratchBuildings.Clear();
		BuildingManager.Instance.GetAvailableBuildingUpgrades(this, _scratchBuildings);
		
		// Look for how many are purchasable
		double currentCash = StatsManager.ValueForStat("LIFETIME.STAT_CASH");
		for (int ii = 0; ii < _scratchBuildings.Count; ii++)
		{
			Building building = _scratchBuildings[ii];
			
			// 1 - Do we have enough cash
			if (building.GetCurrentCost() > currentCash)
			{
				continue;
			}
			
			// 2 - Do we have all necessary dependencies
			if (!BuildingManager.Instance.HasDependencies(building))
			{
				continue;
			}
			
			// Qualified!
			numPurchasableUpgrades++;
		}
		
		return numPurchasableUpgrades;
	}

	#endregion
}
