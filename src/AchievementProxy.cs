/*
 * Tracks one achievement defined by a table row. The constructor subscribes to each listed stat's
 * change signal, and every change runs Check, which compares each stat with the target at the same
 * position. When all targets are met, Check marks the achievement network dirty and then earned.
 * Both flags are persisted through PrefsManager under keys built from id, and SetEarned fires
 * sigEarned. ReportToServer sends full progress to the social platform and clears the dirty flag
 * only on success, and Init reloads both flags so earned state survives restarts.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;
using System.Globalization;

[System.Serializable]
public class AchievementProxy
{
    public string id;
    public string id_Platform; // ID used by the platform
        
    [SerializeField] private string _title;

    [SerializeField] private string _descPre; // Description before unlock
    [SerializeField] private string _descPost; // Description after unlock
    public int points;
    public bool hidden;

    [SerializeField] private Sprite _icon;
    [SerializeField] private bool _isEarned;
    [SerializeField] private bool _isNetworkDirty;

    public System.Action<AchievementProxy> sigEarned;

    private IAchievement _achievement;
    public List<StatInstance> stats = new List<StatInstance>();
    public List<float> targetValues = new List<float>();

    /// <summary>
    /// Expects the row to hold id, points, statIds, targetValues and the platform id column. A
    /// missing column throws from the dictionary indexer, and a non-numeric points value throws
    /// from int.Parse.
    /// </summary>
    public AchievementProxy(Dictionary<string, string> row)
    {
        // The platform id comes from the row's store id column, as the in-app products' does.
        id_Platform = row["id_GooglePlayGames"];
        _achievement = Social.CreateAchievement();
        _achievement.id = id_Platform;

        id = row["id"];
		// Title and descriptions are keys for LocalizationManager built from id: the id FIRST_WIN
		// gives FIRST_WIN_PRE_DESC and FIRST_WIN_POST_DESC.
		_title = id;
		_descPre = id + "_PRE_DESC";
		_descPost = id + "_POST_DESC";
		points = int.Parse(row["points"]); 

        // Empty tokens are skipped, so "A,,B," yields the stats A and B; a stat's position in the
        // kept list is what pairs it with its target value.
        string[] achievementStatIds = row["statIds"].Split(',');        
        stats.Clear();
        for(int i = 0; i < achievementStatIds.Length; i++)
        {
            string statId = achievementStatIds[i];

            if(string.IsNullOrEmpty(statId))
            {
                continue;
            }

            StatInstance statInstance = SingletonBehaviour<StatsManager>.Instance.GetStatInstanceById(statId);
            if(statInstance == null)
            {
                Debug.LogError("Achievement '" + id + "' unable to find required statistic '" + statId + "'");
                break;
            }

            statInstance.sigOnChanged += OnStatChanged;
            stats.Add(statInstance);
        }

        targetValues.Clear();
        string targetValuesStr = row["targetValues"];
        string[] targetValuesTokens = targetValuesStr.Split(',');
        foreach(string token in targetValuesTokens)
        {
            if(string.IsNullOrEmpty(token))
            {
                continue;
            }

            // Invariant culture makes "1.5" parse the same under every device locale.
            targetValues.Add(float.Parse(token, CultureInfo.InvariantCulture));
        }
        
        // A mismatch is only logged. Check indexes targetValues by stat position, so a stat with no
        // target blocks the unlock.
        if(stats.Count != targetValues.Count)
        {
            Debug.LogError("Achievement '" + id + "' number of target values(" + targetValues.Count + ") != number "
                + "of target statistic ids (" + stats.Count + ")");
        }

        // Only the saved flags are loaded here and Check is not run, so a target that is already
        // met is earned on the next stat change.
        Init();
    }

    public string Title
    {
        get { return _title; }
    }

    public string DescPre
    {
        get { return _descPre; }
    }

    public string DescPost
    {
        get { return _descPost; }
    }

    public Sprite Icon
    {
        get { return _icon; }
    }
    
    public bool IsEarned
    {
        get { return _isEarned; }
    }
    
    public bool IsNetworkDirty
    {
        get { return _isNetworkDirty; }
    }

    public void Init()
    {        
        _isEarned = PrefsManager.GetBool("Achievement." + id, false);
		_isNetworkDirty = PrefsManager.GetBool("Achievement." + id + ".NetworkDirty", false);
    }
       
    /// <summary>
    /// Both arguments are ignored: any change to any subscribed stat rechecks all of them.
    /// </summary>
    public void OnStatChanged(StatInstance stat, double value)
    {
        // Safeguard
        if (_isEarned)
        {
            return;
        }

        Check();
    }

    /// <summary>
    /// Only a real change is persisted. sigEarned fires only on a false-to-true change, and
    /// clearing the flag notifies no one.
    /// </summary>
    public void SetEarned(bool isEarned)
    {
        if (_isEarned != isEarned)
        {
            _isEarned = isEarned;            
            PrefsManager.SetBool("Achievement." + id, _isEarned);

            if (_isEarned == true)
            {
                string title = LocalizationManager.Localize(_title);
                string descPost = LocalizationManager.Localize(_descPost);
                Debug.Log("Achievement unlocked! " + id + " " + title + ": " + descPost);

                if (sigEarned != null)
                {
                    sigEarned(this);
                }
            }
        }
    }

    public void SetNetworkDirty(bool isNetworkDirty)
    {
        if (_isNetworkDirty != isNetworkDirty)
        {
            _isNetworkDirty = isNetworkDirty;
            
            PrefsManager.SetBool("Achievement." + id + ".NetworkDirty", _isNetworkDirty);
        }
    }

    /// <summary>
    /// Returns true once earned. Each stat must have been set. Max and Incremental stats pass at or
    /// above their target, Min stats pass at or below it, and other stat types always pass.
    /// Example: an Incremental stat at 7 with target 10 fails and at 12 passes; a Min stat at 45
    /// with target 60 passes. With no stats the loop does nothing, and the achievement is earned on
    /// the first call.
    /// </summary>
    public bool Check()
    {
        // Nothing to do here
        if (_isEarned)
        {  
            return true;
        }

        for (int statIndex = 0; statIndex < stats.Count; statIndex++)
        {
            StatInstance statInstance = stats[statIndex];
            if (statIndex >= targetValues.Count)
            {
                return false;
            }
            float targetValue = targetValues[statIndex];
   
            if (statInstance.HasBeenSet == false)
            {
                return false;
            }
        
            if (statInstance.StatType == Stat.Type.Max || statInstance.StatType == Stat.Type.Incremental)
            {  
                if (statInstance.Value < targetValue)
                {
                    return false;
                }
            }
            else if (statInstance.StatType == Stat.Type.Min)
            {
                if (statInstance.Value > targetValue)
                {
                    return false;
                }
            }            
        }

        // The dirty flag is set before SetEarned, whose listeners report right away; it keeps the
        // report pending until the platform confirms it.
        SetNetworkDirty(true);
        SetEarned(true);
        return true;
    }

    public void ReportToServer()
    {
        Debug.Log("Reporting achievement '" + id + "' to server");
        // With no platform id nothing is sent, and the dirty flag keeps its value.
        if (id_Platform.Length > 0)
        {
            // The callback runs later. On failure the dirty flag is left as it was, and
            // SocialManager resends earned dirty achievements after the next successful
            // authentication.
            Social.ReportProgress(id_Platform, 100.0f, (bool result) => {
                if (result)
                {
                    Debug.Log("Successfully reported achievement progress for '" + id + "' (PlatformId=" + id_Platform + ")");
                    SetNetworkDirty(false);
                }
                else
                {
                    Debug.Log("Failed to report achievement or '" + id + "' (PlatformId=" + id_Platform + ")");
                }
            });
        }
    }
}
