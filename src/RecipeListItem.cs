/*
 * Shows one Recipe in a UI row, filling whichever optional labels, images and child widgets are
 * assigned. It keeps them current by subscribing to the recipe's stock, change and level signals
 * and to the static upgrade signal. The recipe arrives either directly through SetRecipe or
 * through a transient id, whose changed callback is registered in OnEnable and removed in
 * OnDisable. SetRecipe is where subscriptions move from the old recipe to the new one, so every
 * recipe swap goes through it. When a DraggableItem sits on the same object, drag start copies the
 * recipe into the dragged object's RecipeListItem and drag end clears it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JallaDex;
using System;

public class RecipeListItem : MonoBehaviour, IListItem
{	
	Recipe _recipe;
	
	/// <summary>
	/// Key into the Transient store; when non-empty, the item follows whatever Recipe object is
	/// stored under it.
	/// </summary>
	[SerializeField] string _transientId;

	[SerializeField] protected RawImage _labelImage;
	[SerializeField] protected MarkupText _nameLabel;
	[SerializeField] protected MarkupText _profitLabel;
	[SerializeField] protected string _profitLocalizationId;
	[SerializeField] protected MarkupText _scoreLabel;
	[SerializeField] protected MarkupText _levelLabel;
	
	[SerializeField] protected string _scoreLocalizationId;
	[SerializeField] protected MarkupText _stockLabel;
	[SerializeField] protected string _stockLocalizationId;
	[SerializeField] protected bool _useStockUnits;
	
	[SerializeField] protected MarkupText _fireSalePriceLabel;
	[SerializeField] protected MarkupText _timeToBrewLabel;

	[SerializeField] protected StatDecrementer _researchCostDecrementer;
	[SerializeField] protected List<Graphic> _colourGraphics = new List<Graphic>();
	
	[SerializeField] RecipeTweakList _tweakList;
	[SerializeField] PrototypeListItem _prototypeListItem;
	
	/// <summary>
	/// Level threshold for the bottle renderer. Recipes below it are drawn in monochrome, and
	/// recipes at or above it in colour.
	/// </summary>
	[SerializeField] int _bottleRendererMinLevel;
	[SerializeField] BottleRenderer _bottleRenderer;
	[SerializeField] GameObject _notPresetObject;
	
	[SerializeField] Button _editButton;
	[SerializeField] PopupPanel _popupPanel;
	
	Storage _warehouse;

	public Recipe Recipe {
		get {
			return _recipe;
		}
	}
	
	public string TransientId {
		get {
			return _transientId;
		}
		set {
			SetTransientId (value);
		}
	}
	
	public BottleRenderer BottleRenderer {
		get {
			return _bottleRenderer;
		}
	}

	/// <summary>
	/// The callback is invoked once right after registering, so the item shows the value already
	/// stored without waiting for a change.
	/// </summary>
	void OnEnable () {
		if (false == string.IsNullOrEmpty (_transientId)) {
			Transient.AddChangedCallback (_transientId, OnTransientChanged);
			OnTransientChanged (_transientId);
		}
	}

	/// <summary>
	/// Clearing through SetRecipe(null) unhooks the recipe and UpgradeManager signals. This only
	/// happens for transient-driven items; items filled by a direct SetRecipe keep their
	/// subscriptions while disabled.
	/// </summary>
	void OnDisable () {
		if (false == string.IsNullOrEmpty (_transientId)) {
			Transient.RemoveChangedCallback (_transientId, OnTransientChanged);
			SetRecipe (null);
		}
	}

	DraggableItem _draggableItem;
	
	/// <summary>
	/// Drag signals are hooked once here rather than in OnEnable, so they stay connected while the
	/// object is disabled.
	/// </summary>
	void Awake () {
		if (_draggableItem == null) {
			_draggableItem = GetComponent<DraggableItem> ();
		}
		
		if (_draggableItem != null) {
			_draggableItem.sigDragStart += OnDragStart;
			_draggableItem.sigDragEnd += OnDragEnd;
		}
	}
	
	/// <summary>
	/// The id argument is ignored and _transientId is read instead. A value that is not an Object
	/// leaves the current recipe in place.
	/// </summary>
	void OnTransientChanged (string id) {
		if (Transient.GetType (_transientId) == TransientType.Object) {
			Recipe recipe = Transient.GetObject <Recipe> (_transientId);
			SetRecipe (recipe);
		}
	}

	/// <summary>
	/// The OnDisable/OnEnable pair moves the changed callback from the old key to the new one.
	/// OnDisable clears the recipe only if the old id was non-empty.
	/// </summary>
	void SetTransientId (string transientId) {
		if (_transientId != transientId) {
			OnDisable ();
			_transientId = transientId;
			OnEnable ();
		}
	}

	public virtual void Clear () {
		SetRecipe (null);
	}

	/// <summary>
	/// The identity check prevents duplicate handlers. Re-setting the same recipe would otherwise
	/// add every handler again, including the static upgrade one, which is held only while a recipe
	/// is present.
	/// </summary>
	public void SetRecipe (Recipe recipe) {
		if (_recipe != recipe) {
			if (_recipe != null) {
				_recipe.sigStockChanged -= OnRecipeStockChanged;
				_recipe.sigRecipeChanged -= OnRecipeChanged;
				_recipe.sigLevelChanged -= OnRecipeLevelChanged;
				UpgradeManager.sigUpgradeLevelChanged -= OnUpgradeLevelChanged;
			}
			
			_recipe = recipe;
			
			if (_recipe != null) {
				_recipe.sigStockChanged += OnRecipeStockChanged;
				_recipe.sigRecipeChanged += OnRecipeChanged;
				_recipe.sigLevelChanged += OnRecipeLevelChanged;
				UpgradeManager.sigUpgradeLevelChanged += OnUpgradeLevelChanged;
			}
			
			if (_bottleRenderer != null) {
				_bottleRenderer.SetRecipe (_recipe);
			}
			
			Refresh ();
		}
	}
	
	void OnRecipeChanged (Recipe recipe) {
		Refresh ();
	}
	
	void OnRecipeLevelChanged (Recipe recipe, int level) {
		Refresh ();
	}
	
	/// <summary>
	/// Only profit-targeted upgrades affect this row, so only the profit label is redrawn.
	/// </summary>
	void OnUpgradeLevelChanged (Upgrade upgrade) {
		if (upgrade.Target == UpgradeTarget.RecipeProfit) {
			RefreshProfit ();
		}
	}

	/// <summary>
	/// The target is the static DraggableItem.DraggedObject, not the argument. If it carries a
	/// RecipeListItem, it is given this row's recipe so it renders the same content while dragged.
	/// </summary>
	void OnDragStart (DraggableItem draggableItem) {
		GameObject draggedObject = DraggableItem.DraggedObject;
		
		if (draggedObject != null) {
			RecipeListItem recipeListItem = draggedObject.GetComponent <RecipeListItem> ();
			
			if (recipeListItem != null) {
				recipeListItem.SetRecipe (_recipe);
			}
		}
	}
	
	/// <summary>
	/// Clearing the dragged row through SetRecipe(null) also drops its signal subscriptions.
	/// </summary>
	void OnDragEnd (DraggableItem draggableItem) {
		GameObject draggedObject = DraggableItem.DraggedObject;
		
		if (draggedObject != null) {
			RecipeListItem recipeListItem = draggedObject.GetComponent <RecipeListItem> ();
			
			if (recipeListItem != null) {
				recipeListItem.SetRecipe (null);
			}
		}
	}
	
	void OnRecipeStockChanged (Recipe recipe, int stock) {
		RefreshStock ();
	}

	/// <summary>
	/// With no recipe it returns before touching any widget, so labels keep whatever they last
	/// showed. Every widget is optional and skipped when unassigned.
	/// </summary>
	public virtual void Refresh () {
		if (_recipe == null) {
			return;
		}
		
		if (_labelImage != null) {
			Texture symbolTexture = SymbolManager.Instance.GetSymbolTexture (_recipe.LabelSymbol);
			_labelImage.texture = symbolTexture;
		}
		
		if (_nameLabel != null) {
			_nameLabel.SetText (_recipe.Name);
		}
		
		RefreshProfit ();

		if (_levelLabel != null) {
			string levelFormat = StatsManager.FormatUnitValue ("UNIT_NULL", _recipe.Level);
			_levelLabel.SetText (levelFormat);
		}

		if (_scoreLabel != null) {
			string scoreFormat = StatsManager.FormatUnitValue ("UNIT_NULL", _recipe.Score);
			
			if (false == string.IsNullOrEmpty (_scoreLocalizationId)) {
				scoreFormat = LocalizationManager.LocalizeFormat (_scoreLocalizationId, scoreFormat);
			}

			_scoreLabel.SetText (scoreFormat);
		}
		
		RefreshStock ();
		
		if (_fireSalePriceLabel != null) {
			double fireSalePrice = WarehouseManager.Instance.GetFireSalePrice (_recipe, 0.5f);
			string fireSaleFormat = StatsManager.FormatUnitValue ("UNIT_CASH", fireSalePrice);
			_fireSalePriceLabel.SetText (fireSaleFormat);
		}

		if (_timeToBrewLabel != null) {
			string timeToBrewFormat = StatsManager.FormatUnitValue ("UNIT_RACETIME", _recipe.TimeToBrew);
			_timeToBrewLabel.SetText (timeToBrewFormat);
		}
		
		if (_tweakList != null) {
			_tweakList.SetRecipe (_recipe);
		}
		
		if (_prototypeListItem != null) {
			_prototypeListItem.SetPrototype (_recipe.Prototype);
		}

		// Each non-null graphic is tinted with the prototype's liquid colour.
		for (int i = 0; i < _colourGraphics.Count; ++i) {
            if (_colourGraphics[i] != null)
            {
                _colourGraphics[i].color = _recipe.Prototype.LiquidCol;
            }
		}
		
		if (_notPresetObject != null) {
			_notPresetObject.SetActive (false == _recipe.IsPreset);
		}
		
		if (_bottleRenderer != null) {
			// Example: with a minimum of 3, a level-2 recipe gives useBottle false and monochrome
			// on, while a level-3 recipe renders in colour.
			bool useBottle = _recipe.Level >= _bottleRendererMinLevel;
			_bottleRenderer.UseMonochrome = false == useBottle;
		}
		
		if (_researchCostDecrementer != null) {
			_researchCostDecrementer.CostLabelLocalizationId = "MENU_RESEARCH_IMPROVE_WITH_COST";
			_researchCostDecrementer.ComparisonValue = _recipe.ResearchCost;
		}
	}

	/// <summary>
	/// Also called directly by the stock signal, so a stock change redraws only this label. It
	/// reads _recipe without a null check; its callers are Refresh after its guard and the held
	/// recipe's own signal.
	/// </summary>
	void RefreshStock () {
		if (_stockLabel != null) {
			string stockUnit = _useStockUnits == true ? "UNIT_BOTTLES" : "UNIT_NULL";
			string stockFormat = StatsManager.FormatUnitValue (stockUnit, _recipe.Stock);
			
			// When a localization id is set, the formatted number is inserted into that localized
			// format.
			if (false == string.IsNullOrEmpty (_stockLocalizationId)) {
				stockFormat = LocalizationManager.LocalizeFormat (_stockLocalizationId, stockFormat);
			}
			
			_stockLabel.SetText (stockFormat);
		}
	}
	
	/// <summary>
	/// Also runs from the upgrade signal, which is subscribed only while a recipe is held.
	/// </summary>
	void RefreshProfit () {
		if (_profitLabel != null) {
			string profitFormat = StatsManager.FormatUnitValue ("UNIT_CASH", _recipe.Profit);
			
			if (false == string.IsNullOrEmpty (_profitLocalizationId)) {
				profitFormat = LocalizationManager.LocalizeFormat (_profitLocalizationId, profitFormat);
			}
			
			_profitLabel.SetText (profitFormat);
		}
	}

	/// <summary>
	/// The brewhouse comes from the SELECTED_BREWHOUSE transient; if none is stored, nothing
	/// happens.
	/// </summary>
	public virtual void SelectForBrewing () {
		Brewhouse brewhouse = Transient.GetObject<Brewhouse> ("SELECTED_BREWHOUSE");
		
		if (brewhouse != null) {
			brewhouse.SetRecipe (_recipe);
			brewhouse.StartBrewing ();
		}
	}

	/// <summary>
	/// Sets the packet's amount to 0 rather than removing it. The popup is hidden even when no
	/// warehouse or packet is found.
	/// </summary>
	public void DumpFromWarehouse () {
		Storage warehouse = BreweryManager.Instance.Warehouse;
		
		if (warehouse != null) {
			Packet recipePacket = warehouse.FindPacket (_recipe.Id);
			if (recipePacket != null) {
				recipePacket.Amount = 0;
			}
		}
		
		if (_popupPanel != null) {
			_popupPanel.Hide ();
		}
	}
	
	/// <summary>
	/// Publishes the recipe under POPUP_BEER_RECIPE while the popup is open. The hide handler
	/// clears that key and unsubscribes itself, so each Show adds it exactly once more.
	/// </summary>
	public void ShowPopupPanel () {
		if (_popupPanel != null) {
			Transient.SetObject ("POPUP_BEER_RECIPE", _recipe);
			
			_popupPanel.sigHideComplete += OnPopupPanelHideComplete;
			_popupPanel.Show (this.transform);
		}
	}
	
	void OnPopupPanelHideComplete (PopupPanel popupPanel) {
		Transient.SetObject <Recipe> ("POPUP_BEER_RECIPE", null);
		
		_popupPanel.sigHideComplete -= OnPopupPanelHideComplete;
	}
	
	/// <summary>
	/// Recipes whose prototype is not purchased are not shared; the call does nothing.
	/// </summary>
	public void ShowShareScreen () {
		if (_recipe.Prototype.IsPurchased) {
			ShareController.Instance.ShareRecipePoster (_recipe, ShareShowMode.WithButtons);
		}
	}
	
	/// <summary>
	/// The pop happens unconditionally, even when ShowShareScreen then does nothing for an
	/// unpurchased prototype.
	/// </summary>
	public void PopCurrentScreenAndShowShareScreen () {
		ScreenManager.Instance.Pop ();
		
		ShowShareScreen ();
	}
	
	public void ShowBottleDesignScreen () {
		BottleDesignerScreen.Instance.ShowWithRecipe (_recipe, BottleDesignerMode.Edit);
	}
	
	/// <summary>
	/// Pops the current screen before opening the designer in Finalise mode.
	/// </summary>
	public void FinaliseRecipe () {
		ScreenManager.Instance.Pop ();
		BottleDesignerScreen.Instance.ShowWithRecipe (_recipe, BottleDesignerMode.Finalise);
	}
	
	public void CopyCustomisationToClipboard () {
		_recipe.CopyCustomisationToClipboard ();
	}
}
