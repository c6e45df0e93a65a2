/*
 * Sells bottles from pub storage through one Distributor per recipe prototype. Each distributor is
 * ticked with the seller building's sales rate while the manager is active. The manager keeps pub
 * and total bottles-sold counters that send a signal only when their value changes. It also fills
 * the vehicle slots from the distributor building's value and sets the pub storage cap from the
 * seller building. Init must follow OnJallaDexInitialised, because storage is only found there.
 * Persistence stores the distribution flow string and both counters, and RestorePassedTime replays
 * offline time as one tick and records the cash and stock difference.
 */
using UnityEngine;
using System.Collections.Generic;
using JallaDex;

public class DistributionManager : SingletonBehaviour<DistributionManager>
{
    /// <summary>
    /// Null until OnJallaDexInitialised finds "FLOW_DISTRIBUTION". RestoreState uses it without a
    /// null check.
    /// </summary>
    private Flow _flow = null;
    /// <summary>
    /// The pub storage node that distributors sell from and consignments fill; every stock helper
    /// returns 0 or false while it is null.
    /// </summary>
    private Storage _pubStorage = null;
    private BuildingInstance _sellerBuildingInstance = null;
    private BuildingInstance _distributionBuildingInstance = null;
    private bool _active = false;
    /// <summary>
    /// Results of the last RestorePassedTime, kept until ResetPassedTimeValues clears them.
    /// </summary>
    private double _passedTimeCashEarned = 0;
    private int _passedTimeBottlesSold = 0;
    private double _totalBottlesSold = 0;
    private double _pubBottlesSold = 0;
    private string _flowPersistenceId = "DISTRIBUTION_FLOW_STATE";

    /// <summary>
    /// One distributor per RecipeManager prototype, created in InitDistributors.
    /// </summary>
    private List<Distributor> _distributors = new List<Distributor>();

    // Signals
    public static System.Action<Recipe, int> sigBottlesSold;
    public static System.Action<double> sigPubBottlesSoldChanged;
    public static System.Action<double> sigTotalBottlesSoldChanged;


    // Properties
    public double PassedTimeCashEarned { get { return _passedTimeCashEarned; } }
    public int PassedTimeBottlesSold { get { return _passedTimeBottlesSold; } }
    public double TotalBottlesSold { get { return _totalBottlesSold; } }
    public double PubBottlesSold { get { return _pubBottlesSold; } }


    protected override void Awake()
    {
        base.Awake();

        // Init reads _pubStorage through OnSellerBuildingChanged, so the jalladex must be
        // initialised before the main load for the storage cap to be set.
        AppManager.sigAppMainLoad.Add(Init, 4);
        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 2);
        PersistenceManager.sigResetState.Add(ResetState, 2);
        ShipmentManager.sigShipmentHeadingHome += OnShipmentHeadingHome;
        ShipmentManager.sigShipmentCompleted += OnShipmentCompleted;
        WarehouseManager.sigFireSale += OnFireSale;
        BreweryManager.sigResetBrewery.Add(ResetBrewery, 2);
        
        PersistenceManager.sigRestorePassedTime += RestorePassedTime;
        JallaDexManager.sigFlowInitialised += OnJallaDexInitialised;
    }

    private void OnJallaDexInitialised(JallaDexManager jallaDexManager)
    {
        // When the craft data loads and JallaDex structures are available - cache them for easy access
        _flow = Transient.GetObject<Flow>("FLOW_DISTRIBUTION");
        if (_flow == null)
        {
            Debug.LogError("DistributionManager.OnJallaDexInitialised - Unable to find distribution flow!");
        }

        _pubStorage = Transient.GetObject<Storage>("PUB_STORAGE_NODE");
        if (_pubStorage == null)
        {
            Debug.LogError("DistributionManager.OnJallaDexInitialised - Unable to find pub storage node!");
        }
    }

    private void Init()
    {
        _sellerBuildingInstance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0);
        // The storage cap is applied once now and again whenever the seller building changes.
        _sellerBuildingInstance.sigBuildingChanged += OnSellerBuildingChanged;
        OnSellerBuildingChanged(_sellerBuildingInstance, _sellerBuildingInstance.Building);

        // The distribution instance must be set before UpdateDefaultVehicles, which reads its
        // value and building.
        _distributionBuildingInstance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0);
        _distributionBuildingInstance.sigBuildingChanged += OnDistributionBuildingChanged;

        InitDistributors();
        UpdateDefaultVehicles();

        // SetActive(true) subscribes Tick to AppManager.sigTick, so distributors begin selling
        // only after the setup above.
        SetActive(true);
    }

    private void OnDistributionBuildingChanged(BuildingInstance instance, Building building)
    {
        UpdateDefaultVehicles();
    }

    /// <summary>
    /// Appends a distributor per prototype and routes each one's sales into OnBottlesSold.
    /// </summary>
    private void InitDistributors()
    {
        List<Prototype> protos = SingletonBehaviour<RecipeManager>.Instance.Prototypes;
        for (int i = 0; i < protos.Count; ++i)
        {
            Distributor distro = new Distributor(protos[i]);
            distro.sigBottlesSold += OnBottlesSold;
            _distributors.Add(distro);
        }
    }

    /// <summary>
    /// Sends the signal only when the value actually changes, so setting the same value again is
    /// silent.
    /// </summary>
    public void SetPubBottlesSold(double pubBottlesSold)
    {
        if (_pubBottlesSold != pubBottlesSold)
        {
            _pubBottlesSold = pubBottlesSold;
            
            if (sigPubBottlesSoldChanged != null)
            {
                sigPubBottlesSoldChanged(_pubBottlesSold);
            }
        }
    }

    public void SetTotalBottlesSold(double totalBottlesSold)
    {
        if (_totalBottlesSold != totalBottlesSold)
        {
            _totalBottlesSold = totalBottlesSold;
            
            if (sigTotalBottlesSoldChanged != null)
            {
                sigTotalBottlesSoldChanged(_totalBottlesSold);
            }
        }
    }

    /// <summary>
    /// Only positive amounts add to the counters, but the signal is passed on for every amount.
    /// </summary>
    private void OnBottlesSold(Recipe recipe, int amount)
    {
        if (amount > 0)
        {
            SetPubBottlesSold(_pubBottlesSold + amount);
            SetTotalBottlesSold(_totalBottlesSold + amount);
        }

        // Pass on signal
        if (sigBottlesSold != null)
        {
            sigBottlesSold(recipe, amount);
        }
    }

    /// <summary>
    /// Clears the flow, zeroes both counters, rebuilds the vehicles and, once Init has run, applies
    /// the storage cap again.
    /// </summary>
    private void ResetState()
    {
        if (_flow != null)
        {
            _flow.Clear();
        }

        SetPubBottlesSold(0.0f);
        SetTotalBottlesSold(0.0f);
        
        UpdateDefaultVehicles();

        if (_sellerBuildingInstance != null)
        {
            OnSellerBuildingChanged(_sellerBuildingInstance, _sellerBuildingInstance.Building);
        }
    }

    private void OnShipmentHeadingHome(Shipment shipment)
    {
        // Recycle vehicles
        if (shipment.Vehicle != null)
        {
            RandomiseVehicle(shipment.Vehicle);
        }
    }

    /// <summary>
    /// Shipments without a vehicle are consignments: each slot's amount goes into the pub storage
    /// packet for its recipe, and a packet is created when none exists.
    /// </summary>
    private void OnShipmentCompleted(Shipment shipment)
    {
        // Vehicles take it directly from the vehicle, for consignments we add the products this way
        if (shipment.Vehicle == null)
        {
            for (int i = 0; i < shipment.Slots.Count; ++i)
            {
                ShipmentSlot slot = shipment.Slots[i];
                Packet packet = _pubStorage.FindOrCreatePacket(slot.Recipe.Id);
                packet.AddAmount(slot.Amount);
            }
        }
    }

    /// <summary>
    /// Fire sales count toward the total bottles sold but not the pub count.
    /// </summary>
    private void OnFireSale(Recipe recipe, int amount, double price)
    {
        SetTotalBottlesSold(_totalBottlesSold + amount);
    }

    private void SaveState(PersistedState persistedState)
    {
        // The flow string is written only when the flow was found; the counters are always
        // written.
        if (_flow != null)
        {
            string result = _flow.SaveStateToString();
            persistedState.SetString(_flowPersistenceId, result);
        }

        persistedState.SetDouble("PUB_BOTTLES_SOLD", _pubBottlesSold);
        persistedState.SetDouble("TOTAL_BOTTLES_SOLD", _totalBottlesSold);
    }

    private void RestoreState(PersistedState persistedState)
    {
        // A missing key gives null for the flow string and 0 for each counter.
        string stateString = persistedState.GetString(_flowPersistenceId, null);
        _flow.RestoreStateFromString(stateString);

        double pubBottlesSold = persistedState.GetDouble("PUB_BOTTLES_SOLD", 0);
        SetPubBottlesSold(pubBottlesSold);

        double totalBottlesSold = persistedState.GetDouble("TOTAL_BOTTLES_SOLD", 0);
        SetTotalBottlesSold(totalBottlesSold);
    }

    private void Tick(float deltaTime)
    {
        TickDistributors(deltaTime);
    }

    /// <summary>
    /// Simulates the time passed while the game was closed as a single tick, then measures the
    /// result from the lifetime cash stat and pub stock.
    /// </summary>
    private void RestorePassedTime(float deltaTime)
    {
        double beforeCash = StatsManager.ValueForStat("LIFETIME.STAT_CASH");
        int beforeStock = GetTotalPubStock();

        TickDistributors(deltaTime);

        double afterCash = StatsManager.ValueForStat("LIFETIME.STAT_CASH");
        int afterStock = GetTotalPubStock();

        _passedTimeCashEarned = afterCash - beforeCash;
        // Counted as the drop in pub stock, which is what the distributors sell from.
        _passedTimeBottlesSold = beforeStock - afterStock;
    }

    /// <summary>
    /// Passes every distributor the same deltaTime and the seller's current sales rate.
    /// </summary>
    public void TickDistributors(float deltaTime)
    {
        for (int i = 0; i < _distributors.Count; ++i)
        {
            float baseSalesRate = GetSellerBuildingSalesRate();
            _distributors[i].Tick(deltaTime, baseSalesRate);
        }
    }

    public void ResetPassedTimeValues()
    {
        _passedTimeCashEarned = 0;
        _passedTimeBottlesSold = 0;
    }

    /// <summary>
    /// The guard makes repeated calls with the same value do nothing, so Tick is never subscribed
    /// twice.
    /// </summary>
    public void SetActive(bool active)
    {
        if (_active != active)
        {
            if (_active)
            {
                AppManager.sigTick -= Tick;
            }

            _active = active;

            if (_active)
            {
                AppManager.sigTick += Tick;
            }
        }
    }

    /// <summary>
    /// The distributor building's value, truncated to int, gives how many vehicle slots get a
    /// vehicle. For example, 5 slots and a value of 2.0 randomise slots 0 and 1 and clear slots 2
    /// to 4. Occupied slots below the count are randomised again as well.
    /// </summary>
    private void UpdateDefaultVehicles()
    {
        BuildingTypeInfo vehicleBuildingTypeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(BuildingType.BLD_VEHICLE);
        int slotsCount = vehicleBuildingTypeInfo.SlotsCount;

        int distroCount = (int)_distributionBuildingInstance.GetCurrentValueWithUpgrades();
        for (int i = 0; i < slotsCount; ++i)
        {
            BuildingInstance instance = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, i);
            if (i < distroCount)
            {
                RandomiseVehicle(instance);
            }
            else
            {
                instance.SetBuilding(null);
            }
        }
    }

    private void RandomiseVehicle(BuildingInstance instance)
    {
        Building distributionBuilding = _distributionBuildingInstance.Building;
        int minVehicle = distributionBuilding.GetInt("minVehicle");
        int maxVehicle = distributionBuilding.GetInt("maxVehicle");
        // Random.Range with ints excludes its upper bound, hence +1. For example, minVehicle 1 and
        // maxVehicle 3 pick 1, 2 or 3.
        int vehicleIx = Random.Range(minVehicle, maxVehicle + 1);
        Building vehicleBuilding = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_VEHICLE, vehicleIx);
        if (vehicleBuilding != null)
        {
            Debug.LogFormat("RandomiseVehicle - Spawning vehicle {0} in slot {1}", vehicleBuilding.Id, instance.SlotIx);
        }
        else
        {
            Debug.LogFormat("RandomiseVehicle - Vehicle is NULL! vehicleIx={0}", vehicleIx);
        }
        // The result is assigned even when no vehicle building exists at that index, leaving the
        // slot with a null building.
        instance.SetBuilding(vehicleBuilding);
    }

    private void ResetBrewery()
    {
        ResetState();
        UpdateDefaultVehicles();
    }

    /// <summary>
    /// Reads the distributor instance from BuildingManager each time, with the same truncation
    /// UpdateDefaultVehicles uses.
    /// </summary>
    public int GetVehicleSlotCount()
    {
        BuildingInstance distroBuildingInst = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_DISTRIBUTOR, 0);
        return (int)distroBuildingInst.GetCurrentValueWithUpgrades();
    }

    /// <summary>
    /// The new building's "storageMax" becomes the pub storage cap; nothing happens before the
    /// storage node is found.
    /// </summary>
    private void OnSellerBuildingChanged(BuildingInstance instance, Building building)
    {
        if (_pubStorage != null)
        {
            int storageMax = building.GetInt("storageMax");
            _pubStorage.Max = storageMax;
        }
    }

    /// <summary>
    /// Uses _sellerBuildingInstance, so this can only be called after Init.
    /// </summary>
    public int GetSellerBuildingLevel()
    {
        return SingletonBehaviour<BuildingManager>.Instance.GetBuildingUpgradeIndex(_sellerBuildingInstance.Building);
    }

    /// <summary>
    /// Falls back to a rate of 1.0 before Init has found the seller instance.
    /// </summary>
    public float GetSellerBuildingSalesRate()
    {
        float result = 1.0f;
        if (_sellerBuildingInstance != null)
        {
            result = (float)_sellerBuildingInstance.GetCurrentValueWithUpgrades();
        }

        return result;
    }

    /// <summary>
    /// Truncates the packet amount to an int, and returns 0 when the storage, the recipe or the
    /// packet is missing.
    /// </summary>
    public int GetPubStock(Recipe recipe)
    {
        int stock = 0;
        if (_pubStorage != null && recipe != null)
        {
            Packet packet = _pubStorage.FindPacket(recipe.Id);
            if (packet != null)
            {
                stock = (int)packet.Amount;
            }
        }
        return stock;
    }

    /// <summary>
    /// Uses AllOrNothing mode and returns true only when TakeAmount reports more than zero taken.
    /// </summary>
    public bool TakePubStock(Recipe recipe, int amount)
    {
        bool result = false;
        if (_pubStorage != null && recipe != null)
        {
            Packet packet = _pubStorage.FindPacket(recipe.Id);
            if (packet != null && packet.TakeAmount(amount, TakeAmountMode.AllOrNothing) > 0.0)
            {
                result = true;
            }
        }
        return result;
    }

    public int GetTotalPubStock()
    {
        int total = 0;
        if (_pubStorage != null)
        {
            total = (int)_pubStorage.Amount;
        }
        return total;
    }

    public int GetMaxPubStock()
    {
        int max = 0;
        if (_pubStorage != null)
        {
            max = (int)_pubStorage.Max;
        }
        return max;

    }

}
