/*
 * Turns one prototype's popularity into bottle sales over time. Fractional sales build up in
 * _amount until at least one whole bottle can be taken from pub stock, and each sale is paid into
 * STAT_CASH.
 */
using System;
using UnityEngine;
using JallaDex;

public class Distributor
{
    private Prototype _prototype;
    private float _amount;

    public Action<Recipe, int> sigBottlesSold;

    public Distributor(Prototype prototype)
    {
        _prototype = prototype;
        _amount = 0;
    }

    public void Tick(float deltaTime, float baseSalesRate)
    {
        if (!_prototype.IsPurchased)
        {
            return;
        }

        Recipe recipe = _prototype.CurrentRecipe;

        int stock = DistributionManager.Instance.GetPubStock(recipe);
        if (stock == 0)
        {
            // With no stock, the built-up fraction is dropped so sales do not resume in a burst.
            _amount = 0;
            return;
        }

        _amount += _prototype.Popularity * baseSalesRate * deltaTime;
        if (_amount >= 1f)
        {
            // For example, popularity 0.4, rate 1.5 and deltaTime 2 add 1.2, so one bottle sells
            // and 0.2 carries over.
            int numSold = Mathf.FloorToInt(_amount);
            numSold = Mathf.Min(numSold, stock);

            if (DistributionManager.Instance.TakePubStock(recipe, numSold))
            {
                // _amount is reduced only after a successful take, so a failed take keeps the
                // built-up amount.
                _amount -= numSold;

                //update how much cash was earned and send signals
                float cashEarned = recipe.Profit * numSold;

                StatsManager.UpdateStat("STAT_CASH", cashEarned);

                if (sigBottlesSold != null)
                {
                    sigBottlesSold(recipe, numSold);
                }
            }
        }
    }
}
