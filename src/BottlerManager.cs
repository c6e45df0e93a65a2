/*
 * Runs a bottling stage. Attaching a brewhouse makes its brewer storage input node 0 of a
 * processor fetched from transient storage, and player taps or holds raise that processor's
 * throughput bump, capped by free warehouse space. When the brewer's packet drops by at least one
 * bottle size, whole bottles are spawned as a UI flock and counted as in flight until each item
 * lands. Once less than one bottle remains, the brewhouse is detached and emptied, and a pooled
 * monitor later leads to a delayed completion signal. Rate, progress and warehouse-full values are
 * published as transients, and StartBottling does nothing until Init has set the processor.
 */
using JallaDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BottlerManager : SingletonBehaviour<BottlerManager>
{
    [SerializeField]
    BottlerState _state;
    /// <summary>
    /// Processor whose input node 0 is the attached brewer; button input raises its ThroughputBump.
    /// </summary>
    JallaDex.Processor _dam;
    BuildingInstance _bottlerBuilding;
    Brewhouse _brewhouse;
    /// <summary>
    /// Brewer amount not yet turned into bottles; it is lowered only in whole-bottle steps, so a
    /// fractional remainder carries over to later packet changes.
    /// </summary>
    double _prevBrewhouseAmount;
    /// <summary>
    /// Bottles spawned but not yet landed; the warehouse-full check and the throughput cap both
    /// treat them as occupied space.
    /// </summary>
    int _bottlesInFlight;
    Recipe _lastRecipeBottled;
    System.Collections.IEnumerator _bottlingComplete;

    /// <summary>
    /// Litres per bottle, used to convert between brewer amounts and bottle counts, so 10 litres is
    /// 20 bottles.
    /// </summary>
    double _bottleSize = 0.5;
    string _damId = "CF_BOTTLER_DAM";

    public static Action<Brewhouse> sigBottlingStarted; // Brewhouse
    public static Action<Brewhouse> sigBottlingStopped; // Brewhouse
    public static Action<Brewhouse> sigBottlingComplete; // Brewhouse
    public static Action<BottlerState> sigStateChanged;
    public static Action<JallaDex.Recipe, int> sigBottlesSpawned;
    public static Action<JallaDex.Recipe, int> sigBottlesComplete;
    public static Action sigBottleButtonPressed;

    Pool<BottlingCompleteMonitor> _bottlingCompleteMonitorPool = new Pool<BottlingCompleteMonitor>(true);

    public double BottleSize {
        get { return _bottleSize; }
    }

    public BottlerState State {
        get { return _state; }
    }

    public BuildingInstance BottlerBuilding {
        get { return _bottlerBuilding; }
    }

    public Brewhouse Brewhouse {
        get { return _brewhouse; }
    }

    protected override void Awake() {
        base.Awake();

        AppManager.sigAppMainReady += Init;
        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 5);
        PersistenceManager.sigResetState.Add(ResetState, 5);
        JallaDexManager.sigUpdate += JallaDexTick;
    }

    void Init() {
        _bottlerBuilding = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_BOTTLER,0);
        _dam = Transient.GetObject<JallaDex.Processor>(_damId);
        _dam.Throughput = 0d;

        WarehouseManager.Instance.Warehouse.sigAmountChanged += OnWarehouseStockCountChanged;
        WarehouseManager.Instance.Warehouse.sigMaxChanged += OnWarehouseMaxChanged;
        // Seeds the warehouse-full transient with the current state, since the events only fire on
        // later changes.
        OnWarehouseStockCountChanged(WarehouseManager.Instance.StockCount);
    }

    void SaveState(PersistedState persistedState) {
        if (_lastRecipeBottled != null) {
            persistedState.SetString("RECIPE_LAST_BOTTLED", _lastRecipeBottled.Id);
        }
    }

    void RestoreState(PersistedState persistedState) {
        // Restore last recipe bottled
        string recipeUid = persistedState.GetString("RECIPE_LAST_BOTTLED");
        // A missing or empty key leaves the last bottled recipe unchanged.
        if (!string.IsNullOrEmpty(recipeUid)) {
            Recipe recipe = RecipeManager.Instance.FindRecipe(recipeUid);
            SetLastRecipeBottled(recipe);
        }
    }

    void ResetState() {
        SetBrewhouse(null);
        SetState(BottlerState.Empty);
    }

    void SetState(BottlerState state) {
        if (_state != state) {
            _state = state;

            if (sigStateChanged != null) {
                sigStateChanged.Invoke(_state);
            }
        }
    }

    void SetLastRecipeBottled(Recipe recipe) {
        // The transient is written only when the recipe actually changes.
        if (_lastRecipeBottled != recipe) {
            _lastRecipeBottled = recipe;
            Transient.SetObject("RECIPE_LAST_BOTTLED", _lastRecipeBottled);
        }
    }

    void JallaDexTick(float deltaTime) {
        UpdateStageTransients();
    }

    void OnWarehouseStockCountChanged(double stockCount) {
        UpdateWarehouseFullTransient();
    }

    void OnWarehouseMaxChanged(double max) {
        UpdateWarehouseFullTransient();
    }

    void UpdateWarehouseFullTransient() {
        // In-flight bottles count as stock, so 90 stored plus 5 flying against a max of 95 reports
        // full.
        double stockCount = WarehouseManager.Instance.Warehouse.Amount + _bottlesInFlight;
        bool isFull = stockCount >= WarehouseManager.Instance.Warehouse.Max;
        Transient.SetBool("BOTTLER_WAREHOUSE_FULL", isFull);
    }

    void UpdateStageTransients() {
        // UpdateBottlerProgressTransient
        if (_dam != null) {
            // Converts the processor's average into bottles, so an average of 2 with 0.5 bottles
            // gives 4.
            double bottlesPerSecond = _dam.ProcessedAverage / _bottleSize;
            Transient.SetDouble("BOTTLES_PER_SECOND", bottlesPerSecond);

            Recipe recipe = null;
            double remainingAmount = 0d;
            float progress = 0f;
            // With no brewhouse attached there is no input node, so the transients fall back to
            // zero and a null recipe.
            if (_dam.GetInputNode(0) != null) {
                Packet packet = _dam.GetInputNode(0).GetPacket(0);
                if (packet != null) {
                    remainingAmount = packet.Amount;
                    progress = packet.Progress;
                    // The recipe is looked up only while liquid remains in the packet.
                    if (packet.Amount > 0d) {
                        recipe = RecipeManager.Instance.FindRecipe(packet.RecipeUid);
                    }
                }
            }

            // For completeness of transients
            Transient.SetDouble("BOTTLER_LITRES_REMAINING", remainingAmount);
            Transient.SetFloat("BOTTLER_PROGRESS", progress);
            Transient.SetObject("RECIPE_BOTTLING", recipe);
        }
    }

    void SetBrewhouse(Brewhouse brewhouse) {
        // Returning on the same brewhouse keeps the packet handler from being subscribed twice.
        if (_brewhouse == brewhouse) {
            return;
        }

        // Unsubscribing from the old brewer first stops its packet changes from spawning bottles
        // after it is detached.
        if (_brewhouse != null) {
            _brewhouse.Brewer.sigPacketChanged -= OnStoragePacketChanged;
            _dam.SetInputNode(0, null);
        }

        _brewhouse = brewhouse;

        if (_brewhouse != null) {
            _brewhouse.Brewer.sigPacketChanged += OnStoragePacketChanged;
            _dam.SetInputNode(0, _brewhouse.Brewer);

            // For completeness of transients
            Transient.SetDouble("BOTTLER_BATCH_SIZE", _brewhouse.GetMaxBrewingStorage() / _bottleSize);
            Packet packet = _brewhouse.Brewer.GetPacket(0);
            // Baseline for bottle counting; without it, liquid drained before attachment would be
            // counted as bottled.
            _prevBrewhouseAmount = packet.Amount;
        }
    }

    public void StartBottling(Brewhouse brewhouse) {
        if (_dam == null) {
            return;
        }

        if (_brewhouse == brewhouse) {
            return;
        }

        // Detaches any previous brewhouse and fires its stopped signal before the new one is
        // attached.
        StopBottling();

        SetBrewhouse(brewhouse);
        SetState(BottlerState.Bottling);

        // For Tutorial
        Transient.SetObject("RECIPE_FLOCK", brewhouse.Recipe);

        // Additional for tutorial
        BottlingScreen.Instance.ShowWithBrewhouse(brewhouse);

        if (sigBottlingStarted != null) {
            sigBottlingStarted.Invoke(_brewhouse);
        }
    }

    public void StopBottling(bool emptyBrewhouse = false) {
        if (_brewhouse != null) {
            Brewhouse oldBrewhouse = _brewhouse;
            // Detaching first unsubscribes OnStoragePacketChanged, so clearing the brewer cannot
            // re-enter it.
            SetBrewhouse(null);
            if (emptyBrewhouse) {
                oldBrewhouse.Brewer.Clear();
            }
            if (sigBottlingStopped != null) {
                sigBottlingStopped.Invoke(oldBrewhouse);
            }
        }

        SetState(BottlerState.Empty);
    }

    void OnBottlingComplete(BottlingCompleteMonitor monitor) {
        Brewhouse brewhouse = monitor.Brewhouse;

        // Track as a stat
        StatsManager.UpdateStat("STAT_PIGGY_BANK", 1d);

        // Release monitor
        monitor.sigBottlingComplete -= OnBottlingComplete;
        // The handler is removed before pooling, so a reused monitor does not call this method for
        // an old brewhouse.
        _bottlingCompleteMonitorPool.Return(monitor);

        // A newer completion restarts the one-second delay, so if two brewhouses finish within a
        // second only the later signal fires.
        if (_bottlingComplete != null) {
            StopCoroutine(_bottlingComplete);
        }
        _bottlingComplete = SendBottlingCompleteSig(brewhouse);
        StartCoroutine(_bottlingComplete);
    }

    System.Collections.IEnumerator SendBottlingCompleteSig(Brewhouse brewhouse) {
        yield return new WaitForSeconds(1.0f);

        if (sigBottlingComplete != null) {
            sigBottlingComplete.Invoke(brewhouse);
        }
    }

    public void OnBottleButtonPressed() {
        // Taps do nothing once the processor has no remaining amount.
        if (_dam.RemainingAmount <= 0d) {
            return;
        }

        // Bottles per tap come from the building's current value after upgrades, and are converted
        // to litres before being added.
        double bottlesPerTap = _bottlerBuilding.GetCurrentValue();
        bottlesPerTap = UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.BottlerBottlesPerTap, bottlesPerTap);
        bool added = IncrementDamThroughput(bottlesPerTap * _bottleSize);
        if (added && sigBottleButtonPressed != null) {
            sigBottleButtonPressed.Invoke();
        }
    }

    public void OnBottleButtonHeld(float deltaTime) {
        if (_dam.RemainingAmount <= 0d) {
            return;
        }

        // The held rate starts at zero, so holding has an effect only through upgrades; 2 bottles
        // per second with a 0.1 second frame adds 0.1 litres.
        double bottlesPerSecond = 0d;
        bottlesPerSecond = UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.BottlerBottlesPerSecond, bottlesPerSecond);

        // Register a slow but steady increase in throughput during button hold
        IncrementDamThroughput(bottlesPerSecond * _bottleSize * deltaTime);
    }

    bool IncrementDamThroughput(double amount) {
        bool added = false;

        if (_dam == null) {
            return added;
        }

        Storage wh = WarehouseManager.Instance.Warehouse;
        // Space is worked out in bottles: max 100, stored 90, 4 in flight and a 1 litre bump (2
        // bottles) leave 4 bottles, capping the amount at 2 litres.
        double warehouseSpace = wh.Max - wh.Amount;
        warehouseSpace -= _bottlesInFlight;
        warehouseSpace -= _dam.ThroughputBump / _bottleSize;
        amount = Math.Min(warehouseSpace * _bottleSize, amount);
        // With no space the bump is left as it is and false is returned, so no press signal is
        // sent.
        if (amount > 0d) {
            _dam.ThroughputBump += amount;
            added = true;
        }

        return added;
    }

    void OnBottleFlockItemEnd(Flock flock, FlockPrefab item) {
        // PayloadValue is the number of bottles carried by this flock item.
        _bottlesInFlight -= (int)item.PayloadValue;

        // Get recipe associated with bottle
        Recipe recipe = (Recipe)item.UserData;
        // Update bottler's last recipe bottled (the last flock lands after the brewhouse is detached)
        SetLastRecipeBottled(recipe);

        // signal
        if (sigBottlesComplete != null) {
            sigBottlesComplete.Invoke(recipe, (int)item.PayloadValue);
        }
    }

    void OnBottleFlockCompleted(Flock flock) {
        // Both handlers are removed when the flock finishes, so a finished flock calls nothing
        // further.
        flock.sigFlockCompleted -= OnBottleFlockCompleted;
        flock.sigOnFlockItemEnd -= OnBottleFlockItemEnd;
    }

    void OnStoragePacketChanged(JallaDex.Node node, Packet packet, double delta) {
        // Packet changes are ignored unless bottling, including any raised while the brewer is
        // being cleared.
        if (_state != BottlerState.Bottling) {
            return;
        }

        Flock flock = null;
        // From 10 down to 8.7 litres, 1.3 is drained, giving 2 bottles; the baseline becomes 9,
        // carrying 0.3 into the next change.
        if (_prevBrewhouseAmount - packet.Amount >= _bottleSize) {
            double amountBottled = _prevBrewhouseAmount - packet.Amount;
            int bottleCount = Mathf.FloorToInt((float)(amountBottled / _bottleSize));
            _prevBrewhouseAmount -= _bottleSize * bottleCount;

            RectTransform rt = Transient.GetObject<RectTransform>("BOTTLE_FLOCK_START");
            flock = Flocker.Instance.StartFlockFromUI(rt, "STAT_BOTTLES_PRODUCED", bottleCount, _brewhouse.Recipe);
            // Counted as in flight until each item's end handler subtracts its payload.
            _bottlesInFlight += bottleCount;

            flock.sigFlockCompleted += OnBottleFlockCompleted;
            flock.sigOnFlockItemEnd += OnBottleFlockItemEnd;

            OnBottlesSpawned(_brewhouse.Recipe, _bottleSize * bottleCount, bottleCount);
        }

        // Less than one bottle left ends bottling; flock is null here if this change spawned no
        // bottles, and the monitor is started with it anyway.
        if (packet.Amount < _bottleSize) {
            // Captured because StopBottling clears _brewhouse.
            Brewhouse bottledBrewhouse = _brewhouse;
            StopBottling(true);

            BottlingCompleteMonitor bcMonitor = _bottlingCompleteMonitorPool.Take();
            bcMonitor.sigBottlingComplete += OnBottlingComplete;
            bcMonitor.Start(bottledBrewhouse, flock);
        }
    }

    void OnBottlesSpawned(Recipe recipe, double litresBottled, int bottleCount) {
        // Track as a stat
        StatsManager.UpdateStat("STAT_LITRES_BOTTLED", litresBottled);

        // signal
        if (sigBottlesSpawned != null) {
            sigBottlesSpawned.Invoke(recipe, bottleCount);
        }
    }

    void OnBottlerProcessCountChanged(int processCount) {
        UpdateWarehouseFullTransient();
    }

    public void OnBrewhouseDropped(DraggableItem draggableItem, DragReceiver dragReceiver, GameObject droppedObject) {
        BrewhouseListItem brewhouseListItem = draggableItem.GetComponent<BrewhouseListItem>();
        // Dropping a brewhouse item calls that brewhouse's own StartBottling rather than this
        // manager directly.
        if (brewhouseListItem != null && brewhouseListItem.Brewhouse != null) {
            brewhouseListItem.Brewhouse.StartBottling();
        }
    }
}
