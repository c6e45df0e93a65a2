/// <summary>
/// Lists one item per slot of the assigned shipment, rebuilding the whole list whenever a different
/// shipment is set.
/// </summary>
public class ShipmentSlotList : BaseList<ShipmentSlotListItem> {

    #region variables

    private Shipment _shipment;

    #endregion

    #region setters

    public void SetShipment(Shipment shipment) {
        if (_shipment != shipment) {
            _shipment = shipment;
            RefreshList();
        }
    }

    #endregion

    #region BaseList

    /// <summary>
    /// Clears existing items before spawning, so an unset shipment leaves the list empty. Without a
    /// content container, nothing happens.
    /// </summary>
    public override void RefreshList() {
        if (_listContent == null) {
            return;
        }

        Clear();

        if (_shipment == null) {
            return;
        }

        for (int ix = 0; ix < _shipment.Slots.Count; ++ix) {
            ShipmentSlotListItem listItem = SpawnItem();
            listItem.SetSlot(_shipment.Slots[ix]);
        }
    }

    #endregion
}
