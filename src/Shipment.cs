/*
 * Models one delivery run. SerializableShipment saves a shipment by its Id and resolves it back
 * through ShipmentManager. A Shipment holds recipe slots, their total amount, a variety bonus and
 * a reward, plus a vehicle (saved as a slot index), a countdown timer and a state. Init gives it a
 * fresh id. InitSlots sizes the slots, computes the reward and sets Loading.
 * RemoveStockFromWarehouse locks the slots and takes their bottles. Start moves it to
 * OutForDelivery, and Tick counts down through HeadingHome to Finish. Finish raises sigFinished
 * before clearing everything. Each setter raises its signal only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JallaDex;

[Serializable]
public class SerializableShipment : SerializableRef<Shipment>
{
    protected override Shipment GetObjectFromId(string id)
    {
        return ShipmentManager.Instance.GetShipment(id);
    }

    protected override string GetIdFromObject(Shipment obj)
    {
        return obj.Id;
    }
}

[Serializable]
public class Shipment : ISerializationCallbackReceiver
{
    [SerializeField]
    private string _id;

    [SerializeField]
    private List<ShipmentSlot> _slots = new List<ShipmentSlot>();

    [SerializeField]
    private int _amount;

    [SerializeField]
    private float _varietyBonus;

    [SerializeField]
    private double _reward;

    /// <summary>
    /// _vehicleIx is the saved form of _vehicle: the vehicle building's SlotIx, or -1 for none.
    /// OnAfterDeserialize resolves it back to the building.
    /// </summary>
    [SerializeField]
    private int _vehicleIx = -1;
    private BuildingInstance _vehicle;

    [SerializeField]
    private float _time; // The total time of the shipment.

    [SerializeField]
    private float _timeRemaining; // The time remaining until the shipment is completed.

    private float _timeTillHome = 20.0f; // The time remaining until the shipment is heading home.

    [SerializeField]
    private ShipmentState _state;

    [SerializeField]
    private CharacterDesc _characterDesc;

    public Action<Shipment, ShipmentState> sigStateChanged;
    public Action<Shipment, int> sigAmountChanged;
    public Action<Shipment, float> sigVarietyBonusChanged;
    public Action<Shipment, double> sigRewardChanged;
    public Action<Shipment> sigHeadingHome;
    public Action<Shipment> sigFinished;
    public Action<Shipment> sigTimeChanged;
    public Action<Shipment> sigTimeRemainingChanged;
    public Action<Shipment, float, SkipTimeMethod> sigTimeSkipped;

    public string Id { get { return _id; } }
    public int Amount { get { return _amount; } set { SetAmount(value); } }
    public float VarietyBonus { get { return _varietyBonus; } }
    public double Reward { get { return _reward; } }
    public List<ShipmentSlot> Slots { get { return _slots; } }
    public BuildingInstance Vehicle { get { return _vehicle; } set { SetVehicle(value); } }
    public float Time { get { return _time; } }
    public float TimeRemaining { get { return _timeRemaining; } set { SetTimeRemaining(value); } }
    public float TimeTillHome { get { return _timeTillHome; } }
    public ShipmentState State { get { return _state; } }
    public CharacterDesc CharacterDesc { get { return _characterDesc; } set { SetCharacterDesc(value); } }
    public bool IsOutForDelivery { get { return _state == ShipmentState.OutForDelivery; } }

    public void Start()
    {
        SetState(ShipmentState.OutForDelivery);
    }

    public void Init()
    {
        _id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Resets the shipment so the pool can reuse it. Its slots go back to ShipmentManager's slot
    /// pool rather than being discarded. Amount, reward, variety bonus and character are not
    /// touched here.
    /// </summary>
    public void Clear()
    {
        SetVehicle(null);
        SetTimeRemaining(0);
        SetState(ShipmentState.None);
        ClearSlots();
    }

    public void ClearSlots()
    {
        // Removing from the front until the list is empty returns every slot exactly once.
        while(_slots.Count > 0)
        {
            var slot = _slots[0];
            _slots.RemoveAt(0);

            ShipmentManager.Instance.ShipmentSlotsPool.Return(slot);
        }
    }

    public ShipmentSlot AddSlot()
    {
        var slot = ShipmentManager.Instance.ShipmentSlotsPool.Take();
        _slots.Add(slot);
        return slot;
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Rebuilds the vehicle reference from the saved slot index, so BuildingManager.Instance has to
    /// exist by the time deserialization runs.
    /// </summary>
    public void OnAfterDeserialize()
    {
        BuildingInstance vehicle = null;
        if(_vehicleIx != -1)
        {
            vehicle = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, _vehicleIx);
        }
        SetVehicle(vehicle);
    }

    /// <summary>
    /// Does nothing once the remaining time has reached zero. Example: with 25 seconds left and a
    /// deltaTime of 10, the remaining time becomes 15, which is at or below the 20-second
    /// threshold. An OutForDelivery shipment therefore turns HeadingHome and raises sigHeadingHome.
    /// A later tick that reaches 0 calls OnCompleted. One large delta can do both in the same call.
    /// </summary>
    public void Tick(float deltaTime)
    {
        float timeRemaining = _timeRemaining;

        if(timeRemaining > 0)
        {
            timeRemaining = Mathf.Max(0, timeRemaining - deltaTime);
            SetTimeRemaining(timeRemaining);

            if(_state == ShipmentState.OutForDelivery && _timeRemaining <= _timeTillHome)
            {
                SetState(ShipmentState.HeadingHome);

                if(sigHeadingHome != null)
                {
                    sigHeadingHome(this);
                }
            }

            if(_timeRemaining <= 0.0f)
            {
                OnCompleted();
            }
        }
    }

    /// <summary>
    /// sigTimeSkipped fires after the tick, so listeners may receive a shipment that has already
    /// finished and been cleared.
    /// </summary>
    public void SkipTime(float deltaTime, SkipTimeMethod method)
    {
        Tick(deltaTime);

        if(sigTimeSkipped != null)
        {
            sigTimeSkipped(this, deltaTime, method);
        }
    }

    private void SetTime(float time)
    {
        if(_time != time)
        {
            _time = time;

            if(sigTimeChanged != null)
            {
                sigTimeChanged(this);
            }
        }
    }

    private void SetTimeRemaining(float timeRemaining)
    {
        if(_timeRemaining != timeRemaining)
        {
            _timeRemaining = timeRemaining;

            if(sigTimeRemainingChanged != null)
            {
                sigTimeRemainingChanged(this);
            }
        }
    }

    public void SetAmount(int amount)
    {
        if(_amount != amount)
        {
            _amount = amount;

            if(sigAmountChanged != null)
            {
                sigAmountChanged(this, amount);
            }
        }
    }

    public void SetVarietyBonus(float varietyBonus)
    {
        if(_varietyBonus != varietyBonus)
        {
            _varietyBonus = varietyBonus;

            if(sigVarietyBonusChanged != null)
            {
                sigVarietyBonusChanged(this, _varietyBonus);
            }
        }
    }

    public void SetReward(double reward)
    {
        if(_reward != reward)
        {
            _reward = reward;

            if(sigRewardChanged != null)
            {
                sigRewardChanged(this, _reward);
            }
        }
    }

    private void SetState(ShipmentState state)
    {
        if (_state != state)
        {
            _state = state;

            if(sigStateChanged != null)
            {
                sigStateChanged(this, _state);
            }
        }
    }

    /// <summary>
    /// Changing the vehicle raises no signal. Only the saved index is kept in step with it.
    /// </summary>
    public void SetVehicle(BuildingInstance vehicle)
    {
        if(_vehicle != vehicle)
        {
            _vehicle = vehicle;

            _vehicleIx = (_vehicle != null) ? _vehicle.SlotIx : -1;
        }
    }

    private void SetCharacterDesc(CharacterDesc characterDesc)
    {
        if(_characterDesc != characterDesc)
        {
            _characterDesc = characterDesc;
        }
    }

    /// <summary>
    /// Only works when shipment is being created.
    /// </summary>
    public void InitSlots(List<Recipe> recipes, int capacity)
    {
        // Both the total time and the remaining time start at the delivery time ShipmentManager
        // reports after upgrades.
        var time = ShipmentManager.Instance.DeliveryTime;

        SetTime(time);
        SetTimeRemaining(time);

        ClearSlots();

        for(int i = 0; i < recipes.Count; ++i)
        {
            var slot = AddSlot();
            slot.Recipe = recipes[i];
        }

        var slotsCapacity = capacity;

        for(int i = 0; i < _slots.Count; ++i)
        {
            var slot = _slots[i];

            // Each slot gets a random 50-80% of the capacity still unassigned, rounded, and the
            // last slot takes everything that remains. Example: capacity 100 and three slots. A
            // draw of 0.6 gives 60, leaving 40; a draw of 0.5 gives 20, leaving 20; the last slot
            // gets 20.
            float randomFilledProportion = UnityEngine.Random.Range(0.5f, 0.8f);
            var filled = (int)Math.Round(randomFilledProportion * slotsCapacity);

            // the last slot takes the remaining capacity
            if (i == _slots.Count - 1)
            {
                filled = slotsCapacity;
            }

            // available capacity
            slotsCapacity -= filled;

            slot.Max = filled;
        }

        UpdateReward();

        // Loading is set last, after the slots and reward are in place, so state listeners see a
        // configured shipment.
        SetState(ShipmentState.Loading);
    }

    /// <summary>
    /// Iterative Fibonacci with F(0)=0 and F(1)=1: n=2 gives 1, n=3 gives 2, n=4 gives 3, and n=0
    /// gives 0.
    /// </summary>
    public static int Fibonacci(int n)
    {
        int a = 0;
        int b = 1;
        for (int i = 0; i < n; i++)
        {
            int temp = a;
            a = b;
            b = temp + b;
        }

        return a;
    }

    /// <summary>
    /// Amount is the sum of the slot maxima. The variety bonus is Fibonacci(slot count + 1), so one
    /// slot gives 1, two give 2 and three give 3. Reward is ceil(mean recipe score × amount ×
    /// bonus). Example: maxima 60, 20 and 20 with scores 2, 3 and 4 give a mean of 3, an amount of
    /// 100 and a bonus of 3, so the reward is 900. With no slots the reward is 0.
    /// </summary>
    public void UpdateReward()
    {
        int amount = 0;
        int types = 0;
        float totalGradeAverage = 0.0f;
        for(int i = 0; i < _slots.Count; ++i)
        {
            var slot = _slots[i];
            amount += slot.Max;
            totalGradeAverage += slot.Recipe.Score;

            types++;
        }

        int varietyBonus = Fibonacci(types + 1);
        SetVarietyBonus(varietyBonus);

        SetAmount(amount);

        double reward = 0;

        if(types > 0)
        {
            float qualityAverage = totalGradeAverage / types;
            // Reads the fields just updated by SetAmount and SetVarietyBonus; the bonus is stored
            // as an int converted to float.
            reward = Math.Ceiling(qualityAverage * _amount * _varietyBonus);
        }

        SetReward(reward);
    }

    /// <summary>
    /// Returns true when every slot's Progress is at least 1, which includes the case of no slots
    /// at all. A slot with Max 0 has Progress 0, so it counts as not full.
    /// </summary>
    public bool IsFull()
    {
        bool full = true;

        for(int i = 0; i < _slots.Count; ++i)
        {
            if(_slots[i].Progress < 1.0f)
            {
                full = false;
                break;
            }
        }

        return full;
    }

    public void OnCompleted()
    {
        Finish();
    }

    /// <summary>
    /// sigFinished goes out before Clear, so listeners still see the slots and vehicle.
    /// ShipmentManager's handler for this signal also removes the shipment from the active list and
    /// returns it to the pool.
    /// </summary>
    public void Finish()
    {
        if(sigFinished != null)
        {
            sigFinished(this);
        }

        Clear();
    }

    /// <summary>
    /// Each slot is locked first, which freezes its Amount against later stock changes; then that
    /// many bottles are taken from the warehouse. If the warehouse refuses, the slot's amount drops
    /// to 0. Because the lock stays in place, the reward is not recomputed here.
    /// </summary>
    public void RemoveStockFromWarehouse()
    {
        for(int i = 0; i < _slots.Count; ++i)
        {
            var slot = _slots[i];

            slot.Lock();

            if(slot.Amount == 0)
            {
                continue;
            }

            if(!WarehouseManager.Instance.TakeBottles(slot.Recipe.Id, slot.Amount))
            {
                Debug.LogError("ShipmentManager.StartShipping - Failed to take stock from warehouse!");
                slot.Amount = 0;
            }
        }
    }
}
