/*
 * Loads achievement and leaderboard proxies from two CSV assets at Awake, then signs in to the
 * social platform. Earned achievements are reported at once when a user is authenticated. After
 * each successful authentication, every earned achievement still marked network dirty and every
 * dirty leaderboard with a positive value is reported. The class also relays earned achievements
 * through sigAchievementEarned and opens the platform UIs, authenticating first when needed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SocialManager : SingletonBehaviour<SocialManager>
{
    [SerializeField] TextAsset _achievementsCSVFile;
    [SerializeField] TextAsset _leaderboardsCSVFile;

    public Texture2D achievementIcon;
    public Texture2D leaderboardIcon;

    UnityEngine.SocialPlatforms.IUserProfile[] _userProfiles;

    public static System.Action<bool> sigAuthenticated; // bool success
    public static System.Action<AchievementProxy> sigAchievementEarned;

    static System.Action<bool> _sAuthenticateSuccessCallback;

    [Header( "Debug" )]
    [SerializeField] List<AchievementProxy> _achievements = new List<AchievementProxy>();
    [SerializeField] List<LeaderboardProxy> _leaderboards = new List<LeaderboardProxy>();

    public TextAsset AchievementsCSVFile
    {
        get { return _achievementsCSVFile; }
    }

    public TextAsset LeaderboardsCSVFile
    {
        get { return _leaderboardsCSVFile; }
    }

    protected override void Awake()
    {
        base.Awake();

        // The proxies look up their stats in StatsManager while they are built, so without it
        // nothing is loaded and no sign-in starts.
        if(StatsManager.Instance == null)
        {
            Debug.LogError("StatsManager not initialised before SocalManager!");
            return;
        }

        LoadAchievements();
        LoadLeaderboards();
        Authenticate();
    }

    void LoadLeaderboards()
    {
        // No leaderboard asset means an empty list, so GetLeaderboard returns null for every id.
        if(_leaderboardsCSVFile == null)
        {
            return;
        }

        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
        CSVTools.ParseCSV( _leaderboardsCSVFile.text, rows);

        foreach(Dictionary<string, string> row in rows)
        {
            LeaderboardProxy leaderboard = new LeaderboardProxy(row);
            _leaderboards.Add(leaderboard);
        }
    }

    void LoadAchievements()
    {
        if(_achievementsCSVFile == null)
        {
            return;
        }

        List< Dictionary<string, string> > rows = new List< Dictionary<string, string> >();
        CSVTools.ParseCSV( _achievementsCSVFile.text, rows );
        
        foreach(Dictionary<string, string> row in rows)
        {
            AchievementProxy achievement = new AchievementProxy(row);

            // This subscription is what routes each earned achievement to reporting and to
            // sigAchievementEarned.
            achievement.sigEarned += OnAchievementEarned;
            _achievements.Add(achievement);
        }
    }

	/// <summary>
	/// A linear search by id: the first match wins, and null is returned when nothing matches.
	/// </summary>
	AchievementProxy FindAchievement( string id )
	{
		AchievementProxy achievement = null;

		for ( int i = 0; i < _achievements.Count; i++ )
		{
			if ( _achievements[i].id == id )
			{
				achievement = _achievements[i];
				break;
			}
		}

		return achievement;
	}

    public void SetAchievementEarned(string id)
    {
        // Find the achievement
        AchievementProxy achievement = FindAchievement( id );

        if (achievement != null)
        {
            achievement.SetEarned(true);
        }
    }

    /// <summary>
    /// Without an authenticated user nothing is sent here. Later, UpdateAchievementsOnServer sends
    /// only the achievements whose dirty flag is set, as Check sets it.
    /// </summary>
    void OnAchievementEarned(AchievementProxy achievement)
    {
        if(Social.localUser.authenticated)
        {
            achievement.ReportToServer();
        }

        if(sigAchievementEarned != null)
        {
            sigAchievementEarned(achievement);
        }
    }

    public void UpdateAchievementsOnServer()
    {
        foreach(AchievementProxy achievement in _achievements)
        {
            if(achievement.IsEarned && achievement.IsNetworkDirty)
            {
                achievement.ReportToServer();
            }
        }
    }

    void UpdateLeaderboardsOnServer()
    {
        foreach ( LeaderboardProxy leaderboard in _leaderboards )
        {
            // A value of 0 or below is never reported, even when dirty.
            if ( leaderboard.Value > 0 && leaderboard.IsNetworkDirty )
            {
                leaderboard.ReportToServer();
            }
        }
    }

    public void Authenticate()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    
    /// <summary>
    /// Listeners on sigAuthenticated hear the result after any reports have been started; the
    /// reports finish in their own callbacks.
    /// </summary>
    void ProcessAuthentication(bool success)
    {
        if(success)
        {
            Debug.Log("Authenticated, updating leaderboards");
            UpdateLeaderboardsOnServer();

            Debug.Log("Authenticated, updating achievements");
            UpdateAchievementsOnServer();
        }
        else
        {
            Debug.Log("Failed to authenticate " + Social.localUser.state);
        }

        if(sigAuthenticated != null)
        {
            sigAuthenticated(success);
        }
    }
    
    public LeaderboardProxy GetLeaderboard(string leaderboardId)
    {
        for(int i = 0; i < _leaderboards.Count; i++)
        {
            if(_leaderboards[i].Id == leaderboardId)
            {
                return _leaderboards[i];
            }
        }

        return null;
    }

    public void ResetAllAchievements()
    {
        Debug.Log("RESETTING ACHIEVEMENTS");
        // Resets achievements on the Game Center platform, then clears each local earned flag,
        // which fires no sigEarned.
        UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ResetAllAchievements((bool resetResult) => { 
            Debug.Log(resetResult? "Reset done.":"Reset failed.");
        });
        
        foreach(AchievementProxy achievement in _achievements)
        {
            achievement.SetEarned(false);
        }
    }

    public void ShowLeaderboardUI()
    {
        // Without a signed-in user only authentication starts and the UI is not shown, so the
        // caller must ask again.
        if(Social.localUser.authenticated == false)
        {
            Authenticate();
            return;
        }

        Debug.Log("Showing leaderboard UI");
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievementsUI()
    {
        if ( Social.localUser.authenticated == false )
        {
            Authenticate();
            return;
        }

        Debug.Log( "Showing achievements UI" );
        Social.ShowAchievementsUI();
    }
}
