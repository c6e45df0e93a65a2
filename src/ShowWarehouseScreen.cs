/*
 * When clicked, shows the upgrade screen for the warehouse building, and does nothing if none
 * exists.
 */
using UnityEngine;

public class ShowWarehouseScreen : OnClickHandler
{
    protected override void OnClick()
    {
        BuildingInstance building = BreweryManager.Instance.WarehouseBuilding;
        if (building != null)
        {
            BuildingUpgradeScreen.Instance.Show(building);
        }
    }
}
