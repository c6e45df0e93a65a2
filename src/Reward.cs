/*
 * Holds a reward definition parsed from one row of named string columns, exposed read-only. Text
 * keys are derived from the id, and the duration is converted to seconds.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Reward {
    /// <summary>
    /// Only _id has SerializeField, so Unity serialization keeps just the id; the other fields come
    /// only from the constructor.
    /// </summary>
    [SerializeField]
    private string _id;
    private int _durationHours;
    private int _durationMinutes;
    private string _units;
    private int _amount;
    private string _nextReward;
    private bool _activateOnStartup;

    /// <summary>
    /// Throws if a column is missing or a number fails to parse. Only the exact lowercase "yes"
    /// enables ActivateOnStartup.
    /// </summary>
    public Reward(Dictionary<string, string> row)
    {
        _id = row["Id"];
        _durationHours = int.Parse(row["DurationHours"]);
        _durationMinutes = int.Parse(row["DurationMinutes"]);
        _units = row["Units"];
        _amount = int.Parse(row["Amount"]);
        _nextReward = row["NextReward"];
        _activateOnStartup = row["ActivateOnStartup"] == "yes";
    }

    public string Id
    {
        get
        {
            return _id;
        }
    }

    /// <summary>
    /// An id "X" gives "X_TITLE".
    /// </summary>
    public string TitleId
    {
        get
        {
            return _id + "_TITLE";
        }
    }

    public string DescId
    {
        get
        {
            return _id + "_DESC";
        }
    }

    public int DurationHours
    {
        get
        {
            return _durationHours;
        }
    }

    public int DurationMinutes
    {
        get
        {
            return _durationMinutes;
        }
    }

    public int TotalDurationSeconds
    {
        get
        {
            // One hour and 30 minutes give 3600+1800=5400.
            return _durationHours * 60 * 60 + _durationMinutes * 60;
        }
    }

    public string Units
    {
        get
        {
            return _units;
        }
    }

    public int Amount
    {
        get
        {
            return _amount;
        }
    }

    public string NextReward
    {
        get
        {
            return _nextReward;
        }
    }

    public bool ActivateOnStartup
    {
        get
        {
            return _activateOnStartup;
        }
    }
}
