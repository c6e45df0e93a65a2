/*
 * Limo variant of RandomEvent. Activate asks TownController to start a limo, pressing it counts a
 * limo tap and gives the reward at the press position, and the limo finishing re-arms spawning.
 * The constructor subscribes to its TownController signals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RandomEvent_Limo : RandomEvent
{
    public RandomEvent_Limo(Dictionary<string, string> row) : base(row)
    {
        TownController.sigLimoPressed += OnLimoPressed;
        TownController.sigLimoFinished += OnLimoFinished;
    }

    protected override void Activate()
    {
        TownController.Instance.LimoStart();
    }

    #region Event Handlers
    private void OnLimoPressed(Vector3 hitPosition)
    {
        StatsManager.UpdateStat("STAT_LIMO_TAPS", 1);
        GiveReward(hitPosition);
    }

    private void OnLimoFinished()
    {
        Finished();
    }
    #endregion


    protected override float GetSpawnChance()
    {
        float spawnChance = base.GetSpawnChance();

        //? Apply upgrades
        if (UpgradeManager.Instance != null)
        {
            double limoProbabilityMultiplier = UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.LimoProbability, 1.0);
            // A multiplier of 2 halves the spawn chance, so 4 becomes 2, doubling each roll's odds
            // from 2.5% to 5%.
            spawnChance /= (float)limoProbabilityMultiplier;
        }

        return spawnChance;
    }

    protected override float GetRewardValue()
    {
        float rewardValue = base.GetRewardValue();

        //? Apply upgrades
        if (UpgradeManager.Instance != null)
        {
            // The random base reward is passed through the LimoReward upgrades before it is flown.
            rewardValue = (float)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.LimoReward, rewardValue);
        }

        return rewardValue;
    }
}
