/*
 * Shows one shipment slot: its recipe, filled amount, how many bottles are still missing,
 * capacity, a fill slider and a full marker. It redraws whenever the slot's amount changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipmentSlotListItem : MonoBehaviour, IListItem {

    #region variables

    private ShipmentSlot _slot;

    [SerializeField] private RecipeListItem _recipeListItem;
    [SerializeField] private MarkupText _amountLabel;
    [SerializeField] private MarkupText _amountRemainingLabel;
    [SerializeField] private MarkupText _maxLabel;
    [SerializeField] private Slider _usageSlider;
    [SerializeField] private GameObject _slotFullObject;

    #endregion

    #region properties

    public ShipmentSlot Slot { get { return _slot; } }

    #endregion

    #region setters

    /// <summary>
    /// Moves the amount subscription to the new slot and redraws. Refresh returns early for null,
    /// so Clear resets the recipe item itself.
    /// </summary>
    public void SetSlot(ShipmentSlot slot) {
        if (_slot != slot) {
            if (_slot != null) {
                _slot.sigAmountChanged -= OnAmountChanged;
            }

            _slot = slot;

            if (_slot != null) {
                _slot.sigAmountChanged += OnAmountChanged;
            }

            Refresh();
        }
    }

    void OnAmountChanged(ShipmentSlot slot, int amount) {
        Refresh();
    }

    #endregion

    #region refresh

    public void Clear() {
        SetSlot(null);

        if (_recipeListItem != null) {
            _recipeListItem.SetRecipe(null);
        }
    }

    public void Refresh() {
        if (_slot == null) {
            return;
        }

        JallaDex.Recipe recipe = _slot.Recipe;

        // recipe
        if (_recipeListItem != null) {
            _recipeListItem.SetRecipe(recipe);

            if (_recipeListItem.BottleRenderer != null) {
                // An empty slot draws its bottle in monochrome, and any filled amount restores
                // colour.
                _recipeListItem.BottleRenderer.UseMonochrome = (_slot.Amount == 0);
            }
        }

        // amount
        if (_amountLabel != null) {
            string amountString = StatsManager.FormatUnitValue("UNIT_NULL", _slot.Amount);
            _amountLabel.SetText(amountString);
        }

        // remaining amount
        if (_amountRemainingLabel != null) {
            string remainingAmountString = null;
            // Shows "X to go" while bottles are missing, otherwise the slot's capacity in bottles.
            // With Max 10 and Amount 7 it shows 3 to go; with Amount 10 it shows 10 bottles.
            int amountRemaining = _slot.Max - _slot.Amount;
            if (amountRemaining > 0) {
                string amountRemainingString = StatsManager.FormatUnitValue("UNIT_NULL", amountRemaining);
                remainingAmountString = LocalizationManager.LocalizeFormat("MENU_X_TO_GO", amountRemainingString); // @localize
            }
            else {
                remainingAmountString = StatsManager.FormatUnitValue("UNIT_BOTTLES", _slot.Max);
            }
            _amountRemainingLabel.SetText(remainingAmountString);
        }

        // max
        if (_maxLabel != null) {
            string maxString = StatsManager.FormatUnitValue("UNIT_NULL", _slot.Max);
            _maxLabel.SetText(maxString);
        }

        // usage
        if (_usageSlider != null) {
            // normalizedValue maps Progress onto the slider's own min-max range, so Progress 0.5
            // puts the handle halfway whatever that range is.
            _usageSlider.normalizedValue = _slot.Progress;
        }

        if (_slotFullObject != null) {
            _slotFullObject.SetActive(_slot.IsFull);
        }
    }

    #endregion
}
