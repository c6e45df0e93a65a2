/*
 * Displays one shipment: its amount, variety bonus, time, reward, slots, character and vehicle,
 * plus a speed-up action. The shipment usually comes from a Transient key: while enabled, the item
 * listens to that key and rebinds whenever it changes. SetShipment moves six shipment signals to
 * the new shipment and redraws. The remaining time is also written to its own transient key, which
 * the skip-time screen reads as its countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipmentListItem : MonoBehaviour, IListItem {
    #region variables

    private Shipment _shipment;

    /// <summary>
    /// Key watched for the Shipment to show. When empty, the item is bound only through
    /// SetShipment.
    /// </summary>
    [SerializeField] private string _transientId;

    [SerializeField] private MarkupText _amountLabel;
    [SerializeField] private MarkupText _varietyBonusLabel;
    [SerializeField] private MarkupText _timeLabel;
    [SerializeField] private MarkupText _timeRemainingLabel;
    [SerializeField] private MarkupText _rewardLabel;
    [SerializeField] private ShipmentSlotList _slotList;
    [SerializeField] private MarkupText _shipAmountLabel;
    [SerializeField] private MarkupText _collectRewardLabel;

    [SerializeField] private CanvasGroup _infoCanvasGroup;

    [SerializeField] private CharacterRenderer _characterRenderer;

    /// <summary>
    /// Key the remaining time is mirrored to. ShowSpeedUpScreen passes the same key to the
    /// countdown, and an empty key turns both off.
    /// </summary>
    [SerializeField] private string _timeRemainingTransientId = "SHIPMENT_DELIVERY_TIME_REMAINING";

    [SerializeField] private VehicleListItem _vehicleListItem;

    #endregion

    #region Analytics

    // If something is listening for when the speed up starts
    public static System.Action<string, SkipTimeMethod, float> sigSkipShipment;

    #endregion

    #region properties

    public Shipment Shipment { get { return _shipment; } }
    public string TransientId {
        get {
            return _transientId;
        }
        // Changing the key goes through SetTransientId, which unbinds from the old key and binds
        // to the new one.
        set {
            SetTransientId(value);
        }
    }

    #endregion

    #region lifecycle

    void OnEnable() {
        if (!string.IsNullOrEmpty(_transientId)) {
            // Registers for changes and pulls the current value right away, so an entry set before
            // enable is shown.
            Transient.AddChangedCallback(_transientId, OnTransientChanged);

            OnTransientChanged(_transientId);
        }
    }

    void OnDisable() {
        if (!string.IsNullOrEmpty(_transientId)) {
            Transient.RemoveChangedCallback(_transientId, OnTransientChanged);
            // Clears the shipment only when a key is set. An item bound directly through
            // SetShipment keeps its shipment while disabled.
            SetShipment(null);
        }
    }

    #endregion

    #region transients

    void OnTransientChanged(string id) {
        // Entries of any other type are ignored, and the current shipment stays.
        if (Transient.GetType(_transientId) == TransientType.Object) {
            Shipment shipment = Transient.GetObject<Shipment>(_transientId);
            SetShipment(shipment);
        }
    }

    #endregion

    #region setters

    void SetTransientId(string transientId) {
        if (_transientId != transientId) {
            // Runs the disable and enable steps by hand around the change, so the callback moves
            // from the old key to the new one.
            OnDisable();

            _transientId = transientId;

            OnEnable();
        }
    }

    /// <summary>
    /// Does nothing for the same shipment. Otherwise it unsubscribes the six handlers from the old
    /// shipment, subscribes them on the new one and redraws. Time-remaining changes refresh only
    /// the countdown, while the other signals redraw everything.
    /// </summary>
    public void SetShipment(Shipment shipment) {
        if (_shipment != shipment) {
            if (_shipment != null) {
                _shipment.sigStateChanged -= OnStateChanged;
                _shipment.sigAmountChanged -= OnAmountChanged;
                _shipment.sigVarietyBonusChanged -= OnVarietyBonusChanged;
                _shipment.sigRewardChanged -= OnRewardChanged;
                _shipment.sigTimeChanged -= OnTimeChanged;
                _shipment.sigTimeRemainingChanged -= OnTimeRemainingChanged;
            }

            _shipment = shipment;

            if (_shipment != null) {
                _shipment.sigStateChanged += OnStateChanged;
                _shipment.sigAmountChanged += OnAmountChanged;
                _shipment.sigVarietyBonusChanged += OnVarietyBonusChanged;
                _shipment.sigRewardChanged += OnRewardChanged;
                _shipment.sigTimeChanged += OnTimeChanged;
                _shipment.sigTimeRemainingChanged += OnTimeRemainingChanged;
            }

            Refresh();
        }
    }

    public void Clear() {
        SetShipment(null);
    }

    #endregion

    #region event handlers

    void OnStateChanged(Shipment shipment, ShipmentState shipmentState) {
        Refresh();
    }

    void OnAmountChanged(Shipment shipment, int amount) {
        Refresh();
    }

    void OnVarietyBonusChanged(Shipment shipment, float varietyBonus) {
        Refresh();
    }

    void OnRewardChanged(Shipment shipment, double reward) {
        Refresh();
    }

    void OnTimeChanged(Shipment shipment) {
        Refresh();
    }

    void OnTimeRemainingChanged(Shipment shipment) {
        RefreshTimeRemaining();
    }

    #endregion

    #region refresh

    /// <summary>
    /// Slots, character and vehicle are set even for a null shipment, so they clear. The text
    /// labels come after the early return and keep their last values.
    /// </summary>
    public void Refresh() {
        // slots
        if (_slotList != null) {
            _slotList.SetShipment(_shipment);
        }

        // character rendering
        if (_characterRenderer != null) {
            CharacterDesc desc = (_shipment != null) ? _shipment.CharacterDesc : null;
            _characterRenderer.SetCharacterDesc(desc);
        }

        // vehicle rendering
        if (_vehicleListItem != null) {
            BuildingInstance vehicleInstance = (_shipment != null) ? _shipment.Vehicle : null;
            _vehicleListItem.SetBuildingInstance(vehicleInstance);
        }

        if (_shipment == null) {
            return;
        }

        if (_amountLabel != null) {
            string amountString = StatsManager.FormatUnitValue("UNIT_BOTTLES", (double)_shipment.Amount);
            _amountLabel.SetText(amountString);
        }

        if (_varietyBonusLabel != null) {
            string varietyBonusString = StatsManager.FormatUnitValue("UNIT_MULTIPLE", _shipment.VarietyBonus);
            _varietyBonusLabel.SetText(varietyBonusString);
        }

        if (_timeLabel != null) {
            string timeString = StatsManager.FormatUnitValue("UNIT_RACETIME", _shipment.Time);
            _timeLabel.SetText(timeString);
        }

        if (_rewardLabel != null) {
            string rewardString = StatsManager.FormatUnitValue("UNIT_CASH", _shipment.Reward);
            string val = LocalizationManager.LocalizeFormat("MENU_ORDER_REWARD_WITH_X", rewardString); // @localize
            _rewardLabel.SetText(val);
        }

        // The ship text is updated only while the shipment is in the Loading state.
        if (_shipAmountLabel != null && _shipment.State == ShipmentState.Loading) {
            string shipAmountString = StatsManager.FormatUnitValue("UNIT_BOTTLES", _shipment.Amount);
            string shipValue = LocalizationManager.LocalizeFormat("MENU_SHIP_X", shipAmountString);
            _shipAmountLabel.SetText(shipValue);
        }

        if (_infoCanvasGroup != null) {
            // Half opacity marks a shipment with no bottles yet: Amount 0 gives 0.5, and any
            // positive amount gives 1.
            _infoCanvasGroup.alpha = (_shipment.Amount > 0) ? 1f : 0.5f;
        }

        RefreshTimeRemaining();
    }

    /// <summary>
    /// Writes the remaining time both to the label and to the transient key that the skip-time
    /// countdown reads.
    /// </summary>
    void RefreshTimeRemaining() {
        if (_timeRemainingLabel != null) {
            string timeRemainingString = StatsManager.FormatUnitValue("UNIT_RACETIME", _shipment.TimeRemaining);
            _timeRemainingLabel.SetText(timeRemainingString);
        }

        if (!string.IsNullOrEmpty(_timeRemainingTransientId)) {
            Transient.SetDouble(_timeRemainingTransientId, _shipment.TimeRemaining);
        }
    }

    #endregion

    #region speed up dialog

    public void ShowSpeedUpScreen() {
        // Needs both a shipment and a countdown key; otherwise the dialog is not shown.
        if (_shipment != null && !string.IsNullOrEmpty(_timeRemainingTransientId)) {
            SkipTimeScreen.Instance.ShowWithCountdown("{loc:MENU_OUT_ON_DELIVERY}", _timeRemainingTransientId, OnSkipTime);
        }
    }

    private void OnSkipTime(float deltaTime, SkipTimeMethod method) {
        if (_shipment != null) {
            _shipment.SkipTime(deltaTime, method);

            // If something is listening to this
            if (sigSkipShipment != null) {
                // Skipped time becomes whole minutes for the signal, so 150 gives 2.5 and then 3.
                // The shipment still gets the exact value.
                float estMinutes = deltaTime / 60f;
                estMinutes = Mathf.Ceil(estMinutes);
                sigSkipShipment("Shipping Skipped", method, estMinutes);
            }
        }
    }

    #endregion
}
