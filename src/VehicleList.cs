/// <summary>
/// Lists one item per vehicle slot, taking the count from distributor slot 0's value including
/// upgrades. It rebuilds whenever a vehicle or distributor building changes while the list is
/// enabled.
/// </summary>
public class VehicleList : BaseList<VehicleListItem> {

    #region Unity

    protected override void Awake() {
        base.Awake();
    }

    void OnEnable() {
        BuildingManager.sigBuildingChanged += OnBuildingChanged;
    }

    void OnDisable() {
        BuildingManager.sigBuildingChanged -= OnBuildingChanged;
    }

    #endregion

    #region buildings

    void OnBuildingChanged(BuildingInstance instance, Building building) {
        // Distributor changes matter because they decide how many vehicle slots are listed.
        if (instance.BuildingType == BuildingType.BLD_VEHICLE || instance.BuildingType == BuildingType.BLD_DISTRIBUTOR) {
            RefreshList();
        }
    }

    #endregion

    #region BaseList

    public override void RefreshList() {
        if (_listContent == null) {
            return;
        }

        if (BuildingManager.Instance == null) {
            return;
        }

        Clear();

        BuildingInstance distributorInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0);
        // The value is truncated to an int, so 3.7 lists 3 vehicles. Whatever GetBuildingInstance
        // returns for each slot is handed to that slot's item.
        int total = (int)distributorInstance.GetCurrentValueWithUpgrades();

        for (int ix = 0; ix < total; ++ix) {
            BuildingInstance instance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, ix);
            VehicleListItem listItem = SpawnItem();
            listItem.SetBuildingInstance(instance);
        }
    }

    #endregion
}
