/*
 * Turns events from many game managers into StatsManager.UpdateStat calls and keeps an overall
 * progress value. Awake subscribes to the managers' static signals, and each handler reports
 * either an increment of 1.0, an amount such as bottles or cash, or a current total or count
 * recomputed from the managers. Overall progress is the ratio of building levels reached to
 * building levels available. It is stored in Transient and broadcast through
 * sigOverallProgressChanged only when it changes. It is recomputed once the app reports it is
 * ready and on every building change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JallaDex;

public class BreweryStatsHelper : SingletonBehaviour<BreweryStatsHelper>
{
    /// <summary>
    /// Starts at -1 in Awake, so the first SetOverallProgress(0) counts as a change.
    /// </summary>
    private float _overallProgress;

    /// <summary>
    /// Static so listeners can subscribe without holding the instance; it receives the new progress
    /// value.
    /// </summary>
    public static Action<float> sigOverallProgressChanged;
    /// <summary>
    /// Key under which the progress is published to Transient.
    /// </summary>
    private string _overallProgressTransient = "OVERALL_PROGRESS";

    public float OverallProgress { get { return _overallProgress; } }

    protected override void Awake()
    {
        base.Awake();

        // This is the only subscription removed again, in OnLoadingComplete, making the app-ready
        // handling one-shot.
        AppManager.sigAppMainReady += OnLoadingComplete;
        PersistenceManager.sigAfterRestoreState += OnAfterRestoreState;
        RecipeManager.sigRecipeStateChanged += OnRecipeStateChanged;
        RecipeManager.sigPrototypePurchasedChanged += OnPrototypePurchasedChanged;
        BrewhouseManager.sigBrewhouseStateChanged += OnBrewhouseStateChanged;
        BrewhouseManager.sigBrewhousePlotPurchased += OnBrewhousePlotPurchased;
        BrewhouseManager.sigBrewingTimeSkipped += OnBrewingTimeSkipped;
        BuildingManager.sigBuildingChanged += OnBuildingChanged;
        BuildingManager.sigBuildingPurchased += OnBuildingPurchased;
        BottlerManager.sigBottleButtonPressed += OnBottleButtonPressed;
        BottlerManager.sigBottlingComplete += OnBottlingCompleted;
        ShipmentManager.sigShipmentStarted += OnShipmentStarted;
        ShipmentManager.sigShipmentCompleted += OnShipmentCompleted;
        ShipmentManager.sigShipmentTimeSkipped += OnShipmentTimeSkipped;
        DistributionManager.sigBottlesSold += OnBottlesSoldFromPub;
        WarehouseManager.sigBottlesSold += OnBottlesSold;
        WarehouseManager.sigFireSale += OnFireSale;
        WarehouseManager.sigStockCountChanged += OnWarehouseStockCountChanged;
        WarehouseManager.sigRecipeCountChanged += OnWarehouseRecipeCountChanged;
        UpgradeManager.sigUpgradeLevelIncremented += OnUpgradeLevelIncremented;
        UpgradeManager.sigUpgradeCompleted += OnUpgradeCompleted;
        ResearchManager.sigResearchTimeSkipped += OnResearchTimeSkipped;
        TrainObject.sigTrainSpotted += OnTrainSpotted;

        _overallProgress = -1.0f;
        // Because of the -1 sentinel, this publishes 0 to Transient and to listeners at startup.
        SetOverallProgress(0.0f);
    }

    private void OnLoadingComplete()
    {
        AppManager.sigAppMainReady -= OnLoadingComplete;

        UpdatePurchasedPrototypes();
        UpdateOverallProgress();
    }

    private void OnAfterRestoreState()
    {
        // After a restore, the purchased count is rebuilt from the restored prototypes; overall
        // progress is not recomputed here.
        UpdatePurchasedPrototypes();
    }

    private void OnRecipeStateChanged(Recipe recipe, RecipeState recipeState)
    {
        // Only recipes reaching Final count; one above level 1 also counts as an improvement, and
        // every final recipe reports its score.
        if (recipeState == RecipeState.Final)
        {
            if (recipe.Level > 1)
            {
                StatsManager.UpdateStat("STAT_RECIPES_IMPROVED", 1.0);
            }

            StatsManager.UpdateStat("STAT_MAX_RECIPE_SCORE", recipe.Score);
        }
    }

    private void OnPrototypePurchasedChanged(Prototype prototype, bool purchased)
    {
        if (prototype.CurrentRecipe != null)
        {
            StatsManager.UpdateStat("STAT_MAX_RECIPE_SCORE", prototype.CurrentRecipe.Score);
        }

        // The score is still reported during a restore or reset, but the recount is skipped;
        // OnAfterRestoreState recounts once a restore is done.
        if (PersistenceManager.IsRestoring || PersistenceManager.IsResetting)
        {
            return;
        }

        UpdatePurchasedPrototypes();
    }

    private void UpdatePurchasedPrototypes()
    {
        int recipesPurchased = 0;
        // Reports the full number of purchased prototypes, not an increment.
        SingletonBehaviour<RecipeManager>.Instance.Prototypes.ForEach(x => { if (x.IsPurchased) { recipesPurchased++; } });
        StatsManager.UpdateStat("STAT_RECIPES_PURCHASED", recipesPurchased);
    }

    private void OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState brewhouseState)
    {
        // Counts brewhouses that are busy right now, ignoring the brewhouse that fired the signal;
        // for example, three brewhouses in Brewing, Maturing and another state give 2.
        int beersBrewed = 0;

        List<Brewhouse> brewhouses = SingletonBehaviour<BrewhouseManager>.Instance.Brewhouses;
        for (int i = 0; i < brewhouses.Count; i++)
        {
            // Empty slots in the brewhouse list are skipped.
            if (brewhouses[i] == null)
            {
                continue;
            }

            switch (brewhouses[i].State)
            {
                case BrewhouseState.Brewing:
                case BrewhouseState.Maturing:
                case BrewhouseState.ReadyForBottling:
                    beersBrewed++;
                    break;
            }
        }

        StatsManager.UpdateStat("STAT_BEERS_BREWED_CONCURRENTLY", beersBrewed);
    }

    private void OnBrewhousePlotPurchased(Brewhouse brewhouse)
    {
        int startingBrewhouseIx = SingletonBehaviour<BrewhouseManager>.Instance.StartingBrewhouseIx;

        // The starting brewhouse does not count as a purchased one, but it is included in the
        // owned total below.
        if (brewhouse.Index != startingBrewhouseIx)
        {
            StatsManager.UpdateStat("STAT_BREWHOUSES_PURCHASED", 1.0);
        }

        int brewhouses = SingletonBehaviour<BuildingManager>.Instance.GetBuildingCount(BuildingType.BLD_BREWHOUSE, 1);
        StatsManager.UpdateStat("STAT_BREWHOUSES_OWNED", brewhouses);
    }

    private void OnBuildingChanged(BuildingInstance buildingInstance, Building building)
    {
        int minBuildingLevel = SingletonBehaviour<BuildingManager>.Instance.GetMinBuildingLevel();
        StatsManager.UpdateStat("STAT_MIN_BUILDING_LEVEL", minBuildingLevel);

        // A null instance still updates the minimum level and the progress; the pub level is
        // reported as the seller building's Index.
        if (buildingInstance != null && buildingInstance.BuildingType == BuildingType.BLD_SELLER)
        {
            StatsManager.UpdateStat("STAT_PUB_LEVEL", building.Index);
        }

        UpdateOverallProgress();
    }

    private void OnBuildingPurchased(BuildingInstance buildingInstance, Building building, float price, bool defaultBuilding)
    {
        // Buildings granted by default record no purchase stats at all.
        if (defaultBuilding)
        {
            return;
        }

        // Any type other than a brewhouse or vehicle counts as an upgrade. A brewhouse counts as
        // one only above Index 1, otherwise as a plot purchase, and a vehicle never counts.
        bool buildingUpgrade = true;

        switch (buildingInstance.BuildingType)
        {
            case BuildingType.BLD_BREWHOUSE:
                buildingUpgrade &= (building.Index > 1);

                if (buildingUpgrade)
                {
                    StatsManager.UpdateStat("STAT_BREWHOUSES_UPGRADED", 1.0);
                }
                else
                {
                    StatsManager.UpdateStat("STAT_BREWHOUSE_PLOTS_PURCHASED", 1.0);
                }
                break;
            case BuildingType.BLD_VEHICLE:
                buildingUpgrade = false;

                StatsManager.UpdateStat("STAT_VEHICLES_PURCHASED", 1.0);

                int vehicles = SingletonBehaviour<BuildingManager>.Instance.GetBuildingCount(BuildingType.BLD_VEHICLE, 0);
                StatsManager.UpdateStat("STAT_VEHICLES_OWNED", vehicles);
                break;
        }

        if (buildingUpgrade)
        {
            StatsManager.UpdateStat("STAT_BUILDINGS_UPGRADED", 1.0);
        }

        // Cash goes to the building spend for every brewhouse purchase, plot or upgrade, and for
        // other upgrades, but never for vehicles.
        if (buildingInstance.BuildingType == BuildingType.BLD_BREWHOUSE || buildingUpgrade)
        {
            StatsManager.UpdateStat("STAT_CASH_BUILDINGS", price);
        }

        // Incremented for every non-default purchase, vehicles included.
        StatsManager.UpdateStat("STAT_PIGGY_BANK", 1.0);
    }

    private void OnBottleButtonPressed()
    {
        StatsManager.UpdateStat("STAT_BOTTLER_TAPS", 1.0);
    }

    private void OnBottlingCompleted(Brewhouse brewhouse)
    {
        StatsManager.UpdateStat("STAT_BATCHES_BREWED", 1.0);
    }

    private void OnShipmentStarted(Shipment shipment)
    {
        // The same amount is added to the shipped total and offered to the largest-delivery stat.
        StatsManager.UpdateStat("STAT_BOTTLES_SHIPPED", shipment.Amount);
        StatsManager.UpdateStat("STAT_MAX_BOTTLES_IN_DELIVERY", shipment.Amount);
        StatsManager.UpdateStat("STAT_DELIVERIES_STARTED", 1.0);
    }

    private void OnShipmentCompleted(Shipment shipment)
    {
        StatsManager.UpdateStat("STAT_BOTTLES_DELIVERED", shipment.Amount);
        StatsManager.UpdateStat("STAT_DELIVERIES_COMPLETED", 1.0);
        StatsManager.UpdateStat("STAT_CASH_DELIVERIES", shipment.Reward);
    }

    private void OnBottlesSoldFromPub(Recipe recipe, int amount)
    {
        StatsManager.UpdateStat("STAT_BOTTLES_SOLD_PUB", amount);
    }

    private void OnBottlesSold(Recipe recipe, int amount)
    {
        StatsManager.UpdateStat("STAT_BOTTLES_SOLD", amount);
    }

    private void OnFireSale(Recipe recipe, int amount, double salePrice)
    {
        StatsManager.UpdateStat("STAT_BOTTLES_SOLD_FIRE_SALE", amount);
        StatsManager.UpdateStat("STAT_CASH_FIRE_SALE", salePrice);
    }

    private void OnWarehouseStockCountChanged(double amount)
    {
        StatsManager.UpdateStat("STAT_MAX_BOTTLES_IN_STOCK", amount);
    }

    private void OnWarehouseRecipeCountChanged(int count)
    {
        StatsManager.UpdateStat("STAT_MAX_RECIPES_IN_STOCK", count);
    }

    private void OnUpgradeLevelIncremented(Upgrade upgrade, float price)
    {
        StatsManager.UpdateStat("STAT_CASH_UPGRADES", price);
    }

    private void OnUpgradeCompleted(Upgrade upgrade)
    {
        // Upgrades whose cost stat is neither of these two are not counted as completed.
        if (upgrade.CostStat == "STAT_CASH")
        {
            StatsManager.UpdateStat("STAT_COMMON_UPGRADES_COMPLETED", 1.0);
        }
        else if (upgrade.CostStat == "STAT_GOLD_CAPS")
        {
            StatsManager.UpdateStat("STAT_PREMIUM_UPGRADES_COMPLETED", 1.0);
        }
    }

    private void OnResearchTimeSkipped(float deltaTime, SkipTimeMethod method)
    {
        // Skipped time is recorded for every method; only VideoAd and Caps also have their own
        // counters.
        StatsManager.UpdateStat("STAT_RESEARCH_TIME_SKIPPED", deltaTime);

        if (method == SkipTimeMethod.VideoAd)
        {
            StatsManager.UpdateStat("STAT_RESEARCH_SKIPPED_VIDEO_AD", 1.0);
        }

        if (method == SkipTimeMethod.Caps)
        {
            StatsManager.UpdateStat("STAT_RESEARCH_SKIPPED_CAPS", 1.0);
        }
    }

    private void OnBrewingTimeSkipped(Brewhouse brewhouse, float deltaTime, SkipTimeMethod method)
    {
        StatsManager.UpdateStat("STAT_BREWING_TIME_SKIPPED", deltaTime);

        if (method == SkipTimeMethod.VideoAd)
        {
            StatsManager.UpdateStat("STAT_BREWING_SKIPPED_VIDEO_AD", 1.0);
        }

        if (method == SkipTimeMethod.Caps)
        {
            StatsManager.UpdateStat("STAT_BREWING_SKIPPED_CAPS", 1.0);
        }
    }

    private void OnShipmentTimeSkipped(Shipment shipment, float deltaTime, SkipTimeMethod method)
    {
        StatsManager.UpdateStat("STAT_DELIVERY_TIME_SKIPPED", deltaTime);

        if (method == SkipTimeMethod.VideoAd)
        {
            StatsManager.UpdateStat("STAT_DELIVERY_SKIPPED_VIDEO_AD", 1.0);
        }

        if (method == SkipTimeMethod.Caps)
        {
            StatsManager.UpdateStat("STAT_DELIVERY_SKIPPED_CAPS", 1.0);
        }
    }

    private void UpdateOverallProgress()
    {
        // Before the app is initialised the progress keeps its current value.
        if (!AppManager.IsInitialised)
        {
            return;
        }

        double totalBuildingIndex = 0.0;
        double totalBuildingCount = 0.0;

        // Each slot adds levelCount/SlotsCount to the total and its instance's
        // BuildingIndex/SlotsCount to the reached amount. Per type this sums to the level count
        // and to the mean index over slots. For example, 4 levels and 2 slots with indices 2 and
        // empty give 4 and 1.
        foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
        {
            int levelCount = SingletonBehaviour<BuildingManager>.Instance.GetBuildingLevels(type);
            BuildingTypeInfo typeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(type);
            for (int i = 0; i < typeInfo.SlotsCount; ++i)
            {
                BuildingInstance instance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(type, i);

                totalBuildingCount += (double)levelCount / typeInfo.SlotsCount;
                totalBuildingIndex += instance != null ? (double)instance.BuildingIndex / typeInfo.SlotsCount : 0.0;
            }
        }

        // Reached over available across all types; for example, totals of 1 and 4 from the sole
        // type give 0.25.
        float overallProgress = (float)(totalBuildingIndex / totalBuildingCount);
        SetOverallProgress(overallProgress);
    }

    private void OnTrainSpotted(TrainObject train)
    {
        Screen currentScreen = SingletonBehaviour<ScreenManager>.Instance.Screen;
        // Trainspotting counts only while the main screen is the current screen and is shown.
        if (currentScreen == SingletonBehaviour<MainScreen>.Instance.Screen && currentScreen.IsShown)
        {
            StatsManager.UpdateStat("STAT_TRAINSPOTTING", 1.0);
        }
    }

    private void SetOverallProgress(float overallProgress)
    {
        // The exact float comparison means that setting an identical value neither writes
        // Transient nor notifies listeners.
        if (_overallProgress != overallProgress)
        {
            _overallProgress = overallProgress;
            Transient.SetFloat(_overallProgressTransient, _overallProgress);

            if (sigOverallProgressChanged != null)
            {
                sigOverallProgressChanged.Invoke(_overallProgress);
            }
        }
    }
}
