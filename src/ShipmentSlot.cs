/*
 * Holds one recipe's share of a shipment: the recipe (saved by id), the maximum number of bottles,
 * the current amount and a lock flag. While unlocked, Amount follows the recipe's stock capped at
 * Max, and it is recomputed whenever the stock or Max changes. Locking freezes Amount at its
 * current value.
 */
using System;
using UnityEngine;
using JallaDex;

[Serializable]
public class ShipmentSlot : ISerializationCallbackReceiver
{
    [SerializeField]
    private string _recipeId;
    private Recipe _recipe;

    [SerializeField]
    private int _max;

    [SerializeField]
    private int _amount;

    [SerializeField]
    private bool _locked;

    public Action<ShipmentSlot, int> sigAmountChanged;

    public Recipe Recipe { get { return _recipe; } set { SetRecipe(value); } }
    public int Max { get { return _max; } set { SetMax(value); } }
    public int Amount { get { return _amount; } set { SetAmount(value); } }
    public bool IsFull { get { return _amount >= _max; } }
    public bool IsLocked { get { return _locked; } }
    public float Progress { get { return (_max > 0) ? (float)_amount / (float)_max : 0.0f; } }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Restores the recipe from its saved id through RecipeManager, which must already have
    /// restored its recipes. Linking the recipe also recomputes Amount unless the slot is locked.
    /// </summary>
    public void OnAfterDeserialize()
    {
        var recipeManager = RecipeManager.Instance;

        if (recipeManager != null && !string.IsNullOrEmpty(_recipeId))
        {
            var recipe = recipeManager.FindRecipe(_recipeId);
            SetRecipe(recipe);
        }
    }

    /// <summary>
    /// SetRecipe(null) drops the stock subscription. The other fields are reset directly, so no
    /// sigAmountChanged is raised.
    /// </summary>
    public void Clear()
    {
        SetRecipe(null);

        _amount = 0;
        _max = 0;
        _locked = false;
    }

    public void Lock()
    {
        _locked = true;
    }

    /// <summary>
    /// Moves the stock subscription to the new recipe and syncs Amount right away. _recipeId always
    /// follows the recipe, including becoming null.
    /// </summary>
    private void SetRecipe(Recipe recipe)
    {
        if(_recipe != recipe)
        {
            if(_recipe != null)
            {
                _recipe.sigStockChanged -= OnRecipeStockChanged;
            }

            _recipe = recipe;
            _recipeId = (_recipe != null) ? _recipe.Id : null;

            if(_recipe != null)
            {
                _recipe.sigStockChanged += OnRecipeStockChanged;

                OnRecipeStockChanged(_recipe, _recipe.Stock);
            }
        }
    }

    private void OnRecipeStockChanged(Recipe recipe, int stock)
    {
        UpdateAmount();
    }

    /// <summary>
    /// Example: stock 35 with Max 20 gives Amount 20, and stock 12 gives 12. A locked slot keeps
    /// its value.
    /// </summary>
    private void UpdateAmount()
    {
        if(!_locked && _recipe != null)
        {
            var amount = Mathf.Min(_recipe.Stock, _max);
            SetAmount(amount);
        }
    }

    private void SetMax(int max)
    {
        if(_max != max)
        {
            _max = max;
            UpdateAmount();
        }
    }

    private void SetAmount(int amount)
    {
        if(_amount != amount)
        {
            _amount = amount;

            if(sigAmountChanged != null)
            {
                sigAmountChanged(this, _amount);
            }
        }
    }
}
