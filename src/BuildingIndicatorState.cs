/// <summary>
/// Each indicator takes its own bit, so several fit in one value: UpgradeAvailable | WarehouseFull
/// gives 1 + 64 = 65, and None is zero.
/// </summary>
public enum BuildingIndicatorState {
	None					= 0,
	UpgradeAvailable		= 1 << 0,
	ResearchInProgress		= 1 << 1,
	ResearchComplete		= 1 << 2,
	BrewhouseEmpty			= 1 << 3,
	BrewhouseInProgress		= 1 << 4,
	BrewhouseComplete		= 1 << 5,
	WarehouseFull			= 1 << 6,
	MissionSuccess			= 1 << 7,
	MissionFail				= 1 << 8,
	ShipmentAvailable		= 1 << 9,
	ShipmentRewardReady		= 1 << 10,
}
