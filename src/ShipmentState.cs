/// <summary>
/// None is 0, the state of a new or cleared shipment.
/// </summary>
public enum ShipmentState {
	None,
	Loading,
	Accepted,
	OutForDelivery,
	HeadingHome,
	Completed
}
