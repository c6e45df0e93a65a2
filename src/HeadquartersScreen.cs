/*
 * Publishes headquarters progress into Transient values while its screen is shown. Awake hooks the
 * screen events and defers the distributor building lookup until the app's main-ready signal. On
 * show it subscribes to the bottles-sold, building and situation signals and calls each handler
 * once with the current value, so the Transient values are fresh; on hide it unsubscribes. Bottles
 * sold and the next upgrade cost together feed the upgrade-available flag and the progress value.
 */
using System;
using UnityEngine;

public class HeadquartersScreen : SingletonBehaviour<HeadquartersScreen> {
    Screen _screen;
    BuildingInstance _buildingInstance;
    double _bottlesSold;
    double _nextTarget = -1;

    public Screen Screen => _screen;

    protected override void Awake () {
        base.Awake();
        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
            _screen.sigShowCompleted += OnScreenShowCompleted;
            _screen.sigHide += OnScreenHide;
        }
        AppManager.sigAppMainReady += Init;
    }

    void Init() {
        _buildingInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0);
    }

    void OnScreenShow(Screen screen, ScreenTransition transition) {
        if (TownController.Instance != null) {
            TownController.Instance.ToggleCameraBlur(false);
        }
        ConnectActions();
        if (transition == ScreenTransition.FadeIn) {
            // Only on a fade-in show does an active situation put the situation screen on top.
            if (SituationManager.Instance.Situation != null) {
                var situationScreen = Transient.GetObject<Screen>("SCREEN_SITUATION");
                ScreenManager.Instance.Push(situationScreen);
            }
        }
    }

    void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
    }

    void OnScreenHide(Screen screen, ScreenTransition transition) {
        DisconnectActions();
    }

    void ConnectActions() {
        DistributionManager.sigTotalBottlesSoldChanged += OnBottlesSoldChanged;
        OnBottlesSoldChanged(DistributionManager.Instance.TotalBottlesSold);
        // The instance stays null if the screen is shown before Init has run, so the building
        // hooks are skipped.
        if (_buildingInstance != null) {
            _buildingInstance.sigBuildingChanged += OnBuildingChanged;
            OnBuildingChanged(_buildingInstance, _buildingInstance.Building);
        }
        SituationManager.sigSituationChanged += OnSituationChanged;
        OnSituationChanged(SituationManager.Instance.Situation);
    }

    void DisconnectActions() {
        DistributionManager.sigTotalBottlesSoldChanged -= OnBottlesSoldChanged;
        if (_buildingInstance != null) {
            _buildingInstance.sigBuildingChanged -= OnBuildingChanged;
        }
        SituationManager.sigSituationChanged -= OnSituationChanged;
    }

    void OnBuildingChanged(BuildingInstance buildingInstance, Building building) {
        // The next level's cost becomes the upgrade target; with no next level the target is -1,
        // which the refresh treats as no upgrade.
        var nextBuilding = BuildingManager.Instance.GetBuilding(buildingInstance.BuildingType, building.Index + 1);
        if (nextBuilding != null) {
            _nextTarget = nextBuilding.Cost;
            Transient.SetDouble("HQ_NEXT_UPGRADE_TARGET", _nextTarget);
        } else {
            _nextTarget = -1;
        }
        RefreshUpgradeAvailableTransient();
    }

    void OnSituationChanged(Situation situation) {
        Transient.SetObject<Situation>("HEADQUARTERS_SITUATION", situation);
    }

    void OnBottlesSoldChanged(double bottlesSold) {
        _bottlesSold = bottlesSold;
        Transient.SetDouble("HQ_BOTTLES_SOLD", _bottlesSold);
        RefreshUpgradeAvailableTransient();
    }

    void RefreshUpgradeAvailableTransient() {
        var upgradeAvailable = false;
        // Progress is the ratio of sold to target, clamped to 0..1: 750 sold against 1000 gives
        // 0.75 and no upgrade, and 1200 gives 1 and an upgrade. With a negative target the
        // progress value is not written.
        if (_nextTarget >= 0.0) {
            upgradeAvailable = _bottlesSold >= _nextTarget;
            var progress = Mathf.Clamp01((float)(_bottlesSold / _nextTarget));
            Transient.SetFloat("HQ_PROGRESS", progress);
        }
        Transient.SetBool("HQ_UPGRADE_AVAILABLE", upgradeAvailable);
    }
}
