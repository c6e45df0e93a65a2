/*
 * Fills a list with one RecipeListItem for each recipe that BreweryManager returns for the
 * configured filter flags. It rebuilds the whole list on enable, when the app reports ready, and
 * on every recipe added, removed, hidden or current-recipe change. Stock-count changes trigger a
 * rebuild only when the filter includes InStock.
 */
using UnityEngine;
using System.Collections.Generic;

using JallaDex;

public class RecipeList : BaseList<RecipeListItem>
{
	// Member vars =========================================================== 
	[SerializeField, EnumFlag]
	private RecipeFilter			_filter;

	/// <summary>
	/// Reused on each refresh instead of allocating a new list.
	/// </summary>
	private List<Recipe>			_recipesScratch		= new List<Recipe> ();


	// Unity interface =======================================================
	protected override void Awake() {
        base.Awake ();

		// We need managers to have initialised themselves before connecting, as
		// they don't always broadcast "ready" signals.
		AppManager.sigAppMainReady += () => {
			RefreshList ();
		};
    }

    protected void OnEnable() {
        ConnectSignals ();
        RefreshList ();
    }

    private void OnDisable() {
        DisconnectSignals ();
    }

	private void ConnectSignals() {
		// Only connect to inventory changed signals if we have an InStock filter, for performance.
		if ((_filter & RecipeFilter.InStock) != 0) {
			WarehouseManager.sigRecipeCountChanged	+= OnWarehouseAmountChanged;
		}

		RecipeManager.sigRecipeAdded		+= OnRecipeAdded;
		RecipeManager.sigRecipeRemoved		+= OnRecipeRemoved;
		RecipeManager.sigRecipeHidden		+= OnRecipeHidden;
		RecipeManager.sigCurrentRecipeChanged += OnCurrentRecipeChanged;
	}

	private void DisconnectSignals() {
		if ((_filter & RecipeFilter.InStock) != 0) {
			WarehouseManager.sigRecipeCountChanged	-= OnWarehouseAmountChanged;
		}

		RecipeManager.sigRecipeAdded		-= OnRecipeAdded;
		RecipeManager.sigRecipeRemoved		-= OnRecipeRemoved;
		RecipeManager.sigRecipeHidden		-= OnRecipeHidden;
		RecipeManager.sigCurrentRecipeChanged	-= OnCurrentRecipeChanged;
	}

	// Signals from Recipe Manager ===========================================
	private void OnRecipeAdded(Recipe recipe) {
		RefreshList ();
	}

	private void OnRecipeRemoved(Recipe recipe) {
		RefreshList ();
	}

	private void OnRecipeHidden(Recipe recipe) {
		RefreshList ();
	}

	private void OnCurrentRecipeChanged(Prototype prototype, Recipe recipe) {
		RefreshList ();
	}


	// Signals from inventory ================================================
	private void OnWarehouseAmountChanged(int recipeCount) {
		RefreshList ();
	}


	// Public interface ======================================================
	public override void RefreshList() {
		// An empty filter matches nothing, so the list is left as it is rather than cleared.
		if (_listContent == null || _filter == 0) {
			return;
		}

		RecipeManager recipeManager = RecipeManager.Instance;
		if (recipeManager == null) {
			return;
		}

		_recipesScratch.Clear ();
		BreweryManager.Instance.GetRecipes (_filter, _recipesScratch);
		SetRecipes (_recipesScratch);
	}

	public void SetRecipes(List<Recipe> recipes) {
		// Every refresh destroys the old items and spawns new ones, so items keep no state between
		// refreshes.
		Clear ();

		// Items are spawned in reverse: for recipes A, B, C, SetRecipe is called with C, then B,
		// then A.
		for (int i = recipes.Count - 1; i >= 0; --i) {
			RecipeListItem recipeListItem = SpawnItem ();
			recipeListItem.SetRecipe (recipes [i]);
		}
	}
}
