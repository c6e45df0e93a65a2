/*
 * Pops the settings screen after a saved-state reset, and offers an action that raises every
 * building by one level.
 */
using UnityEngine;

public class SettingsScreen : MonoBehaviour {

	#region members

	private Screen _screen;

	#endregion

	#region MonoBehaviour

	void Awake()
	{
		_screen = GetComponent<Screen>();
		// After PersistenceManager resets state, the screen pops itself if it has a Screen
		// component.
		PersistenceManager.sigAfterResetState += AfterResetState;
	}

	void AfterResetState()
	{
		if(_screen != null){
			ScreenManager.Instance.Pop(_screen);
		}
	}

	#endregion

	#region UI events

	public void DEV_UpgradeAllBuildings()
	{
		// Every building type with type info upgrades each of its slots by one level. BLD_VEHICLE
		// takes its slot count from distributor slot 0's current value instead of SlotsCount. A
		// slot at index 2 moves to building 3 if one exists, so one call raises each slot by at
		// most one level.
		foreach(BuildingType buildingType in System.Enum.GetValues(typeof(BuildingType))){
            var buildingTypeInfo = BuildingManager.Instance.GetBuildingTypeInfo(buildingType);
            if(buildingTypeInfo == null){
                continue;
            }
			int count = buildingTypeInfo.SlotsCount;
			
			if(buildingType == BuildingType.BLD_VEHICLE){
				// Vehicles get special case
				BuildingInstance distributorInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0);
				count = (int)distributorInstance.Building.GetCurrentValue();
			}
			for (int ix = 0; ix < count; ++ix) {

				BuildingInstance instance = BuildingManager.Instance.GetBuildingInstance(buildingType, ix);
				if(instance != null){
					//find the next building to upgrade to, and set it
					int buildingIndex = instance.BuildingIndex;
					Building nextBuilding = BuildingManager.Instance.GetBuilding(buildingType, buildingIndex+1);
					if( nextBuilding != null ){
						instance.SetBuilding(nextBuilding);
					}
				}
			}
		}
	}
	
	#endregion
}
