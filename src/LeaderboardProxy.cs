/*
 * Keeps the best local score for one leaderboard, fed from a lifetime stat. Each time the stat
 * serializes, Update converts its value to an int, and SubmitScore keeps it only if it beats the
 * stored best. The best value and a network dirty flag are persisted through PrefsManager under
 * "Leaderboard." plus the id, and the constructor restores them without reporting. ReportToServer
 * sends the best value and clears the dirty flag on success. LoadScores fetches friends' all-time
 * scores when a platform id exists.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;

/// <summary>
/// Only TimeMilliseconds changes anything: Update scales such values by 100 before truncating, so
/// 2.5 becomes 250, while other formats just truncate, so 2.9 becomes 2.
/// </summary>
public enum LeaderboardFormat
{
    Score,
    Number,
    TimeMilliseconds,
}

[System.Serializable]
public class LeaderboardProxy
{
    [SerializeField] string _id;
    [SerializeField] string _platformId;            // ID used by the platform
    [SerializeField] string _prefsKey;
    [SerializeField] StatInstance _statInstance;
    [SerializeField] LeaderboardFormat _format;
    [SerializeField] bool _ascending;
    [SerializeField] bool _hasBeenSet;
    [SerializeField] int _value;

    [SerializeField] bool _isNetworkDirty;

    private ILeaderboard _leaderboard;

    public LeaderboardProxy( Dictionary<string, string> row )
    {
        _id             = row["id"];
        // Only the exact text "yes" sets ascending, which makes lower scores win in CheckScore.
        _ascending      = row["ascending"] == "yes" ? true : false;
        _format         = (LeaderboardFormat)System.Enum.Parse( typeof( LeaderboardFormat ), row["format"] );

        // The row's stat id is looked up with a LIFETIME. prefix, so KILLS becomes LIFETIME.KILLS.
        string statId   = "LIFETIME." + row["statId"];
        _statInstance   = SingletonBehaviour<StatsManager>.Instance.GetStatInstanceById( statId );
        _statInstance.sigOnSerialized += OnStatSerialized;

        _platformId     = row["id_GooglePlayGames"];
        if ( string.IsNullOrEmpty( _platformId ) == false )
        {
            _leaderboard = Social.CreateLeaderboard();

            _leaderboard.id = _platformId;
        }
        else
        {
            _leaderboard = null;
        }

        _prefsKey = "Leaderboard." + _id;

        _hasBeenSet = false;

        // The dirty flag defaults to true when it is absent. SubmitScore accepts any value while
        // _hasBeenSet is false, and passing false leaves the restored dirty flag untouched.
        if ( PrefsManager.HasKey( _prefsKey ) )
        {
            // Use what is set in our save data
            int value = PrefsManager.GetInt( _prefsKey, 0 );
            bool isDirty = PrefsManager.GetBool( _prefsKey + ".NetworkDirty", true );

            SetNetworkDirty( isDirty );
            SubmitScore( value, false );
        }
    }

    public string Id
    {
        get { return _id; }
    }

    public string StatId
    {
        get { return _statInstance.Id; }
    }

    public bool HasBeenSet
    {
        get { return _hasBeenSet; }
    }

    public int Value
    {
        get { return _value; }
    }

    public bool IsNetworkDirty
    {
        get { return _isNetworkDirty; }
    }

    void OnStatSerialized( StatInstance statInstance )
    {
        Update();
    }

    /// <summary>
    /// The comparison is strict: with ascending set and a best of 300, 250 is accepted but 300 is
    /// not.
    /// </summary>
    bool CheckScore( float value )
    {
        bool check = false;

        if ( _hasBeenSet == false )
        {
            check = true;
        }
        else if ( _ascending == true )
        {
            check = value < _value;
        }
        else
        {
            check = value > _value;
        }

        return check;
    }
    
    public void Update()
    {
        if ( _statInstance.HasBeenSet )
        {
            int value = (int)_statInstance.Value;

            if ( _format == LeaderboardFormat.TimeMilliseconds )
            {
                value = (int)( _statInstance.Value * 100 );
            }

            SubmitScore( value, true );
        }
    }

    /// <summary>
    /// An accepted score is saved and marked dirty. Without an authenticated user, it waits for
    /// SocialManager to report dirty leaderboards after login.
    /// </summary>
    public void SubmitScore( int value, bool reportToServer )
    {
        if ( CheckScore( value ) )
        {
            _hasBeenSet = true;
            _value = value;
            
            PrefsManager.SetInt( _prefsKey, value );
            
            if ( reportToServer )
            {
                SetNetworkDirty( true );

                if ( Social.localUser.authenticated )
                {
                    ReportToServer();
                }                
            }
        }
    }

    public void LoadScores(System.Action<bool> callback)
    {
        if (_leaderboard != null)
        {
            Debug.Log("Requesting leaderboard scores for " + _id + "(" + _platformId + ")");
            _leaderboard.userScope = UserScope.FriendsOnly;
            _leaderboard.timeScope = TimeScope.AllTime;
            _leaderboard.LoadScores(callback);
        }
        else if (callback != null)
        {
            callback(false);
        }
    }

    public void SetNetworkDirty( bool isNetworkDirty )
    {
        _isNetworkDirty = isNetworkDirty;
        
        PrefsManager.SetBool ( _prefsKey + ".NetworkDirty", isNetworkDirty );
    }

    public void ReportToServer()
    {
        if(string.IsNullOrEmpty( _platformId ))
        {
            return;
        }

        Debug.LogFormat( "LeaderboardProxy: ReportToServer value={0} leaderboardId={1} platformId={2}",
            _value, _id, _platformId );

        if( _platformId.Length > 0 )
        {
            // Reports _value, the stored best, not the latest stat value.
            Social.ReportScore( _value, _platformId, ( bool result ) => {
                if(result)
                {
                    Debug.Log( "Successfully reported leaderboard value for '" + _id + "' (PlatformId=" + _platformId + ")" );
                    SetNetworkDirty( false );
                }
                else
                {
                    Debug.Log( "Failed to report leaderboard value for '" + _id + "' (PlatformId=" + _platformId + ")" );
                }
            } );
        }
    }
}
