/*
 * A list that shows one BuildingInstance's current building, marked as current, followed by every
 * upgrade that BuildingManager reports as available for it. When a row reports a purchase, the
 * list buys that building for the instance, makes it the instance's building and rebuilds. It can
 * bind itself to a configured type and slot both when the app becomes ready and each time it is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingList : BaseList<BuildingListItem> 
{
	[SerializeField] private bool _autoPopulate;
	[SerializeField] private BuildingType _buildingType;
	[SerializeField] private int _buildingSlot;

	private BuildingInstance _buildingInstance;

	private List<Building> _buildings = new List<Building>();

	protected override void Awake()
	{
		base.Awake();

		// Binding again on app-ready covers the case where OnEnable ran before the managers were
		// set up.
		AppManager.sigAppMainReady += InitBuildingInstance;
	}

	protected void OnEnable()
	{
		InitBuildingInstance();
	}

	private void InitBuildingInstance()
	{
		if(_autoPopulate)
		{
			BuildingInstance buildingInstance = BuildingManager.Instance.GetBuildingInstance(_buildingType, _buildingSlot);
			SetBuildingInstance(buildingInstance);
		}
	}

	public void SetBuildingInstance(BuildingInstance buildingInstance)
	{
		if(_buildingInstance != buildingInstance)
		{
			_buildingInstance = buildingInstance;
			RefreshList();
		}
	}

	public override void RefreshList()
	{
		// Without content, an instance or a BuildingManager there is nothing to build, so the
		// previous rows are kept.
		if(_listContent == null || _buildingInstance == null || BuildingManager.Instance == null)
		{
			return;
		}

		Clear();

		if(_buildingInstance.Building != null)
		{
			BuildingListItem currentItem = SpawnItem();
			currentItem.SetBuilding(_buildingInstance.Building);
			currentItem.SetIsCurrent(true);
		}

		//load all of the available upgrade buildings of the current instance
		_buildings.Clear();
		BuildingManager.Instance.GetAvailableBuildingUpgrades(_buildingInstance, _buildings);

		for(int i = 0; i < _buildings.Count; i++)
		{
			Building building = _buildings[i];
			BuildingListItem item = SpawnItem();
			item.SetBuilding(building);
			item.SetIsCurrent(false);
		}
	}

	public override BuildingListItem SpawnItem(BuildingListItem prefab)
	{
		BuildingListItem item = base.SpawnItem(prefab);
		// Each row spawned here reports purchases to this list, and DespawnItem removes that
		// hookup so a reused row does not report twice.
		item.sigBuildingPurchased += OnBuildingPurchased;
		return item;
	}

	public override void DespawnItem(BuildingListItem item)
	{
		item.sigBuildingPurchased -= OnBuildingPurchased;
		base.DespawnItem(item);
	}

	private void OnBuildingPurchased(Building building, float price)
	{
		if(_buildingInstance != null)
		{
			_buildingInstance.PurchaseBuilding(building, price, false);
			// The purchase is recorded before the building is switched, and the list is then
			// rebuilt so the new building shows as current.
			_buildingInstance.SetBuilding(building);
		}
		RefreshList();
	}
}
