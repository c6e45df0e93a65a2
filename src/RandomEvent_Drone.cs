/*
 * Drone variant of RandomEvent. Activate asks TownController to start a drone, a landed box counts
 * a drone tap and gives the reward at its hit position, and the drone finishing re-arms spawning.
 * The constructor subscribes to TownController's static signals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RandomEvent_Drone : RandomEvent
{
    public RandomEvent_Drone(Dictionary<string, string> row) : base(row)
    {
        TownController.sigDroneBoxLanded += OnBoxLanded;
        TownController.sigDroneFinished += OnDroneFinished;
    }

    protected override void Activate()
    {
        TownController.Instance.DroneStart();
    }

    #region Event Handlers
    private void OnBoxLanded(Vector3 hitPosition)
    {
        StatsManager.UpdateStat("STAT_DRONE_TAPS", 1);
        GiveReward(hitPosition);
    }

    private void OnDroneFinished()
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
            double droneProbabilityMultiplier = UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.DroneProbability, 1.0);
            // Dividing the spawn chance raises the odds: a base of 2 with a multiplier of 1.25
            // gives 1.6, so each roll succeeds with 0.1 / 1.6 = 6.25%.
            spawnChance /= (float)droneProbabilityMultiplier;
        }

        return spawnChance;
    }

    protected override float GetRewardValue()
    {
        float rewardValue = base.GetRewardValue();

        //? Apply upgrades
        if(UpgradeManager.Instance != null)
        {
            rewardValue = (float)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.DroneReward, rewardValue);
        }

        return rewardValue;
    }
}
