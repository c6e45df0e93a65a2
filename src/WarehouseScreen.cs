/*
 * Runs the warehouse screen. It tracks which recipe is selected in a snapping grid laid over the
 * PrototypeList, follows that recipe's stock changes, and publishes capacity, usage, stock,
 * fire-sale price and fire-sale ratio to Transient. A chunked usage bar gets one chunk per listed
 * prototype. Pushing the screen pauses DistributionManager and selects the first recipe; popping
 * it resumes distribution and clears the selection.
 */
using UnityEngine;
using JallaDex;

public class WarehouseScreen : SingletonBehaviour<WarehouseScreen> 
{
	[SerializeField] ChunkedBar _usageBar;
	[SerializeField] Color _selectedUsageCol;
	[SerializeField] Color _unselectedUsageCol;

	Screen _screen;
	PrototypeList _prototypeList;
	ScrollRectGridSnap _recipeGridSnap;

	public Screen Screen { get { return _screen; } }

	Recipe _recipe;

	BuildingInstance _buildingInstance;

	protected override void Awake()
	{
		base.Awake();

		AppManager.sigAppMainReady += Init;

		WarehouseManager.sigFireSaleRatioChanged += OnFireSaleRatioChanged;

		// Child components are looked up once in Awake.
		_prototypeList = GetComponentInChildren<PrototypeList>();

		_recipeGridSnap = GetComponentInChildren<ScrollRectGridSnap>();
		if(_recipeGridSnap != null) _recipeGridSnap.sigSelectedIxChanged += OnSelectedRecipeChanged;

		_screen = GetComponent<Screen>();

		if(_screen != null)
		{
			_screen.sigShow += OnScreenShow;
			_screen.sigHide += OnScreenHideCompleted;
		}
	}

	void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		// Only a Push resets the selection to the first recipe; other show transitions keep the
		// current one.
		if(transition == ScreenTransition.Push)
		{
			DistributionManager.Instance.SetActive(false);

			if(_recipeGridSnap != null && _recipeGridSnap.ChildCount > 0)
			{
				_recipeGridSnap.ScrollToIx(0);

				// Selection is applied directly here rather than relying on the scroll to raise
				// sigSelectedIxChanged; SetRecipe ignores a repeat of the same recipe.
				OnSelectedRecipeChanged(0);
			}
		}

		RefreshWarehouseTransients();
	}

	void OnScreenHideCompleted(Screen screen, ScreenTransition transition)
	{
		// Only a Pop resumes distribution and clears the recipe, which also removes the stock
		// handler.
		if(transition == ScreenTransition.Pop)
		{
			DistributionManager.Instance.SetActive(true);

			SetRecipe(null);
		}
	}

	void Init()
	{
		_buildingInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_WAREHOUSE, 0);

		if(_buildingInstance != null) _buildingInstance.sigBuildingChanged += OnBuildingChanged;

		// Publishes the current ratio right away so the ratio text exists before the first change.
		OnFireSaleRatioChanged(WarehouseManager.Instance.FireSaleRatio);
	}

	void OnBuildingChanged(BuildingInstance instance, Building building)
	{
		RefreshWarehouseTransients();
	}

	void RefreshWarehouseTransients()
	{
		if(_buildingInstance != null)
		{
			// Capacity is the slot-0 warehouse's value including upgrades.
			Transient.SetDouble("WAREHOUSE_CAPACITY", _buildingInstance.GetCurrentValueWithUpgrades());
		}

		Storage warehouse = WarehouseManager.Instance.Warehouse;

		if(warehouse != null)
		{
			Transient.SetFloat("WAREHOUSE_USAGE", warehouse.Progress);
			Transient.SetBool("WAREHOUSE_IS_EMPTY", warehouse.IsEmpty);
		}

		RefreshStockTransient();
	}

	void RefreshStockTransient()
	{
		int currentStock = 0;

		if(_recipe != null)
		{
			currentStock = _recipe.Stock;
		}

		Transient.SetInt("WAREHOUSE_RECIPE_STOCK", currentStock);

		double firePrice = 0;

		if(_recipe != null)
		{
			// The price is for a quantity of 1.
			firePrice = WarehouseManager.Instance.GetFireSalePrice(_recipe, 1);
		}

		Transient.SetDouble("RECIPE_FIRE_SALE_PRICE", firePrice);

		if(_usageBar != null)
		{
			_usageBar.Clear();

			// Without a selected recipe or a warehouse instance, the bar stays empty after Clear.
			if(_recipe != null && _buildingInstance != null)
			{
				float maxCapacity = (float)_buildingInstance.GetCurrentValueWithUpgrades();

				var items = _prototypeList.Items;

				for(int i = 0; i < items.Count; ++i)
				{
					Recipe recipe = items[i].Prototype.CurrentRecipe;

					// Recipes are matched by reference to choose the highlight colour.
					Color barColor = recipe == _recipe ? _selectedUsageCol : _unselectedUsageCol;

					// Each chunk is a fraction of capacity: a stock of 30 in a capacity of 120
					// gives 0.25.
					float usage = (float)recipe.Stock / maxCapacity;

					_usageBar.AddChunk(usage, barColor);
				}
			}
		}
	}

	void OnSelectedRecipeChanged(int ix)
	{
		Debug.LogFormat("RECIPE {0} selected", ix);

		if(_prototypeList == null) return;

		Recipe recipe = null;

		// An index out of range gives a null recipe, which clears the selection.
		if(ix >= 0 && ix < _prototypeList.Items.Count)
		{
			recipe = _prototypeList.Items[ix].Prototype.CurrentRecipe;
		}

		SetRecipe(recipe);
	}

	void SetRecipe(Recipe recipe)
	{
		if(_recipe != recipe)
		{
			if(_recipe != null) _recipe.sigStockChanged -= OnRecipeStockChanged;

			_recipe = recipe;

			if(_recipe != null)
			{
				_recipe.sigStockChanged += OnRecipeStockChanged;

				OnRecipeStockChanged(_recipe, _recipe.Stock);
			}

			// Published even when null, so readers see that no recipe is selected.
			Transient.SetObject("WAREHOUSE_RECIPE", _recipe);

			RefreshStockTransient();
		}
	}

	void OnRecipeStockChanged(Recipe recipe, int stock)
	{
		RefreshStockTransient();
	}

	void OnFireSaleRatioChanged(float ratio)
	{
		Transient.SetFloat("WAREHOUSE_FIRE_SALE_RATIO", ratio);

		string ratioStr = StatsManager.FormatUnitValue("UNIT_PERCENT", ratio);
		string ratioText = LocalizationManager.LocalizeFormat("MENU_FIRE_SALE_FOR_X_VALUE", ratioStr);
		Transient.SetString("WAREHOUSE_FIRE_SALE_RATIO_TEXT", ratioText);
	}

	public void ShowFireSaleScreen()
	{
		// The fire-sale screen is found through Transient and is pushed only if it is there; the
		// recipe is stored first so that screen can read it.
		Transient.SetObject("RECIPE_FIRE_SALE", _recipe);

		Screen screen = Transient.GetObject<Screen>("SCREEN_FIRE_SALE");
		if(screen != null) ScreenManager.Instance.Push(screen);
	}

	public void StartFireSale()
	{
	}
}
