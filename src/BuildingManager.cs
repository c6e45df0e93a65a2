/*
 * Loads the building catalogue and the per-type slot layout from two CSV assets at main load, then
 * owns every BuildingInstance in one list per BuildingType. Catalogue rows become Building objects
 * whose index counts up within a run of same-type rows. Slot rows become BuildingTypeInfo entries
 * plus a fixed list of instances, and each slot gets the type's first building when the type may
 * not be empty. Instance events are forwarded to static events. The save, restore and reset hooks
 * serialize, overwrite or refill those same instances, so they depend on main load having built
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingManager : SingletonBehaviour<BuildingManager>
{
	#region Exported Variables
	
	[SerializeField]
	private TextAsset _csvBuildings;
	[SerializeField]
	private TextAsset _csvBuildingSlots;

	#endregion
	
	#region Member Variables
	
	private Dictionary<BuildingType, BuildingTypeInfo> _buildingTypeInfoLookup;
	private SerializableDictionary<BuildingType, List<BuildingInstance>> _buildingInstanceLookup;
	
	/// <summary>
	/// Static relays of each instance's events, so a listener subscribes once and hears from every
	/// slot.
	/// </summary>
	public static System.Action<BuildingInstance,Building,float,bool> sigBuildingPurchased;
	public static System.Action<BuildingInstance,Building> sigBuildingChanged;
	
	#endregion
	
	#region Getters/Setters
	
    [SerializeField]
    private List<Building> _buildings = new List<Building>();
	public List<Building> Buildings{get{return _buildings;}}
	
	#endregion

	#region Setup
	
	/// <summary>
	/// Prefix for per-type save keys; the enum name is appended, so BLD_CASH gives
	/// BUILDINGS_STATE_BLD_CASH.
	/// </summary>
	private string _prefPrefix = "BUILDINGS_STATE_";
	
	protected override void Awake()
	{
		base.Awake();
		
		// Initialize lookups
		_buildingTypeInfoLookup = new Dictionary<BuildingType, BuildingTypeInfo>();
		_buildingInstanceLookup = new SerializableDictionary<BuildingType, List<BuildingInstance>>();
		
		AppManager.sigAppMainLoad.Add(OnMainLoad, 1);
		PersistenceManager.sigSaveState += SaveState;
		// Restore walks only the instances that already exist, so it has nothing to overwrite
		// until OnMainLoad has created the slots.
		PersistenceManager.sigRestoreState.Add(RestoreState, 1);
		PersistenceManager.sigResetState.Add(ResetState, 1);
	}

	void OnMainLoad()
	{
		// The catalogue is loaded first because creating slots for non-empty types calls
		// SetDefaultBuilding, which searches _buildings.
		LoadBuildings();
		LoadBuildingInstances();
	}

	#endregion

	#region Save/Load
	
	/// <summary>
	/// Each type's instances become one JSON string per slot, in slot order. The list goes to
	/// secured prefs, wrapped into a single string, and to the persisted state, both under the same
	/// key.
	/// </summary>
	void SaveState(PersistedState persistedState)
	{
		// Save BuildingInstances
		foreach(var item in _buildingInstanceLookup)
		{
			List<string> jsonList = new List<string>();
			List<BuildingInstance> instances = item.Value;
	 	    for(int ii = 0; ii < instances.Count; ii++)
		    {
		        string json = JsonUtility.ToJson(item.Value[ii]);
				jsonList.Add(json);
			}
			string jsonListWrapper = JsonHelper.ToJson<string>(jsonList);
			string key = _prefPrefix + item.Key;
	        
			// Save Json To Local Storage
			PrefsManager.SetSecuredString(key, jsonListWrapper);
			
			// Save Json to our persisted state
			persistedState.SetStrings(key, jsonList);
		}
	}
	
	void RestoreState(PersistedState persistedState)
	{
		// Restore BuildingInstance Values
		foreach(var item in _buildingInstanceLookup)
		{
			string key = _prefPrefix + item.Key;
			if (!persistedState.HasKey(key))
			{
				continue;
			}
			List<string> jsonList = persistedState.GetStrings(key);
			
			List<BuildingInstance> instances = item.Value;
			// Entries are matched to slots by position, and extra JSON entries or extra slots are
			// left untouched. FromJsonOverwrite replaces the saved id and purchase list, then the
			// instance's OnAfterDeserialize resolves the building again and raises the change
			// event.
			for (int ii = 0; ii < Mathf.Min(jsonList.Count, instances.Count); ii++)
			{
				JsonUtility.FromJsonOverwrite(jsonList[ii], instances[ii]);
			}
		}
	}
	
	public void ResetState()
	{
		// Reset BuildingInstances after saved state has been cleared
		ResetBuildingInstances();
	}
	
	#endregion

	#region Initialization
	
	void LoadBuildings()
	{
		if (_csvBuildings == null)
		{
			Debug.LogError("BuildingManager.LoadBuildings: No building csv file specified!");
			return;
		}

		List<Dictionary<string, string>> rowsData = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(_csvBuildings.text, rowsData);
		int buildingIndex = 0;
		string lastType = null;
		for (int ii = 0; ii < rowsData.Count; ii++)
		{
			// Rows with a blank id are skipped and do not advance the index.
			if (string.IsNullOrEmpty(rowsData[ii]["id"]))
			{
				continue;
			}
			
			// Reset upgrade index for new building type
			if (lastType != rowsData[ii]["type"])
			{
				buildingIndex = 0;
				lastType = rowsData[ii]["type"];
			}
			
			// The index restarts whenever the type differs from the previous row, so a type's rows
			// must be contiguous: types A, A, B, A get indices 0, 1, 0, 0.
			Building buildingData = new Building(rowsData[ii], buildingIndex);
			_buildings.Add(buildingData);
			buildingIndex++;
		}
	}

	void LoadBuildingInstances()
	{
		if (_csvBuildingSlots == null)
		{
			Debug.LogError("BuildingManager.LoadBuildingInstances: No building slots csv file specified!");
			return;
		}

		List<Dictionary<string, string>> rowsData = new List<Dictionary<string, string>>();
		CSVTools.ParseCSV(_csvBuildingSlots.text, rowsData);
		for (int ii = 0; ii < rowsData.Count; ii++)
		{
			Dictionary<string, string> row = rowsData[ii];
			// Each slots row describes one BuildingType, and SlotsCount instances are created for
			// it with slot indices 0 to SlotsCount-1.
			BuildingTypeInfo info = new BuildingTypeInfo(row);

			// info lookup
			_buildingTypeInfoLookup[info.Type] = info;

			// Create building instance slots
			List<BuildingInstance> instances = new List<BuildingInstance>();
			_buildingInstanceLookup.Add(info.Type, instances);
			for (int jj = 0; jj < info.SlotsCount; jj++)
			{
				BuildingInstance instance = new BuildingInstance(info.Type, jj);
				instances.Add(instance);

				// Setup events
				instance.sigBuildingPurchased += OnBuildingPurchased;
				// Subscribed before SetDefaultBuilding runs, so the default's purchase and change
				// events reach the static relays.
				instance.sigBuildingChanged += OnBuildingChanged;

				// Setup default building
				if (!info.CanBeEmpty)
				{
					instance.SetDefaultBuilding();
				}
			}
		}
	}

	void OnBuildingPurchased(BuildingInstance buildingInstance, Building building, float price, bool defaultBuilding)
	{
		if (sigBuildingPurchased != null)
		{
			sigBuildingPurchased(buildingInstance, building, price, defaultBuilding);
		}
	}
	
	void OnBuildingChanged(BuildingInstance buildingInstance, Building building)
	{
		if (sigBuildingChanged != null)
		{
			sigBuildingChanged(buildingInstance, building);
		}
	}

	void ResetBuildingInstances()
	{
		foreach(var item in _buildingInstanceLookup)
		{
			BuildingTypeInfo typeInfo = _buildingTypeInfoLookup[item.Key];
			List<BuildingInstance> instances = item.Value;

			for (int ii = 0; ii < typeInfo.SlotsCount; ii++)
			{
				BuildingInstance instance = instances[ii];
				// Purchases are cleared first; otherwise PurchaseBuilding would find the default's
				// id already listed and skip its purchase event.
				instance.PurchasedBuildings.Clear();
				
				if (!typeInfo.CanBeEmpty)
				{
					instance.SetDefaultBuilding();
				}
				else
				{
					instance.SetBuilding(null);
				}
			}
		}
	}

	#endregion
	
	#region Utils

	public Building FindBuilding(string id)
	{
		Building building = null;
		// Linear search returning the first catalogue entry with this id; an unknown id logs an
		// error and returns null.
		for (int ii = 0; ii < _buildings.Count; ii++)
		{
			if (_buildings[ii].Id == id)
			{
				building = _buildings[ii];
				break;
			}
		}
		if (building == null)
		{
			Debug.LogErrorFormat("BuildingManager.FindBuilding - No matching building for '{0}'", id);
		}
		return building;
	}

	public Building GetDefaultBuilding(BuildingType type)
	{
		Building building = null;
		// The default is the first catalogue entry of the type, which is its index-0 building when
		// that type's rows are contiguous.
		for (int ii = 0; ii < _buildings.Count; ii++)
		{
			if (_buildings[ii].Type == type)
			{
				building = _buildings[ii];
				break;
			}
		}
		if (building == null)
		{
			Debug.LogErrorFormat("BuildingManager.GetDefaultBuilding - No default building for type={0}", type);
		}
		return building;
	}
	
	public BuildingTypeInfo GetBuildingTypeInfo(BuildingType type)
	{
		BuildingTypeInfo typeInfo = null;
		if (_buildingTypeInfoLookup.ContainsKey(type))
		{
			typeInfo = _buildingTypeInfoLookup[type];
		}
		if (typeInfo == null)
		{
			Debug.LogErrorFormat("BuildingManager.GetBuildingTypeInfo - No building type info for type={0}", type);
		}
		
		return typeInfo;
	}
	
	public BuildingInstance GetBuildingInstance(BuildingType type, int slotIx = 0)
	{
		BuildingInstance building = null;
		if (_buildingInstanceLookup.ContainsKey(type))
		{
			List<BuildingInstance> instances = _buildingInstanceLookup[type];
			// An out-of-range slot and a type with no slots both log an error and return null.
			if (slotIx >= 0 && slotIx < instances.Count)
			{
				building = instances[slotIx];
			}
			else
			{
				Debug.LogErrorFormat("BuildingManager.GetBuildingInstance({0}, {1}) - invalid slot (slots.Count={2})", type, slotIx, instances.Count);
			}
		}
		else
		{
			Debug.LogErrorFormat("BuildingManager.GetBuildingInstance({0}, {1}) - No slots found for type={2}", type, slotIx, type);
		}
		return building;
	}
	
	public Building GetBuilding(BuildingType type, int ix)
	{
		Building building = null;
		for (int ii = 0; ii < _buildings.Count; ii++)
		{
			// Unlike the other lookups, a miss here returns null without logging.
			if (_buildings[ii].Type == type && _buildings[ii].Index == ix)
			{
				building = _buildings[ii];
				break;
			}
		}
		return building;
	}

	public int GetBuildingLevels(BuildingType buildingType)
	{
		int result = 0;

		// Counts catalogue entries of the type, not owned slots.
		for (int i = 0; i < _buildings.Count; i++)
		{
			Building building = _buildings[i];
			if(buildingType == building.Type)
			{
				result +=1;
			}
		}

		return result;
	}

	/// <summary>
	/// Candidates are same-type buildings that cost strictly more than the current occupant, or
	/// every building of the type when the slot is empty. Results are appended, so callers clear
	/// the list first.
	/// </summary>
	public void GetAvailableBuildingUpgrades(BuildingInstance instance, List<Building> buildings)
	{
		// Collect up all the Building upgrades we should be considering
		for (int ii = 0; ii < _buildings.Count; ii++)
		{
			Building building = _buildings[ii];
			if (instance.BuildingType == building.Type
			    && (instance.Building == null || instance.Building.Cost < building.Cost))
			{
				buildings.Add(building);
			}
		}	
	}
	
	public int GetBuildingUpgradeIndex(Building building)
	{
		int buildingTypeIndex = 0;
		bool found = false;
		// Position among same-type entries in catalogue order, compared by reference; -1 when the
		// building is not in the catalogue.
		for (int ii = 0; ii < _buildings.Count; ii++)
		{
			if (_buildings[ii].Type != building.Type)
			{
				continue;
			}
			
			if (_buildings[ii] == building)
			{
				found = true;
				break;
			}
			
			buildingTypeIndex++;
		}
		
		// Found index
		return found ? buildingTypeIndex : -1;
	}

	public string GetDependencyText(Building building)
	{
		string dependenciesStr = string.Empty;

		// Get the TypeInfo for the Building type
		BuildingTypeInfo buildingInfo = GetBuildingTypeInfo(building.Type);

		// Build a string of the depencies as text
		for(int i = 0; i < buildingInfo.Dependencies.Count; i++)
		{
			// Each dependency is shown with this building's own index as the required level,
			// matching the check in HasDependencies. The names are joined with commas and wrapped
			// in MENU_REQUIRES_X, and an empty string is returned when there are no dependencies.
			BuildingType dependencyType = buildingInfo.Dependencies[i];
			BuildingTypeInfo dependencyInfo = GetBuildingTypeInfo(dependencyType);
			dependenciesStr += LocalizationManager.Localize(dependencyInfo.Id) + " " + StatsManager.FormatUnitValue("UNIT_LEVEL", building.Index);
			if(i < buildingInfo.Dependencies.Count - 1)
			{
				dependenciesStr += ", ";
			}
		}
		if(!string.IsNullOrEmpty(dependenciesStr))
		{
			dependenciesStr = LocalizationManager.LocalizeFormat("MENU_REQUIRES_X", dependenciesStr);
		}

		return dependenciesStr;
	}

	/// <summary>
	/// Checks only slot 0 of each dependency type, whose building index must be at least this
	/// building's index; a candidate at index 2 with its dependency at index 1 fails. A type with
	/// no dependencies returns true.
	/// </summary>
	public bool HasDependencies(Building building)
	{
		// Assume we have all the dependencies
		bool hasDependencies = true;

		// Get the TypeInfo for the Building type
		BuildingTypeInfo buildingInfo = GetBuildingTypeInfo(building.Type);

		// Loop through our dependencies to make sure we can find the appropriate items
		for(int i = 0; i < buildingInfo.Dependencies.Count; i++)
		{
			// Get the dependency type
			BuildingType dependencyType = buildingInfo.Dependencies[i];

			// Get the current dependent building
			BuildingInstance dependentBuildingInstance = BuildingManager.Instance.GetBuildingInstance(dependencyType, 0);

			// Check to see if it has the right level index on the building/upgrade
			hasDependencies &= dependentBuildingInstance.Building != null && dependentBuildingInstance.Building.Index >= building.Index;
		}

		return hasDependencies;
	}

	public int GetPurchasedBuildingsCount(Building building)
	{
		int purchasedCount = 0;
		
		// Check each slot to see if this item has been purchased
		List<BuildingInstance> instances = _buildingInstanceLookup[building.Type];
		// Counts the slots of the building's type whose purchase list holds its id, so the result
		// ranges from 0 to the slot count.
		for (int ii = 0; ii < instances.Count; ii++)
		{
			if (instances[ii].PurchasedBuildings.Contains(building.Id))
			{
				purchasedCount++;
			}
		}

		return purchasedCount;
	}
	
	/// <summary>
	/// Vehicle slots are skipped, as are cash slots still at level 0. An empty slot counts as -1,
	/// and 99 is returned when no slot qualifies.
	/// </summary>
	public int GetMinBuildingLevel()
	{
		// Find the minimum building level excluding vehicles
		int minLevel = 99;
		foreach(var item in _buildingInstanceLookup)
		{
			if (item.Key == BuildingType.BLD_VEHICLE)
			{
				continue;
			}
			
			List<BuildingInstance> instances = item.Value;
			for (int ii = 0; ii < instances.Count; ii++)
			{
				BuildingInstance instance = instances[ii];
				if (instance == null)
				{
					continue;
				}

				// Find the min level
				int instanceLevel = instance.BuildingIndex;

				// Cash bonus: ignore base level since bonus 1x for base Building level
				if (item.Key == BuildingType.BLD_CASH && instanceLevel == 0)
				{
					continue;
				}

				minLevel = Mathf.Min(minLevel, instances[ii].BuildingIndex);
			}
		}
		
		// Return
		return minLevel;
	}
	
	public int GetBuildingCount(BuildingType buildingType, int minIndex)
	{
		int count = 0;
		List<BuildingInstance> instances = _buildingInstanceLookup[buildingType];
		for (int ii = 0; ii < instances.Count; ii++)
		{
			// Empty slots report -1, so a minIndex of 0 counts exactly the occupied slots.
			if (instances[ii] != null && instances[ii].BuildingIndex >= minIndex)
			{
				count++;
			}
		}

		return count;
	}

	#endregion
}
