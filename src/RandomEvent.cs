/*
 * Base for timed random events built from a CSV row. While waiting, Tick rolls a spawn check at a
 * fixed period. A successful roll stops the waiting and calls the subclass's Activate, and the
 * subclass calls Finished to start waiting again. GiveReward flies a random reward from a world
 * position and reports it on a static analytics signal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public abstract class RandomEvent
{
    [SerializeField]
    private string _type;

    [SerializeField]
    private float _spawnChance;

    [SerializeField]
    private float _timer;

    [SerializeField]
    private string _rewardStat;


    [SerializeField]
    private float _minReward;

    [SerializeField]
    private float _maxReward;

    [SerializeField]
    private BrewAlert _alertPrefab;

    /// <summary>
    /// Sets both the roll period (0.1 × 60 = 6 timer units) and the numerator of the roll
    /// probability.
    /// </summary>
    private float _spawnInterval = (1.0f / 10.0f);

    private bool _waitingToSpawn;

    /// <summary>
    /// spawn_chance must parse, or the constructor throws; unparsable rewards stay 0. A failed
    /// prefab load is logged and leaves the alert unset.
    /// </summary>
    public RandomEvent(Dictionary<string, string> row)
    {
        _spawnChance = float.Parse(row["spawn_chance"], CultureInfo.InvariantCulture);
        _rewardStat = row["reward_stat"];
        _type = row["type"]; //? used to lookup event since c# type can't be serialized
        float.TryParse(row["min_reward"], NumberStyles.Float, CultureInfo.InvariantCulture, out _minReward);
        float.TryParse(row["max_reward"], NumberStyles.Float, CultureInfo.InvariantCulture, out _maxReward);

        string alertPrefabPath = row["alert_prefab"];
        if(! string.IsNullOrEmpty(alertPrefabPath))
        {
            GameObject alertPrefab = (GameObject)Resources.Load(alertPrefabPath);
            if(alertPrefab != null)
            {
                _alertPrefab = alertPrefab.GetComponent<BrewAlert>();
            }
            else
            {
                Debug.LogErrorFormat("RandomEvent - Unable to load alert prefab '{0}'!", alertPrefabPath);
            }
        }
        SetWaitingToSpawn(true);
    }

    public void Tick(float deltaTime)
    {
        if(!_waitingToSpawn)
        {
            return;
        }

        _timer += deltaTime;
        if(_timer > (_spawnInterval * 60) )
        {
            _timer = 0;
            float spawnChance = GetSpawnChance();
            // The success chance is 0.1 divided by the spawn chance: a value of 2 gives 5% per
            // roll, and any value at or below 0.1 succeeds on every roll.
            if( UnityEngine.Random.value <= (_spawnInterval / spawnChance))
            {
                SetWaitingToSpawn(false);
                Activate();
            }
        }
    }

    protected abstract void Activate();

    protected void SetWaitingToSpawn(bool waitingToSpawn)
    {
        if(_waitingToSpawn != waitingToSpawn)
        {
            _waitingToSpawn = waitingToSpawn;
        }
    }

    protected virtual float GetSpawnChance()
    {
        return _spawnChance;
    }

    protected virtual float GetRewardValue()
    {
        return UnityEngine.Random.Range(_minReward, _maxReward);
    }

    protected void Finished()
    {
        SetWaitingToSpawn(true);
    }

    protected void GiveReward(Vector3 worldPos)
    {
        float rewardValue = GetRewardValue();
        Flocker.Instance.StartFlockFromWorld(worldPos, _rewardStat, rewardValue);

        if(sigEventRewardGiven != null)
        {
            // Analytics receives the value rounded up, so 12.3 is reported as 13, while the flock
            // uses the unrounded value.
            sigEventRewardGiven(_type, _rewardStat, (float)(int)Math.Ceiling(rewardValue));
        }
    }

    /// <summary>
    /// The prefab is cast with as, so a prefab that is not a T passes null to the spawner.
    /// </summary>
    protected T SpawnAlert<T>() where T: BrewAlert
    {
        return BrewAlertManager.Instance.SpawnBrewAlert(_alertPrefab as T);
    }

    //? Analytics
    public static Action<string, string, float> sigEventRewardGiven;
}
