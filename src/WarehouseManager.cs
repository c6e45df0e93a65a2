/*
 * Setup runs in two hooks. Init runs at main-load priority 5, and InitJallaDexReferences runs when
 * the JallaDex flow is initialised, fetching the storage node and subscribing to it. Amount
 * changes from storage pass through SetStockCount and SetRecipeCount. Those setters, and
 * SetFireSaleRatio, store and signal only when the value differs. Bottles enter a per-recipe
 * packet, and TakeBottles removes them. StartFireSale builds on TakeBottles, sizing and pricing
 * the sale before taking.
 */
using UnityEngine;
using System;

#pragma warning disable 79

/// <summary>
/// Wraps the jalladex warehouse storage, mirrors its totals into cached values with change
/// events, and handles bottle intake, sales and fire sales.
/// </summary>
public class WarehouseManager : SingletonBehaviour<WarehouseManager>
{
	//====================================================================================================================
	// STATIC DATA
	//====================================================================================================================
	public static Action<JallaDex.Node, JallaDex.Packet, double>	sigWarehousePacketChanged;
	public static Action<JallaDex.Recipe, int>						sigBottlesSold;
	public static Action<double>									sigStockCountChanged;
	public static Action<int>										sigRecipeCountChanged;
	public static Action<float>										sigFireSaleRatioChanged;
	public static Action<JallaDex.Recipe, int, double>				sigFireSale;

	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	private JallaDex.Storage					_warehouse;

	private BuildingInstance					_warehouseBuilding;

	/// <summary>
	/// Multiplier applied to profit in fire-sale prices, computed from a base of 0.2 through
	/// upgrades.
	/// </summary>
	private float								_fireSaleRatio;

	private double								_stockCount;

	private int									_recipeCount;

	/// <summary>
	/// Transient object key that the jalladex storage node is registered under; it must match
	/// that key exactly or InitJallaDexReferences fails.
	/// </summary>
	private string								_warehouseNodeId = "CF_WAREHOUSE";

	public JallaDex.Storage					Warehouse
	{
		get { return _warehouse; }
	}

	public BuildingInstance						WarehouseBuilding
	{
		get { return _warehouseBuilding; }
	}

	public float								FireSaleRatio
	{
		get { return _fireSaleRatio; }
	}

	public double								StockCount
	{
		get { return _stockCount; }
	}

	public int									RecipeCount
	{
		get { return _recipeCount; }
	}

	//====================================================================================================================
	// MONO METHODS
	//====================================================================================================================
	protected override void						Awake()
	{
		base.Awake();

		AppManager.sigAppMainLoad.Add(Init, 5);
		JallaDexManager.sigFlowInitialised += InitJallaDexReferences;
		UpgradeManager.sigUpgradeLevelChanged += OnUpgradeLevelChanged;
		BottlerManager.sigBottlesComplete += OnBottlesComplete;
	}

	private void								Init()
	{
		_warehouseBuilding = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_WAREHOUSE, 0);

		// Force the initial stock count to be broadcast
		_stockCount = -1;
		// Because -1 never equals 0, the change check passes here, so WAREHOUSE_STOCK_COUNT is
		// written and the listeners get a first value.
		SetStockCount(0);

		UpdateFireSaleRatio();
	}

	private void								InitJallaDexReferences(JallaDexManager jallaDexManager)
	{
		// The storage must already be registered under _warehouseNodeId. AddBottles, TakeBottles
		// and the fire sale all use _warehouse, which is assigned only here.
		_warehouse = Transient.GetObject<JallaDex.Storage>(_warehouseNodeId);
		_warehouse.sigPacketChanged += OnWarehousePacketChanged;
		_warehouse.sigAmountChanged += OnWarehouseAmountChanged;
		// Reads the current amount at once instead of waiting for the next amount event.
		OnWarehouseAmountChanged(_warehouse.Amount);
	}

	//====================================================================================================================
	// PRIVATE METHODS
	//====================================================================================================================
	private void								OnWarehousePacketChanged(JallaDex.Node node, JallaDex.Packet packet, double delta)
	{
		if (sigWarehousePacketChanged != null)
		{
			sigWarehousePacketChanged(node, packet, delta);
		}
	}

	private void								OnWarehouseAmountChanged(double amount)
	{
		SetStockCount(amount);
		// The recipe count is the storage's packet count, re-read on every amount change.
		SetRecipeCount(_warehouse.PacketCount);
	}

	private void								SetStockCount(double stockCount)
	{
		// Exact comparison; an unchanged value writes nothing and signals nobody.
		if (_stockCount != stockCount)
		{
			_stockCount = stockCount;
			// Published under this key for readers outside this class, before listeners are told.
			Transient.SetDouble("WAREHOUSE_STOCK_COUNT", stockCount);

			if (sigStockCountChanged != null)
			{
				sigStockCountChanged(_stockCount);
			}
		}
	}

	private void								SetRecipeCount(int recipeCount)
	{
		if (_recipeCount != recipeCount)
		{
			_recipeCount = recipeCount;

			if (sigRecipeCountChanged != null)
			{
				sigRecipeCountChanged(_recipeCount);
			}
		}
	}

	private void								OnUpgradeLevelChanged(Upgrade upgrade)
	{
		if (upgrade.Target == UpgradeTarget.FireSaleRatio)
		{
			UpdateFireSaleRatio();
		}
	}

	private void								OnBottlesComplete(JallaDex.Recipe recipe, int count)
	{
		// Same path as AddBottles: the recipe's packet is created on first use, then raised by the
		// bottle count.
		JallaDex.Packet packet = Warehouse.FindOrCreatePacket(recipe.Id);
		packet.AddAmount(count);
	}

	private void								UpdateFireSaleRatio()
	{
		// The upgrade result comes back as a double and is narrowed to float.
		float ratio = (float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(UpgradeTarget.FireSaleRatio, 0.2);
		SetFireSaleRatio(ratio);
	}

	private void								SetFireSaleRatio(float fireSaleRatio)
	{
		if (_fireSaleRatio != fireSaleRatio)
		{
			_fireSaleRatio = fireSaleRatio;

			if (sigFireSaleRatioChanged != null)
			{
				sigFireSaleRatioChanged(_fireSaleRatio);
			}
		}
	}

	//====================================================================================================================
	// PUBLIC METHODS
	//====================================================================================================================
	public void									AddBottles(JallaDex.Recipe recipe, int count)
	{
		JallaDex.Packet packet = Warehouse.FindOrCreatePacket(recipe.Id);
		packet.AddAmount(count);
	}

	public bool									TakeBottles(string recipeId, int amount)
	{
		// A recipe with no packet logs an error and returns false, with nothing taken.
		JallaDex.Packet packet = _warehouse.FindPacket(recipeId);
		if (packet == null)
		{
			Debug.LogErrorFormat("WarehouseManager.TakeBottles - No {0} found in warehouse!", recipeId);
			return false;
		}

		// The take is requested as AllOrNothing. A return of 0 is treated as nothing taken; it is
		// logged with the packet's current amount and returns false.
		if (packet.TakeAmount(amount, JallaDex.TakeAmountMode.AllOrNothing) == 0)
		{
			Debug.LogErrorFormat("WarehouseManager.TakeBottles - Failed to take {0} of {1} from warehouse ({2} in stock)!", amount, recipeId, packet.Amount);
			return false;
		}

		if (sigBottlesSold != null)
		{
			// The recipe is looked up only after a successful take, and only when someone is
			// listening.
			JallaDex.Recipe recipe = SingletonBehaviour<RecipeManager>.Instance.FindRecipe(recipeId);
			sigBottlesSold(recipe, amount);
		}
		return true;
	}

	/// <summary>
	/// The bottles a fire sale of the share sells: the share is taken in whole percents, as shown, so
	/// the float steps do not drift, and rounded up, so any nonzero share sells at least one: 0.5 of 7
	/// stock gives 4.
	/// </summary>
	public int									GetFireSaleCount(JallaDex.Recipe recipe, float stockPercent)
	{
		return Mathf.CeilToInt(Mathf.RoundToInt(stockPercent * 100f) * recipe.Stock / 100f);
	}

	public double								GetFireSalePrice(JallaDex.Recipe recipe, float stockPercent)
	{
		if (recipe == null)
		{
			Debug.LogError("WarehouseManager.GetFireSalePrice - Invalid recipe!");
			return 0;
		}

		int count = GetFireSaleCount(recipe, stockPercent);
		// Count times profit times ratio, rounded down: 4 bottles at profit 7 with a ratio of 0.2
		// gives 5.6, which sells for 5.
		return Math.Floor(count * recipe.Profit * _fireSaleRatio);
	}

	public double								StartFireSale(JallaDex.Recipe recipe, float stockPercent)
	{
		if (recipe == null)
		{
			Debug.LogError("WarehouseManager.StartFireSale - Invalid recipe!");
			return 0;
		}

		JallaDex.Packet packet = _warehouse.FindPacket(recipe.Id);
		if (packet == null)
		{
			Debug.LogErrorFormat("WarehouseManager.StartFireSale - No {0} found in warehouse!", recipe.Id);
			return 0;
		}

		// Count and price both come from GetFireSaleCount on the same stock before the take, so
		// the bottles taken are exactly the bottles priced.
		int count = GetFireSaleCount(recipe, stockPercent);
		// The price stays 0 unless TakeBottles succeeds. A null recipe, a missing packet or a
		// failed take all return 0, and sigFireSale fires only on success.
		double price = 0;
		// Priced before the bottles leave the stock that the price is reckoned from.
		double salePrice = GetFireSalePrice(recipe, stockPercent);
		if (TakeBottles(recipe.Id, count))
		{
			price = salePrice;

			if (sigFireSale != null)
			{
				sigFireSale(recipe, count, price);
			}
		}
		return price;
	}
}
