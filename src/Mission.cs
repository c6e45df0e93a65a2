/*
 * Tracks one multi-level mission built from a data row. It subscribes to a StatsManager stat
 * instance, compares the stat against a target that grows each level, and moves through
 * MissionState values, firing sigStateChanged and sigCurrentValueChanged. Only _levelsCompleted
 * and _state carry [SerializeField]. After deserialization the state is replayed to listeners and
 * completion is checked again. Claiming a reward commits a level, then either restarts progress or
 * completes the mission.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;

[Serializable]
public class Mission : ISerializationCallbackReceiver
{
    string _id;
    public string Id { get { return _id; } }

    MissionType _type;
    public MissionType Type { get { return _type; } }

    StatInstance _targetStat;
    double _targetValue;
    float _targetScale;
    float _targetBump;

    public double CurrentValue { get { return GetCurrentValue(); } }
    public double TargetValue { get { return GetCurrentTargetValue(); } }
    public string TargetStatId { get { return GetTargetStatId(); } }

    string _rewardStatId;
    double _rewardValue;
    float _rewardScale;

    public double RewardValue { get { return GetCurrentRewardValue(); } }
    public string RewardStatId { get { return _rewardStatId; } }

    int _levels;
    public int Levels { get { return _levels; } }

    [SerializeField]
    int _levelsCompleted = 0;

    Sprite _icon;
    public Sprite Icon { get { return _icon; } }

    [SerializeField]
    MissionState _state;

    public MissionState State { get { return _state; } }

    public System.Action<Mission, double> sigCurrentValueChanged;
    public System.Action<Mission, MissionState> sigStateChanged;

    /// <summary>
    /// Expects the keys id, type, target_stat, target_value, target_scale, target_bump,
    /// reward_stat, reward_value, reward_scale, levels and icon, and a missing key throws; decimals
    /// use the invariant culture, so "1.5" parses the same in every locale.
    /// </summary>
    public Mission(Dictionary<string, string> row)
    {
        _id = row["id"];
        _type = (MissionType)Enum.Parse(typeof(MissionType), row["type"]);

        // Build up instance of main target tracking
        string targetStat = row["target_stat"];

        // Initialize the target stat tracking
        StatScope statScope = _type == MissionType.LIFETIME_STATS ? StatScope.Lifetime : StatScope.Session;

        // LIFETIME_STATS missions read the stat's lifetime scope and all other types its session
        // scope; when no instance is found the mission never subscribes, CurrentValue stays 0 and
        // TargetStatId is null.
        _targetStat = SingletonBehaviour<StatsManager>.Instance.GetStatInstance(statScope, targetStat);
        if (_targetStat != null)
        {
             _targetStat.sigOnChanged += OnTargetStatValueChanged;
        }

        _targetValue = double.Parse(row["target_value"], CultureInfo.InvariantCulture);
        _targetScale = float.Parse(row["target_scale"], CultureInfo.InvariantCulture);
        _targetBump = float.Parse(row["target_bump"], CultureInfo.InvariantCulture);

        _rewardStatId = row["reward_stat"];
        _rewardValue = double.Parse(row["reward_value"], CultureInfo.InvariantCulture);
        _rewardScale = float.Parse(row["reward_scale"], CultureInfo.InvariantCulture);

        _levels = int.Parse(row["levels"]);

        string iconName = row["icon"];

        if (!string.IsNullOrEmpty(iconName))
        {
            _icon = SpriteManager.FindSprite(iconName);
        }

        // Checks right away, so a stat already at target moves an InProgress mission to
        // ReadyToClaim without waiting for a change.
        UpdateCompletion();
    }

    #region ISerializationCallbackReceiver implementation
    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        MissionState currentState = _state;
        // Clearing to None first makes SetState see a change, so sigStateChanged fires with the
        // restored state.
        _state = MissionState.None;
        SetState(currentState);

        UpdateCompletion();
    }
    #endregion

    public void Reset()
    {
        SetLevelsCompleted(0);
        SetState(MissionState.InProgress);
    }

    void UpdateCompletion()
    {
        if (_targetStat != null)
        {
            OnTargetStatValueChanged(_targetStat, _targetStat.Value);
        }
    }

    void OnTargetStatValueChanged(StatInstance statInstance, double value)
    {
        // Reads the stat's Value directly, not the arguments. Only InProgress advances to
        // ReadyToClaim, but listeners get the value in every state.
        bool meetsTarget = _targetStat.Value >= GetCurrentTargetValue();
        if (meetsTarget && _state == MissionState.InProgress)
        {
            SetState(MissionState.ReadyToClaim);
        }

        if (sigCurrentValueChanged != null)
        {
            sigCurrentValueChanged(this, _targetStat.Value);
        }
    }

    void SetLevelsCompleted(int levelsCompleted)
    {
        if (_levelsCompleted != levelsCompleted)
        {
            _levelsCompleted = levelsCompleted;
        }
    }

    double GetCurrentValue()
    {
        double currentValue = 0;
        if (_targetStat != null)
        {
            currentValue = _targetStat.Value;
        }
        return currentValue;
    }


    double GetCurrentTargetValue()
    {
        return GetTargetValueForLevel(_levelsCompleted);
    }

    double GetTargetValueForLevel(int level)
    {
        // Compounds per level: with target 100, scale 2, bump 10 and 3 levels, level 0 gives 100,
        // level 1 gives 210 and level 2 gives 430; level 3 is capped at _levels - 1 and also gives
        // 430.
        double targetValue = _targetValue;

        for (int i = 1; i <= Mathf.Min((_levels - 1), level); i++)
        {
            targetValue = targetValue * _targetScale + _targetBump;
        }

        return targetValue;
    }

    string GetTargetStatId()
    {
        string currentStatId = null;
        if (_targetStat != null)
        {
            currentStatId = _targetStat.StatId;
        }

        return currentStatId;
    }

    double GetCurrentRewardValue()
    {
        return GetRewardValueForLevel(_levelsCompleted);
    }

    public double GetRewardValueForLevel(int level)
    {
        // Same cap as targets but with no bump: a reward of 50 with scale 1.5 gives 50, 75 and
        // 112.5 for levels 0 to 2.
        double rewardValue = _rewardValue;

        for (int i = 1; i <= Mathf.Min((_levels - 1), level); i++)
        {
            rewardValue = rewardValue * _rewardScale;
        }

        return rewardValue;
    }

    void SetState(MissionState state)
    {
        if (_state != state)
        {
            _state = state;
            if (sigStateChanged != null)
            {
                sigStateChanged(this, _state);
            }
        }
    }
        
    // Only set this when we come from the recieved reward confirm scene
    public bool SetRewardClaimed()
    {
        // Returns true only when a level was committed; called outside ReadyToClaim, it changes
        // nothing and returns false.
        bool result = false;

        if (_state != MissionState.ReadyToClaim)
        {
            return result;
        }

        // Commit the current level
        if (_levelsCompleted < _levels)        
        {
            SetLevelsCompleted(_levelsCompleted + 1);
            result = true;
        }

        // While levels remain, the mission restarts and at once checks the next, larger target;
        // claiming the last of 3 levels sets Completed instead.
        if (_levelsCompleted < _levels)
        {
            SetState(MissionState.InProgress);
            UpdateCompletion();
        }
        else
        {
            SetState(MissionState.Completed);
        }

        return result;
    }

    public string GetDisplayString()
    {
        return LocalizationManager.Localize(_id);
    }

    public string GetDescDisplayString()
    {
        return GetDescDisplayStringForLevel(_levelsCompleted);
    }

    public string GetDescDisplayStringForLevel(int level)
    {
        // Works for any level, so upcoming targets can be shown; the target stat id is the
        // localization key and the formatted value its argument.
        double targetValue = GetTargetValueForLevel(level);
        string targetStatId = GetTargetStatId();
        string formattedValue = StatsManager.FormatStatValue(targetStatId, targetValue);

        return LocalizationManager.LocalizeFormat(targetStatId, formattedValue);
    }
}
