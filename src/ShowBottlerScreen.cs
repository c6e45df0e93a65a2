/*
 * When clicked, shows the upgrade screen for the bottler building, and does nothing if none
 * exists.
 */
using UnityEngine;

public class ShowBottlerScreen : OnClickHandler
{
    protected override void OnClick()
    {
        BuildingInstance building = BottlerManager.Instance.BottlerBuilding;
        if (building != null)
        {
            BuildingUpgradeScreen.Instance.Show(building);
        }
    }
}
