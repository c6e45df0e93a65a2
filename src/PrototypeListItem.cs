/*
 * A list entry that shows one Prototype: its localized name and description, score, brew and
 * research times, bottle, tint colour, locked and purchased state, and its current recipe through
 * a nested RecipeListItem. The prototype comes either from SetPrototype or, when _transientId is
 * set, from the Transient store while the component is enabled. SetPrototype moves the
 * subscriptions to the prototype's recipe, unlock and purchase signals, so the widgets refresh
 * when the prototype itself changes. Purchase marks the prototype bought and runs a research pass
 * on its current recipe to replace it with a new final recipe.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using JallaDex;

public class PrototypeListItem : MonoBehaviour, IListItem {

	private Prototype				_prototype;

	/// <summary>
	/// Key in the Transient store; when empty the item is driven only through SetPrototype and
	/// ignores enable and disable.
	/// </summary>
	[SerializeField]
	private string				    _transientId;

	[SerializeField]
	protected MarkupText			_nameLabel;
	[SerializeField]
	protected MarkupText			_descLabel;
	[SerializeField]
	protected MarkupText			_scoreLabel;
	[SerializeField]
	protected MarkupText			_timeToBrewLabel;
	[SerializeField]
	protected MarkupText			_timeToResearchLabel;

	[SerializeField]
	private BottleRenderer			_bottleRenderer;

	[SerializeField]
	private RecipeListItem			_defaultRecipeListItem;

	[SerializeField]
	private GameObject			    _lockedObject;
	[SerializeField]
	private MarkupText			    _lockedCriteriaLabel;
	[SerializeField]
	private GameObject				_purchaseObject;
	[SerializeField]
	private StatDecrementer			_purchaseStatDecrementer;
	[SerializeField]
	private GameObject			    _purchasedObject;

	/// <summary>
	/// Each non-null entry is tinted with the prototype's LiquidCol on every Refresh.
	/// </summary>
	[SerializeField]
	private List<Graphic>		    _colourGraphics = new List<Graphic>();


	// Properties ============================================================
	public Prototype Prototype {
		get { return _prototype; }
	}

	public RecipeListItem DefaultRecipeListItem {
		get { return _defaultRecipeListItem; }
	}


	// Unity intefrace =======================================================
	private void OnEnable() {
		if (!string.IsNullOrEmpty (_transientId)) {
			// The callback is called once right away so the item shows the value already stored
			// under this key.
			Transient.AddChangedCallback (_transientId, OnTransientChanged);
			OnTransientChanged (_transientId);
		}
	}

	private void OnDisable() {
		if (!string.IsNullOrEmpty (_transientId)) {
			Transient.RemoveChangedCallback (_transientId, OnTransientChanged);
			// Clearing here also drops the subscriptions to the old prototype's signals.
			SetPrototype (null);
		}
	}

	// Signal handlers =======================================================
	private void OnTransientChanged(string id) {
		Prototype prototype = null;
		// Any stored value that is not an object clears the item rather than keeping the previous
		// prototype.
		if (Transient.GetType (id) == TransientType.Object) {
			prototype = Transient.GetObject<Prototype> (_transientId, null);
		}
		SetPrototype (prototype);
	}


	public virtual void Clear() {
		SetPrototype (null);
	}


	public void SetPrototype(Prototype prototype) {
		// Setting the same prototype again is a no-op: no signals are moved and no refresh runs.
		if (_prototype != prototype) {
			if (_prototype != null) {
				_prototype.sigCurrentRecipeChanged -= OnPrototypeDefaultRecipeChanged;
				_prototype.sigUnlockedChanged -= OnPrototypeUnlockedChanged;
				_prototype.sigPurchasedChanged -= OnPrototypePurchasedChanged;
			}

			_prototype = prototype;

			if (_prototype != null) {
				_prototype.sigCurrentRecipeChanged += OnPrototypeDefaultRecipeChanged;
				_prototype.sigUnlockedChanged += OnPrototypeUnlockedChanged;
				_prototype.sigPurchasedChanged += OnPrototypePurchasedChanged;
			}

			// A single refresh covers both set and clear, since Refresh handles a null prototype.
			Refresh ();
		}
	}

	private void OnPrototypeDefaultRecipeChanged(Prototype prototype, Recipe recipe) {
		// Only the nested recipe item changes here; the other widgets do not depend on the current
		// recipe.
		RefreshDefaultRecipe ();
	}

	private void OnPrototypeUnlockedChanged(Prototype prototype, bool unlocked) {
		Refresh ();
	}

	private void OnPrototypePurchasedChanged(Prototype prototype, bool purchased) {
		Refresh ();
	}


	public virtual void Refresh() {
		// Runs before the null check so a cleared item also clears its nested recipe item; every
		// other widget keeps its previous content when the prototype is null.
		RefreshDefaultRecipe ();

		if (_prototype == null) {
			return;
		}

		if (_nameLabel != null) {
			// For a prototype whose Id is X the name text becomes {loc:X} and the description
			// below becomes {loc:X_DESC}.
			_nameLabel.SetText ("{loc:" + _prototype.Id + "}");
		}

		if (_descLabel != null) {
			_descLabel.SetText ("{loc:" + _prototype.Id + "_DESC}");
		}

		if (_scoreLabel != null) {
			string scoreStr = StatsManager.FormatUnitValue ("UNIT_NULL", _prototype.Score);
			_scoreLabel.SetText (scoreStr);
		}

		if (_timeToBrewLabel != null) {
			string timeStr = StatsManager.FormatUnitValue ("UNIT_TIME_SHORT", _prototype.TimeToBrew);
			_timeToBrewLabel.SetText (timeStr);
		}

		if (_timeToResearchLabel != null) {
			string timeStr = StatsManager.FormatUnitValue("UNIT_TIME_SHORT", _prototype.TimeToResearch);
			_timeToResearchLabel.SetText (timeStr);
		}

		if (_bottleRenderer != null) {
			_bottleRenderer.SetPrototype (_prototype, true);
		}

		for (int i = 0; i < _colourGraphics.Count; ++i) {
			if (_colourGraphics [i] != null) {
				_colourGraphics [i].color = _prototype.LiquidCol;
			}
		}

		if (_lockedObject != null) {
			_lockedObject.SetActive (!_prototype.IsUnlocked);
		}

		// The label is rewritten only while the prototype is locked; once unlocked it keeps its
		// last text and its visibility is left to the locked object.
		if (_lockedCriteriaLabel != null && !_prototype.IsUnlocked) {
			string stat = _prototype.UnlockStat;
			string statValue = StatsManager.FormatStatValue (stat, _prototype.UnlockValue);
			// The unlock stat name serves as the localization key, with the formatted unlock value
			// as its argument.
			string desc = LocalizationManager.LocalizeFormat (stat, statValue);

			_lockedCriteriaLabel.SetText (desc);
		}

		if (_purchaseObject != null) {
			_purchaseObject.SetActive (!_prototype.IsPurchased);
		}

		if (_purchaseStatDecrementer != null) {
			_purchaseStatDecrementer.ComparisonValue = _prototype.Cost;
		}

		if (_purchasedObject != null) {
			_purchasedObject.SetActive (_prototype.IsPurchased);
		}
	}

	private void RefreshDefaultRecipe() {
		Recipe defaultRecipe = null;
		if (_prototype != null) {
			defaultRecipe = _prototype.CurrentRecipe;
		}

		if (_defaultRecipeListItem != null) {
			_defaultRecipeListItem.SetRecipe (defaultRecipe);
		}
	}

	public virtual void Purchase() {
		// Read before SetPurchased so the recipe that was current at purchase time is the one
		// upgraded. This method expects a prototype to be set.
		Recipe defaultRecipe = _prototype.CurrentRecipe;

		_prototype.SetPurchased (true);

		if (defaultRecipe != null) {
			// Really, we'd like to upgrade this recipe :D
			ResearchManager.Instance.InitResearchSetup (defaultRecipe);
			// The research calls run in this order to produce a designed recipe, which is read
			// from ResearchManager.Recipe and set to final before research is stopped.
			ResearchManager.Instance.StartResearch ();
			ResearchManager.Instance.ReadyForDesign ();

			Recipe newRecipe = ResearchManager.Instance.Recipe;
			newRecipe.SetState (RecipeState.Final);

			ResearchManager.Instance.StopResearch ();

			// A copy of the old recipe is taken before the replace, so the upgrade screen can show
			// the old state beside the upgraded one.
			Recipe originalRecipe = RecipeManager.Instance.DuplicateRecipe(defaultRecipe);

			RecipeManager.Instance.ReplaceRecipe (defaultRecipe, newRecipe);

			RecipeUpgradedScreen.Instance.ShowWithRecipes (originalRecipe, defaultRecipe);

			// The copy was needed only for the screen and is removed once ShowWithRecipes has been
			// called.
			RecipeManager.Instance.RemoveRecipe (originalRecipe);
		}
	}
}
