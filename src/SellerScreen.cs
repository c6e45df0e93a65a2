/*
 * Publishes pub sales progress to the Transient store while the seller screen is shown. When the
 * screen shows, it subscribes to the distribution manager's bottles-sold signal and to the seller
 * building's change signal, and pushes the current values at once. When it hides, it unsubscribes
 * from both. Each update takes the cost of the next building level as the bottles-sold target and
 * writes the bottles sold, the progress and an upgrade-available flag.
 */
using JallaDex;
using UnityEngine;
using UnityEngine.UI;

public class SellerScreen : SingletonBehaviour<SellerScreen>
{
    private Screen _screen;
    private BuildingInstance _sellerBuilding;

    private double _bottlesSold;
    private double _nextTarget;

    protected override void Awake()
    {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigHide += OnScreenHide;
        }

        // Init runs only when the app signals main ready. Until then _sellerBuilding stays null
        // and ConnectActions skips the building subscription.
        AppManager.sigAppMainReady += Init;
    }

    private void Init()
    {
        _sellerBuilding = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0);
    }

    private void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        if (TownController.Instance != null)
        {
            TownController.Instance.ToggleCameraBlur(false);
        }

        ConnectActions();
    }

    private void OnScreenHide(Screen screen, ScreenTransition transition)
    {
        DisconnectActions();
    }

    private void ConnectActions()
    {
        DistributionManager.sigPubBottlesSoldChanged += OnBottlesSoldChanged;
        OnBottlesSoldChanged(DistributionManager.Instance.PubBottlesSold);

        if(_sellerBuilding != null)
        {
            _sellerBuilding.sigBuildingChanged += OnSellerBuildingChanged;

            OnSellerBuildingChanged(_sellerBuilding, _sellerBuilding.Building);
        }
    }

    private void DisconnectActions()
    {
        DistributionManager.sigPubBottlesSoldChanged -= OnBottlesSoldChanged;

        if (_sellerBuilding != null)
        {
            _sellerBuilding.sigBuildingChanged -= OnSellerBuildingChanged;
        }
    }

    private void OnSellerBuildingChanged(BuildingInstance buildingInstance, Building building)
    {
        // The cost of the next building level (Index + 1) becomes the bottles-sold target. At the
        // last level there is no next building, so the target becomes -1.
        // RefreshUpgradeAvailableTransient then reports no upgrade and leaves PUB_PROGRESS and
        // PUB_NEXT_UPGRADE_TARGET at their last values.
        var nextBuilding = BuildingManager.Instance.GetBuilding(buildingInstance.BuildingType, building.Index + 1);
        if(nextBuilding != null)
        {
            _nextTarget = nextBuilding.Cost;

            Transient.SetDouble("PUB_NEXT_UPGRADE_TARGET", _nextTarget);
        }
        else
        {
            _nextTarget = -1;
        }

        RefreshUpgradeAvailableTransient();
    }

    private void OnBottlesSoldChanged(double bottlesSold)
    {
        _bottlesSold = bottlesSold;

        Transient.SetDouble("PUB_BOTTLES_SOLD", _bottlesSold);

        RefreshUpgradeAvailableTransient();
    }

    private void RefreshUpgradeAvailableTransient()
    {
        bool serverUpgradeAvailable = false;

        // A negative target means no further level, so only the availability flag is written, as
        // false.
        if (_nextTarget >= 0)
        {
            serverUpgradeAvailable = _bottlesSold >= _nextTarget;

            // Progress is bottles sold divided by the target, clamped to 0..1. For example, 150
            // sold against a 200 target gives 0.75, while 250 sold gives 1 and also sets the
            // upgrade as available.
            float progress = Mathf.Clamp01((float)(_bottlesSold / _nextTarget));
            Transient.SetFloat("PUB_PROGRESS", progress);
        }

        Transient.SetBool("PUB_UPGRADE_AVAILABLE", serverUpgradeAvailable);
    }
}
