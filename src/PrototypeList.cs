/*
 * Rebuilds a list item for each prototype from RecipeManager that passes the purchase and preset
 * filters, in the manager's order. It refreshes when the app reports main ready and whenever a
 * prototype's purchased state changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JallaDex;

public class PrototypeList : BaseList<PrototypeListItem>
{
    [SerializeField] bool _showUnpurchased;
    [SerializeField] bool _showPreset = true;

    protected override void Awake()
    {
        base.Awake();
        
        AppManager.sigAppMainReady += () =>
        {
            RefreshList();
        };

        RecipeManager.sigPrototypePurchasedChanged += OnPrototypePurchasedChanged;
    }

    void OnPrototypePurchasedChanged(Prototype prototype, bool purchased)
    {
        RefreshList();
        LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
    }

    public override void RefreshList()
    {
        // Returns before Clear, so a missing prefab, container or manager leaves existing items as
        // they are.
        if (_listContent == null || _itemPrefab == null)
        {
            return;
        }

        RecipeManager recipeManager = RecipeManager.Instance;
        if (recipeManager == null)
        {
            return;
        }
        
        Clear();

        List<Prototype> prototypes = recipeManager.Prototypes;
        for (int i = 0; i < prototypes.Count; ++i)
        {
            Prototype prototype = prototypes[i];

            if (!_showUnpurchased && !prototype.IsPurchased) continue;

            Recipe recipe = prototype.CurrentRecipe;
            // Prototypes without a current recipe are skipped whatever the filters say.
            if (recipe == null) continue;
            if (!_showPreset && recipe.IsPreset) continue;

            PrototypeListItem item = SpawnItem();
            item.SetPrototype(prototype);
        }
    }
}
