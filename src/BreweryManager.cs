/*
 * Singleton that ties the brewery's game state together. Awake only hooks persistence, hops,
 * JallaDex and app events; Init then looks up the warehouse building, the piggy bank product and
 * its display, and settles the brewery name. Each JallaDex tick it sizes the warehouse storage
 * from the building's value and its upgrades. A hops upgrade resets buildings, brewhouse and cash,
 * then fires sigResetBrewery. It also starts and completes the tutorial, mirrors the piggy bank
 * stat into its product, and filters and scores recipes for other code.
 */
using System;
using System.Collections.Generic;
using JallaDex;
using UnityEngine;

public class BreweryManager : SingletonBehaviour<BreweryManager>
{
	[SerializeField]
	private float _defaultCash = 2500.0f;

	[SerializeField]
	private float _defaultCaps = 50.0f;

#region Private Members

	/// <summary>
	/// Looked up once the JallaDex flow is initialised; Warehouse stays null until then, and
	/// JallaDexTick checks for that.
	/// </summary>
	private string _warehouseNodeId = "CF_WAREHOUSE";
	private string _breweryName;

	private JallaDex.Storage _warehouse;
	private BuildingInstance _warehouseBuilding;

	/// <summary>
	/// Lifetime piggy bank stat; its value is copied into the product's Amount on change and taken
	/// in full when the product is bought.
	/// </summary>
	private StatValue _piggyBankStat = "STAT_PIGGY_BANK";
	private InAppProduct _piggyBankProduct;
	private AlertManager _piggyBankDisplay;

#endregion // Private Members

#region Public Events

	public static System.Action sigTutorialCompleted;
	public static OrderedAction sigResetBrewery = new OrderedAction();

#endregion // Public Events

#region Public Properties

	public string BreweryName {
		get { return _breweryName; }
	}

	public JallaDex.Storage Warehouse {
		get { return _warehouse; }
	}

	public BuildingInstance WarehouseBuilding {
		get { return _warehouseBuilding; }
	}

#endregion // Public Properties


#region Events

	/// <summary>
	/// Only event hookups happen here; lookups of other singletons wait for Init, which runs on
	/// sigAppMainReady.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		JallaDexManager.sigFlowInitialised += InitJallaDexReferences;
		PersistenceManager.sigSaveState += SaveState;
		PersistenceManager.sigRestoreState.Add(RestoreState, OrderedActionGroup.MEDIUM);
		PersistenceManager.sigResetState.Add(ResetState, OrderedActionGroup.MEDIUM);
		AppManager.sigAppMainReady += Init;
		HopsManager.sigActiveHopsChanged += OnActiveHopsChanged;
		HopsUpgradedScreen.sigScreenShowCompleted += OnHopsUpgradedScreenShowCompleted;
	}

	void Init ()
	{
		// Without an in-app purchase manager the product stays null, and OnPiggyBankChanged then
		// does nothing.
		if (SingletonBehaviour<InAppPurchaseManager>.Instance != null) {
			_piggyBankProduct = SingletonBehaviour<InAppPurchaseManager>.Instance.FindProduct ("IAP_GOLD_CAPS_PIGGY_BANK");
			_piggyBankProduct.sigPurchaseSuccessful += OnPiggyBankPurchased;
		}

		_piggyBankStat.AddChangedCallback (StatScope.Lifetime, OnPiggyBankChanged, true);
		_piggyBankDisplay = Transient.GetObject<AlertManager> ("PIGGY_BANK_DISPLAY");
		JallaDexManager.sigUpdate += JallaDexTick;
		MainScreen.sigIntroWipeCompleted += OnIntroWipeCompleted;
		_warehouseBuilding = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance (BuildingType.BLD_WAREHOUSE, 0);

		// The default only when no name was restored (the restore runs before this).
		SetBreweryName (_breweryName ?? LocalizationManager.Localize("MENU_BREW_TOWN"));
	}

	private void OnIntroWipeCompleted()
	{
		CheckTutorialStart ();
	}

#endregion // Events

	private void InitJallaDexReferences(JallaDexManager jallaDexManager)
	{
		_warehouse = Transient.GetObject<JallaDex.Storage>(_warehouseNodeId);
	}

	private void OnActiveHopsChanged (Hops hops)
	{
		// Hops changes during startup or a state reset are ignored, so restoring saved hops does
		// not pop up the upgrade screen.
		if(AppManager.IsInitialised == false || PersistenceManager.IsResetting) {
			return;
		}

		var hopsUpgradedScreen = SingletonBehaviour<HopsUpgradedScreen>.Instance;
		hopsUpgradedScreen.ShowWithHops (hops);
	}

	/// <summary>
	/// Once the upgrade screen has shown, the brewery starts over: buildings and brewhouse reset,
	/// lifetime cash goes to 0, then sigResetBrewery listeners run in their order.
	/// </summary>
	private void OnHopsUpgradedScreenShowCompleted ()
	{
		var buildingManager = SingletonBehaviour<BuildingManager>.Instance;
		buildingManager.ResetState ();

		var brewhouseManager = SingletonBehaviour<BrewhouseManager>.Instance;
		brewhouseManager.ResetState ();

		var cash = SingletonBehaviour<StatsManager>.Instance.GetStatInstance (StatScope.Lifetime, "STAT_CASH");
		cash.SetValue (0);
		
		if (sigResetBrewery != null) {
			sigResetBrewery.Invoke();
		}
	}

	private void SaveState(PersistedState persistedState)
	{
		// Brewery name
		persistedState.SetString("BREWERY_NAME", _breweryName);
	}

	private void RestoreState(PersistedState persistedState)
	{
		// Brewery name
		string breweryName = persistedState.GetString("BREWERY_NAME", _breweryName);
		SetBreweryName(breweryName);
	}

	private void ResetState()
	{
	}

	private void JallaDexTick(float deltaTime)
	{
		// Capacity is recomputed every tick from the building's current value with warehouse
		// storage upgrades applied, so upgrades show up on the next tick.
		if(_warehouse != null) {
			double maxAmount = _warehouseBuilding.GetCurrentValue ();
			maxAmount = SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades (UpgradeTarget.WarehouseStorage, maxAmount);
			_warehouse.Max = maxAmount;
		}
	}

	private void OnPiggyBankChanged(StatInstance instance, double value)
	{
		if (_piggyBankProduct != null) {
			// The stat is truncated for the product, e.g. 12.7 becomes 12.
			_piggyBankProduct.Amount = (int)value;

			if (_piggyBankDisplay != null) {
				_piggyBankDisplay.CreateAlert<AlertPrefab> (null, null, null, null, 2.0f);
			}
		}
	}

	private void OnPiggyBankPurchased (InAppProduct product)
	{
		// Taking the whole lifetime balance empties the piggy bank after each purchase.
		double amount = _piggyBankStat.GetValue (StatScope.Lifetime);
		_piggyBankStat.TryTake (StatScope.Lifetime, amount);
	}

	/// <summary>
	/// Stores the name and publishes it as the BREWERY_NAME transient string for anything that
	/// reads it.
	/// </summary>
	public void SetBreweryName(string name)
	{
		_breweryName = name;
		Transient.SetString("BREWERY_NAME", _breweryName);
	}

	/// <summary>
	/// New players get starting cash, gold caps and the full tutorial with saving off; returning
	/// players get saving switched back on.
	/// </summary>
	private void CheckTutorialStart()
	{
		if (GetTutorialCompleted () == false) {
			StatsManager.UpdateStat ("STAT_CASH", 2500);
			StatsManager.UpdateStat ("STAT_GOLD_CAPS", 5);
			SingletonBehaviour<TutorialManager>.Instance.ShowFullTutorial ();
			// Disable save until user has completed tutorial
			SingletonBehaviour<PersistenceManager>.Instance.DisableSave ();
		}
		else {
			SingletonBehaviour<PersistenceManager>.Instance.EnableSave ();
		}
	}

	public bool GetTutorialCompleted()
	{
		double tutorialCompleted = StatsManager.ValueForStat ("LIFETIME.STAT_TUTORIAL_COMPLETED");
		Debug.LogFormat ("LIFETIME.STAT_TUTORIAL_COMPLETED = {0}", tutorialCompleted);
		// Any value of 1 or more counts as completed.
		return tutorialCompleted >= 1;
	}

	/// <summary>
	/// Turns back on the saving that CheckTutorialStart switched off, then notifies
	/// sigTutorialCompleted listeners.
	/// </summary>
	public void SetTutorialCompleted()
	{
		StatsManager.UpdateStat ("STAT_TUTORIAL_COMPLETED", 1);
		SingletonBehaviour<PersistenceManager>.Instance.EnableSave ();
		if (sigTutorialCompleted != null) {
			sigTutorialCompleted ();
		}
	}

	/// <summary>
	/// Marks the tutorial complete first so saving resumes, then hides and disables the tutorial
	/// manager component.
	/// </summary>
	public void DisableTutorial()
	{
		SetTutorialCompleted ();
		SingletonBehaviour<TutorialManager>.Instance.Hide ();
		SingletonBehaviour<TutorialManager>.Instance.enabled = false;
	}
		
	void OnWelcomeScreenHideCompleted (Screen screen, ScreenTransition transition)
	{
		StatsManager.UpdateStat ("STAT_CASH", _defaultCash);
		StatsManager.UpdateStat ("STAT_GOLD_CAPS", _defaultCaps);
	}

	private void IncrementGoldenBottletops (int delta)
	{
		StatsManager.UpdateStat("STAT_GOLD_CAPS", delta);
	}

	public void ShowRecipeDesignScreen (JallaDex.Recipe recipe)
	{
		// Transients are updated before the push so the designer screen reads this recipe when
		// shown.
		JallaDex.Recipe.UpdateTransients ("RECIPE_DESIGN", recipe);
		var screen = Transient.GetObject<Screen> ("SCREEN_DESIGNER");
		var screenManager = SingletonBehaviour<ScreenManager>.Instance;
		screenManager.Push (screen);
	}



	/// <summary>
	/// Appends matches to the caller's list without clearing it. Each set flag adds a condition
	/// that must hold, except IsHidden, whose absence excludes hidden recipes. Example: IsFinal |
	/// InStock keeps recipes that are final, have stock above zero and are not hidden. Null recipes
	/// and recipes without a prototype are skipped.
	/// </summary>
	public void GetRecipes(RecipeFilter filter, List<JallaDex.Recipe> recipes)
	{
		var allRecipes = SingletonBehaviour<RecipeManager>.Instance.Recipes;

		for (int i = 0; i < allRecipes.Count; i++) {		
			bool filterMatch = true;
			var recipe = allRecipes [i];

			if (recipe == null || recipe.Prototype == null) {
				continue;
			}

			if ((filter & RecipeFilter.IsFinal) != 0) {
				filterMatch &= recipe.IsFinal;
			}

			if ((filter & RecipeFilter.Brewing) != 0) {
				filterMatch &= SingletonBehaviour<BrewhouseManager>.Instance.IsRecipeBrewing(recipe);
			}

			if ((filter & RecipeFilter.InStock) != 0) {
				filterMatch &= recipe.Stock > 0;
			}

			if ((filter & RecipeFilter.IsPrototypeCurrent) != 0) {
				filterMatch &= recipe.IsPrototypeCurrent;
			}

			if ((filter & RecipeFilter.IsUnlocked) != 0) {
				filterMatch &= recipe.Prototype.IsUnlocked;
			}

			if ((filter & RecipeFilter.IsCustomised) != 0) {
				filterMatch &= recipe.IsPreset == false;
			}

			if ((filter & RecipeFilter.IsPurchased) != 0) {
				filterMatch &= recipe.Prototype.IsPurchased;
			}

			if ((filter & RecipeFilter.InStockOrPrototypeDefault) != 0) {
				filterMatch &= recipe.Stock > 0 || recipe.IsPrototypeCurrent;
			}

			if ((filter & RecipeFilter.IsHidden) == 0) {
				filterMatch &= recipe.IsHidden == false;
			}

			if (filterMatch == true) {
				recipes.Add (recipe);
			}
		}
	}

	/// <summary>
	/// Sums the Score of the current recipe of each purchased prototype; unpurchased prototypes and
	/// those with no current recipe add nothing.
	/// </summary>
	public float GetRangeScore()
	{
		float score = 0;
		var prototypes = SingletonBehaviour<RecipeManager>.Instance.Prototypes;

		for (int i = 0; i < prototypes.Count; i++) {
			var prototype = prototypes [i];

			if (prototype.IsPurchased == false) {
				continue;
			}

			JallaDex.Recipe recipe = prototype.CurrentRecipe;

			if(recipe != null) {
				score += recipe.Score;
			}
		}

		return score;
	}
}
