/// <summary>
/// What an upgrade improves; the names are read from the data files (upgrades target, slots
/// upgrade_target). None is for building types no upgrade improves.
/// </summary>
public enum UpgradeTarget {
	None,
	BottlerBottlesPerSecond,
	BottlerBottlesPerTap,
	BrewhouseCost,
	BrewingTime,
	BuildingCost,
	CashConverterRate,
	DeliveryTime,
	DroneProbability,
	DroneReward,
	DroneSpeed,
	FireSaleRatio,
	LimoProbability,
	LimoReward,
	LimoSpeed,
	RecipeProfit,
	ResearchBoost,
	ResearchCost,
	VehicleCost,
	WarehouseStorage
}
