/*
 * Owns every shipment: pools of shipments and slots, the list of shipments currently on the road,
 * and the save, restore and reset hooks. ConfigureRandomShipment fills a pooled shipment with up
 * to three recipes. StartShipping adds it to the active list, subscribes to its signals and starts
 * it. Each JallaDex update ticks the active shipments, and their signals are relayed through the
 * static manager signals. When a shipment finishes, OnShipmentFinished raises
 * sigShipmentCompleted, unsubscribes, drops it from the list and returns it to the pool.
 */
using JallaDex;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShipmentManager : SingletonBehaviour<ShipmentManager>
{
    [SerializeField]
    private List<Shipment> _activeShipments = new List<Shipment>();

    [SerializeField]
    private float _deliveryTime = 60.0f;

    public static Action<Shipment, ShipmentState> sigShipmentStateChanged;
    public static Action<Shipment> sigShipmentStarted;
    public static Action<Shipment> sigShipmentHeadingHome;
    public static Action<Shipment> sigShipmentCompleted;
    public static Action<Shipment, float, SkipTimeMethod> sigShipmentTimeSkipped;

    /// <summary>
    /// Pooled shipments get a fresh id through InitFunc and are cleared through ClearFunc. Slots
    /// have only a ClearFunc.
    /// </summary>
    private Pool<Shipment> _shipmentPool = new Pool<Shipment>(keepInChildList:true);
    private Pool<ShipmentSlot> _shipmentSlotsPool = new Pool<ShipmentSlot>(keepInChildList:true);

    public List<Shipment> ActiveShipments { get { return _activeShipments; } }
    public float DeliveryTime { get { return GetDeliveryTime(); } }
    public Pool<Shipment> ShipmentPool { get { return _shipmentPool; } }
    public Pool<ShipmentSlot> ShipmentSlotsPool { get { return _shipmentSlotsPool; } }

    protected override void Awake()
    {
        base.Awake();

        _shipmentPool.ClearFunc = (Shipment x) => { x.Clear(); };
        _shipmentPool.InitFunc = (Shipment x) => { x.Init(); };

        _shipmentSlotsPool.ClearFunc = (ShipmentSlot x) => { x.Clear(); };

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, orderIndex:6); // must be called after RecipeManager.RestoreState
        PersistenceManager.sigResetState.Add(ResetState, orderIndex:6);
        // The passed time already reaches Tick through the JallaDexManager tick that the restore runs.

        BreweryManager.sigResetBrewery.Add(ResetBrewery);

        JallaDexManager.sigUpdate += Tick;
    }

    /// <summary>
    /// Saves two lists: every active pooled shipment in full, including ones still loading, and the
    /// ids of those currently shipping. On restore the second list is resolved against the first by
    /// id.
    /// </summary>
    private void SaveState(PersistedState persistedState)
    {
        var activePool = _shipmentPool.Active;

        persistedState.SetList("SHIPPING_SHIPMENTS", activePool);

        var activeIds = new List<string>(_activeShipments.Count);
        _activeShipments.ForEach((x) => { activeIds.Add(x.Id); });

        persistedState.SetList("SHIPPING_ACTIVE_SHIPMENT_IDS", activeIds);
    }

    private void RestoreState(PersistedState persistedState)
    {
        // Saved shipments are added straight to the pool's Active list rather than taken through
        // the pool, so they keep their saved ids.
        _shipmentPool.Clear();

        if (persistedState.HasKey("SHIPPING_SHIPMENTS"))
        {
            var shipments = persistedState.GetList<Shipment>("SHIPPING_SHIPMENTS");

            for(int i = 0; i < shipments.Count; ++i)
            {
                _shipmentPool.Active.Add(shipments[i]);
            }
        }

        RestoreActiveShipments(persistedState);
    }

    /// <summary>
    /// Each saved id is looked up among the restored shipments and re-subscribed. A shipment whose
    /// timer had already run out is completed at once, which raises sigShipmentCompleted and
    /// removes it from the list again.
    /// </summary>
    private void RestoreActiveShipments(PersistedState persistedState)
    {
        _activeShipments.Clear();

        var ids = persistedState.GetList<string>("SHIPPING_ACTIVE_SHIPMENT_IDS");

        if(ids != null)
        {
            for(int i = 0; i < ids.Count; ++i)
            {
                var id = ids[i];
                var shipment = GetShipment(id);

                AddActiveShipment(shipment);

                if(shipment.TimeRemaining <= 0.0f)
                {
                    shipment.OnCompleted();
                }
            }
        }
    }

    /// <summary>
    /// Shipments still on the road are finished first, so listeners get completion signals, before
    /// the whole pool is emptied.
    /// </summary>
    private void ResetState()
    {
        FinishActiveShipments();

        _shipmentPool.Clear();
    }

    private void ResetBrewery()
    {
        FinishActiveShipments();
    }

    private void RestorePassedTime(float timePassed)
    {
        Tick(timePassed);
    }

    private void Tick(float deltaFrame)
    {
        // A shipment that finishes is removed from this list mid-loop, so iterate backwards to
        // keep the remaining indices valid.
        for (int i = _activeShipments.Count - 1; i >= 0; --i)
        {
            var shipment = _activeShipments[i];
            shipment.Tick(deltaFrame);
        }
    }

    /// <summary>
    /// The base delivery time is passed through the upgrade system every time it is read, so
    /// upgrades bought later affect the next InitSlots call.
    /// </summary>
    private float GetDeliveryTime()
    {
        return (float)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.DeliveryTime, _deliveryTime);
    }

    public Shipment GetShipment(string shipmentId)
    {
        return _shipmentPool.Active.Find((x) => { return x.Id == shipmentId; });
    }

    /// <summary>
    /// Loops until the list is empty and never removes anything itself: each Finish triggers
    /// OnShipmentFinished, which takes the shipment out of _activeShipments.
    /// </summary>
    public void FinishActiveShipments()
    {
        while(_activeShipments.Count > 0)
        {
            var activeShipment = _activeShipments[0];

            activeShipment.Finish();
        }
    }

    /// <summary>
    /// Subscribing before Start lets the manager relay the change to OutForDelivery through
    /// sigShipmentStateChanged.
    /// </summary>
    public void StartShipping(Shipment shipment)
    {
        AddActiveShipment(shipment);

        shipment.Start();

        if(sigShipmentStarted != null)
        {
            sigShipmentStarted(shipment);
        }
    }

    private void OnShipmentHeadingHome(Shipment shipment)
    {
        if(sigShipmentHeadingHome != null)
        {
            sigShipmentHeadingHome(shipment);
        }
    }

    private void OnShipmentStateChanged(Shipment shipment, ShipmentState state)
    {
        if (sigShipmentStateChanged != null)
        {
            sigShipmentStateChanged(shipment, state);
        }
    }

    private void OnShipmentFinished(Shipment shipment)
    {
        if(sigShipmentCompleted != null)
        {
            sigShipmentCompleted(shipment);
        }

        RemoveActiveShipment(shipment);
    }

    private void OnShipmentTimeSkipped(Shipment shipment, float deltaTime, SkipTimeMethod method)
    {
        if (sigShipmentTimeSkipped != null)
        {
            sigShipmentTimeSkipped(shipment, deltaTime, method);
        }
    }

    private void AddActiveShipment(Shipment shipment)
    {
        _activeShipments.Add(shipment);

        shipment.sigTimeSkipped += OnShipmentTimeSkipped;
        shipment.sigHeadingHome += OnShipmentHeadingHome;
        shipment.sigStateChanged += OnShipmentStateChanged;
        shipment.sigFinished += OnShipmentFinished;
    }

    private void RemoveActiveShipment(Shipment shipment)
    {
        _activeShipments.Remove(shipment);

        shipment.sigTimeSkipped -= OnShipmentTimeSkipped;
        shipment.sigHeadingHome -= OnShipmentHeadingHome;
        shipment.sigStateChanged -= OnShipmentStateChanged;
        shipment.sigFinished -= OnShipmentFinished;

        _shipmentPool.Return(shipment);
    }

    /// <summary>
    /// There should only be one shipment per vehicle.
    /// </summary>
    public Shipment FindShipmentForVehicle(BuildingInstance vehicle)
    {
        return _shipmentPool.Active.Find((x) => { return x.Vehicle == vehicle; });
    }

    private List<Recipe> _allRecipes = new List<Recipe>();
    private List<Recipe> _recipesScratch = new List<Recipe>();

    /// <summary>
    /// Init the shipment with random recipes, capacity should be set before calling this.
    /// </summary>
    public void ConfigureRandomShipment(Shipment shipment, int capacity)
    {
        RandomRecipes(_recipesScratch, 3);

        shipment.InitSlots(_recipesScratch, capacity);
    }

    /// <summary>
    /// Pick a random recipe for each slot.
    /// Scratch must be init.
    /// </summary>
    private void RandomRecipes(List<Recipe> outRecipes, int maxRecipeCount)
    {
        outRecipes.Clear();

        _allRecipes.Clear();
        RecipeManager.Instance.GetCurrentRecipes(_allRecipes);

        int prev = 0;

        int size = Mathf.Min(3, _allRecipes.Count);

        for(int s = 0; s < size; ++s)
        {
            int segment = s;

            if(size < _allRecipes.Count)
            {
                const float SEGMENT_MIN = 0.0f;
                const float SEGMENT_MAX = 1.0f;
                const float SEGMENT_LENGTH = SEGMENT_MAX - SEGMENT_MIN;

                float lowerBoundProportion = (SEGMENT_LENGTH * (s / (float)size)) + SEGMENT_MIN;
                float upperBoundProportion = (SEGMENT_LENGTH * ((s + 1.0f) / (float)size)) + SEGMENT_MIN;

                prev = Mathf.Max(prev, Mathf.FloorToInt(lowerBoundProportion * _allRecipes.Count));
                int end = Mathf.CeilToInt(upperBoundProportion * _allRecipes.Count);

                segment = UnityEngine.Random.Range(prev, end);
            }

            outRecipes.Add(_allRecipes[segment]);

            prev = segment + 1;
        }
    }
}
