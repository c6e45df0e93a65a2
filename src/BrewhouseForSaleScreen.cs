/*
 * Offers the purchase of a new brewhouse plot and, once the purchase is reported, closes itself
 * and opens the purchase ceremony. The purchase listener is attached only while the screen is
 * shown, so the pop and ceremony follow only purchases reported while this screen is visible.
 */
using UnityEngine;

public class BrewhouseForSaleScreen : MonoBehaviour
{
    //
    // Members
    //
    private Screen _screen;

    void Awake()
    {
        _screen = GetComponent<Screen>();

        if (_screen != null)
        {
            _screen.sigShow += OnShow;
            _screen.sigHide += OnHide;
        }
    }

    void OnShow(Screen screen, ScreenTransition transition)
    {
        // set up a handler to hear when they actually purchase the plot
        BrewhouseManager.sigBrewhousePlotPurchased += OnBrewhousePlotPurchased;
    }

    void OnHide(Screen screen, ScreenTransition transition)
    {
        BrewhouseManager.sigBrewhousePlotPurchased -= OnBrewhousePlotPurchased;
    }

    public void PurchaseBrewhouse()
    {
        // The cost comes from the brewhouse Building looked up with argument 1, while the ceremony
        // below uses the one looked up with 0.
        Building building = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, 1);
        float cost = building.GetCurrentCost();

        SingletonBehaviour<BrewhouseManager>.Instance.OnPlotPurchased(cost);
    }

    void OnBrewhousePlotPurchased(Brewhouse brewhouse)
    {
        // Pops first so the ceremony screen opens over whatever lies beneath this screen.
        SingletonBehaviour<ScreenManager>.Instance.Pop();

        Building building = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, 0);

        SingletonBehaviour<BuildingPurchasedScreen>.Instance.ShowCeremonyScreen(building, brewhouse.BuildingInstance.Building);
    }
}
