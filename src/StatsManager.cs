/*
 * Holds every stat defined by the stats CSV, the per-scope instances that track its value, and the
 * units used to format numbers. Awake builds everything from the two CSV assets and hooks into
 * persistence, day change and session start. After that, UpdateStat pushes a value to every
 * instance of a stat id, and readers look instances up by instance id or by scope and stat id.
 * Daily and lifetime instances are saved and restored, daily ones reset on a day change, and
 * session ones reset at session start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class StatsManager : SingletonBehaviour<StatsManager>
{
    public TextAsset csvStats;
    public TextAsset csvUnits;

    /// <summary>
    /// One list per single scope, created in Awake. Indexing with a combined scope flag finds no
    /// entry and throws.
    /// </summary>
    private Dictionary<StatScope, List<StatInstance>> _statInstances = new Dictionary<StatScope, List<StatInstance>>();
    private Dictionary<string, Stat> _statLookup = new Dictionary<string, Stat>();

    /// <summary>
    /// Every live instance of a stat id, including ones made through CreateStatInstance by other
    /// code. UpdateStatInternal walks these lists.
    /// </summary>
    private Dictionary<string, List<StatInstance>> _statIdToInstances = new Dictionary<string, List<StatInstance>>();
    /// <summary>
    /// Keyed by each instance's own Id and filled only by AddStat. Instances from other
    /// CreateStatInstance callers are therefore invisible to GetStatInstanceById and ValueForStat.
    /// </summary>
    private Dictionary<string, StatInstance> _instanceLookup = new Dictionary<string, StatInstance>();
    private Pool<StatInstance> _statInstancePool;

    private Dictionary<string, StatUnit> _unitLookup = new Dictionary<string, StatUnit>();

    protected override void Awake()
    {
        base.Awake();

        _statInstances[StatScope.Daily] = new List<StatInstance>();
        _statInstances[StatScope.Session] = new List<StatInstance>();
        _statInstances[StatScope.Lifetime] = new List<StatInstance>();

        _statInstancePool = new Pool<StatInstance>(true);
        _statInstancePool.ClearFunc = (statInstance) => { statInstance.Clear(); };

        if (csvStats != null)
        {
            var rows = new List<Dictionary<string, string>>();
            CSVTools.ParseCSV(csvStats.text, rows);

            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // Rows without an id are skipped. A row missing any column read here makes the
                // dictionary indexer throw and stops the load.
                var id = row["id"];

                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                var unitId = row["unitId"];
                // Enum.Parse throws when the text names no Stat.Type member.
                var type = (Stat.Type)Enum.Parse(typeof(Stat.Type), row["type"]);
                var userFacing = (row["userFacing"] == "yes");
                // Scopes combine as flags from the yes columns. For example, daily=yes and
                // lifetime=yes give Daily | Lifetime, and AddStat then creates two instances.
                var scope = (StatScope)0;

                if (row["daily"] == "yes")
                {
                    scope |= StatScope.Daily;
                }

                if (row["session"] == "yes")
                {
                    scope |= StatScope.Session;
                }

                if (row["lifetime"] == "yes")
                {
                    scope |= StatScope.Lifetime;
                }

                AddStat(id, unitId, type, scope, userFacing);
            }
        }

        if (csvUnits != null)
        {
            var rows = new List<Dictionary<string, string>>();
            CSVTools.ParseCSV(csvUnits.text, rows);

            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var unit = new StatUnit(row);
                // A later row with the same unit id replaces the earlier one.
                _unitLookup[unit.Id] = unit;
            }
        }

        PersistenceManager.sigResetState
            .Add(ResetStats, 0);

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState
            .Add(RestoreState, 1);
        TimeManager.sigDayChanged += OnDayChanged;

        GameManager.sigSessionStart += OnSessionStart;
    }

    private void SaveState(PersistedState persistedState)
    {
        // Session instances are left out, matching AddStat, which sets Serialize only on lifetime
        // and daily instances.
        SaveStatInstances(persistedState, _statInstances[StatScope.Daily]);
        SaveStatInstances(persistedState, _statInstances[StatScope.Lifetime]);
    }

    private void RestoreState(PersistedState persistedState)
    {
        RestoreStatInstances(persistedState, _statInstances[StatScope.Daily]);
        RestoreStatInstances(persistedState, _statInstances[StatScope.Lifetime]);
    }

    private void OnDayChanged(int day)
    {
        // The day count is not used: skipping several days resets daily values once, the same as
        // one day.
        ResetStatInstances(_statInstances[StatScope.Daily]);
    }

    public StatUnit GetUnit(string unitId)
    {
        // An unknown id logs and yields null, and the formatting methods then fall back to the
        // value's ToString.
        if (!_unitLookup.ContainsKey(unitId))
        {
            Debug.LogError("No unitId found with id=" + unitId);
            return null;
        }

        return _unitLookup[unitId];
    }

    public void ResetStats()
    {
        foreach (var stat in _statInstances)
        {
            ResetStatInstances(stat.Value);
        }
    }

    private void ResetStatInstances(List<StatInstance> instances)
    {
        for (var i = 0; i < instances.Count; i++)
        {
            var instance = instances[i];
            instance.Reset();
        }
    }

    private void SaveStatInstances(PersistedState persistedState, List<StatInstance> instances)
    {
        for (var i = 0; i < instances.Count; i++)
        {
            var instance = instances[i];
            instance.Save(persistedState);
        }
    }

    private void RestoreStatInstances(PersistedState persistedState, List<StatInstance> instances)
    {
        for (var i = 0; i < instances.Count; i++)
        {
            var instance = instances[i];
            instance.Load(persistedState);
        }
    }

    private void AddStat(string id, string unitId, Stat.Type type, StatScope scope, bool userFacing)
    {
        var stat = new Stat(id, unitId, type);
        _statLookup[id] = stat;

        // Each selected scope gets its own instance of the same stat, told apart by prefix. Only
        // the lifetime instance takes the userFacing flag.
        if ((scope & StatScope.Session) != 0)
        {
            var instance = CreateStatInstance(id);
            instance.Prefix = "SESSION.";
            _statInstances[StatScope.Session].Add(instance);
            AddToStatInstanceLookup(instance);
        }

        if ((scope & StatScope.Lifetime) != 0)
        {
            var instance = CreateStatInstance(id);
            instance.Prefix = "LIFETIME.";
            instance.Serialize = true;
            instance.IsUserFacing = userFacing;
            _statInstances[StatScope.Lifetime].Add(instance);
            AddToStatInstanceLookup(instance);
        }

        if ((scope & StatScope.Daily) != 0)
        {
            var instance = CreateStatInstance(id);
            instance.Prefix = "DAILY.";
            instance.Serialize = true;
            _statInstances[StatScope.Daily].Add(instance);
            AddToStatInstanceLookup(instance);
        }
    }

    private void AddToStatInstanceLookup(StatInstance statInstance)
    {
        var id = statInstance.Id;

        // On a duplicate, the first instance keeps the lookup slot, while the second stays in its
        // scope list and still receives updates.
        if (!_instanceLookup.ContainsKey(id))
        {
            _instanceLookup[id] = statInstance;
        }
        else
        {
            Debug.LogError("StatInstance with id " + id + " already exists in lookup");
        }
    }

    public StatInstance CreateStatInstance(string statId)
    {
        // Registering under the stat id here is what lets UpdateStat reach instances created by
        // any caller.
        var instance = _statInstancePool.Take();
        instance.SetStat(statId);

        if (!_statIdToInstances.ContainsKey(statId))
        {
            _statIdToInstances[statId] = new List<StatInstance>();
        }

        _statIdToInstances[statId].Add(instance);

        return instance;
    }

    public void DestroyStatInstance(StatInstance statInstance)
    {
        // Removes the instance only from the stat-id list before pooling it; scope lists and the
        // id lookup keep any reference they hold.
        var statId = statInstance.StatId;
        _statIdToInstances[statId].Remove(statInstance);
        _statInstancePool.Return(statInstance);
    }

    /// <summary>
    /// Returns false when no manager exists or the id has no instances. Otherwise it returns true
    /// if any instance reports an update.
    /// </summary>
    public static bool UpdateStat(string id, double value)
    {
        var success = false;

        if (Instance != null)
        {
            success = Instance.UpdateStatInternal(id, value);
        }

        return success;
    }

    private bool UpdateStatInternal(string id, double value)
    {
        var success = false;

        if (_statIdToInstances.ContainsKey(id))
        {
            var instances = _statIdToInstances[id];

            for (var i = 0; i < instances.Count; i++)
            {
                // Uses |= rather than || so every instance is updated even after one has returned
                // true.
                success |= instances[i].Update(value);
            }
        }

        return success;
    }

    public Stat GetStatById(string id)
    {
        Stat stat = null;

        if (!string.IsNullOrEmpty(id))
        {
            if (_statLookup.ContainsKey(id))
            {
                stat = _statLookup[id];
            }
            else
            {
                Debug.LogError("No Stat with id=" + id);
            }
        }

        return stat;
    }

    /// <summary>
    /// Takes an instance id, not a stat id.
    /// </summary>
    public StatInstance GetStatInstanceById(string id)
    {
        StatInstance statInstance = null;

        if (_instanceLookup.ContainsKey(id))
        {
            statInstance = _instanceLookup[id];
        }
        else
        {
            Debug.LogError("No StatInstance with id=" + id);
        }

        return statInstance;
    }

    public StatInstance GetStatInstance(StatScope scope, string statId)
    {
        // The scope must be exactly Daily, Session or Lifetime. Find returns the first instance
        // with that stat id.
        var instances = _statInstances[scope];
        StatInstance instance = null;

        if (instances != null)
        {
            instance = instances.Find(x => x.StatId == statId);
        }

        if (instance == null)
        {
            Debug.LogErrorFormat("StatsManager.GetStatInstance - No StatInstance with scope={0} statId={1}", scope, statId);
        }

        return instance;
    }

    public static string FormatStatValue(string statId, double value)
    {
        if (Instance != null)
        {
            return Instance.FormatStatValueInternal(statId, value);
        }
        return string.Empty;
    }

    private string FormatStatValueInternal(string statId, double value)
    {
        // Yields an empty string for an empty or unknown stat id, the unit's format when the unit
        // exists, and otherwise the value's ToString.
        var stat = GetStatById(statId);

        var str = string.Empty;

        if (stat != null)
        {
            var unit = GetUnit(stat.UnitId);

            if (unit != null)
            {
                str = unit.Format(value, null, null);
            }
            else
            {
                str = value.ToString();
            }
        }

        return str;
    }

    public static string FormatUnitValue(string unitId, float value)
    {
        if (Instance != null)
        {
            return Instance.FormatUnitValueInternal(unitId, value);
        }

        return string.Empty;
    }

    public static string FormatUnitValue(string unitId, double value)
    {
        if (Instance != null)
        {
            return Instance.FormatUnitValueInternal(unitId, value);
        }

        return string.Empty;
    }

    /// <summary>
    /// Same fallbacks as FormatUnitValueInternal, but passes both style strings on to
    /// StatUnit.Format.
    /// </summary>
    public string FormatUnitValueWithStyles(string unitId, double value, string unitStyle, string valueStyle)
    {
        string str = null;

        var unit = GetUnit(unitId);

        if (unit != null)
        {
            str = unit.Format(value, unitStyle, valueStyle);
        }
        else
        {
            str = value.ToString();
        }

        return str;
    }

    public string FormatUnitValueInternal(string unitId, double value)
    {
        string str = null;

        var unit = GetUnit(unitId);

        if (unit != null)
        {
            str = unit.Format(value, null, null);
        }
        else
        {
            str = value.ToString();
        }

        return str;
    }

    public string FormatUnitValueInternal(string unitId, float value)
    {
        return FormatUnitValueInternal(unitId, (double)value);
    }

    public static void OnSessionStart()
    {
        if (Instance != null)
        {
            var list = Instance._statInstances[StatScope.Session];

            for (int i = 0; i < list.Count; i++)
            {
                StatInstance statInstance = list[i];
                statInstance.Reset();
            }
        }
    }

    /// <summary>
    /// Returns 0 both for a missing manager or instance and for a real zero value.
    /// </summary>
    public static double ValueForStat(string id)
    {
        double val = 0;
        if (Instance != null)
        {
            var stat = Instance.GetStatInstanceById(id);
            if (stat != null)
            {
                val = stat.Value;
            }
        }

        return val;
    }
}
