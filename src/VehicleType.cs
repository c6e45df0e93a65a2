/// <summary>
/// Numbered by position from 0; inserting a member renumbers those after it.
/// </summary>
public enum VehicleType {
	VEHICLE_CAR,
	VEHICLE_LIMO
}
