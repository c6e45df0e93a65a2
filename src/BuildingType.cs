/// <summary>
/// Nine building kinds, numbered from zero in declaration order; most carry a BLD_ prefix.
/// </summary>
public enum BuildingType {
	BLD_BREWHOUSE,
	BLD_BOTTLER,
	BLD_WAREHOUSE,
	BLD_VEHICLE,
	BLD_SELLER,
	BLD_RESEARCH,
	BLD_DISTRIBUTOR,
	BLD_CASH,
	SERUM_MACHINE
}
