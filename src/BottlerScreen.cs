/*
 * Acts as a pass-through screen. Pushing it opens the building upgrade screen for the bottler on
 * the brewhouse plot. Coming back to it by a pop pops it again straight away, so the player lands
 * on the screen beneath it.
 */
using UnityEngine;

public class BottlerScreen : SingletonBehaviour<BottlerScreen>
{
    //
    // Members
    //
    private Screen _screen;

    protected override void Awake()
    {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
        }
    }

    void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        if (transition == ScreenTransition.Push)
        {
            BuildingInstance buildingInstance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_BOTTLER, BuildingPlotId.BREWHOUSE);
            SingletonBehaviour<BuildingUpgradeScreen>.Instance.Show(buildingInstance);
        }
        else if (transition == ScreenTransition.Pop)
        {
            SingletonBehaviour<ScreenManager>.Instance.Pop();
        }
    }
}
