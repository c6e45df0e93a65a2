/*
 * Saves and restores the whole game state through one PersistedState file in the persistent data
 * path. SaveState clears the state, writes the save version and current time, and lets
 * sigSaveState handlers add their data. It then writes the file and a timestamped copy.
 * RestoreState and RestoreFromCloud stop on a version mismatch; otherwise they run sigRestoreState
 * with IsRestoring set, then sigAfterRestoreState, then tick the time elapsed since the save.
 * Pausing saves and resuming rereads the file, and a player-set reset flag asks before ResetState
 * runs.
 */
using UnityEngine;
using System.IO;
using System;

public class PersistenceManager : SingletonBehaviour<PersistenceManager>
{
	[SerializeField] int _version;
	[SerializeField] static bool	_isSaving = false;
	[SerializeField] static bool	_isRestoring = false;
	[SerializeField] static bool	_isResetting = false;

	public static OrderedAction			sigFirstTime = new OrderedAction();
	public static OrderedAction<PersistedState> sigRestoreState= new OrderedAction<PersistedState>();
	public static OrderedAction			sigResetState = new OrderedAction();
    public static Action		sigAfterRestoreState = null;
    public static Action		sigAfterResetState = null;
    public static Action<PersistedState>		sigSaveState = null;

	public static Action<float> sigRestorePassedTime = null;
    
	string _persistedStateFilename;
	PersistedState _persistedState = new PersistedState();
	PrefBool _ResetStatePref = "RESET_USER_DATA";

	public static bool		IsSaving { get { return _isSaving; } }
	public static bool		IsRestoring { get { return _isRestoring; } }
	public static bool		IsResetting { get { return _isResetting; } }

	/// <summary>
	/// True only while RestoreFromCloud runs its restore handlers and sigAfterRestoreState.
	/// </summary>
	public static bool cloudRestore = false;
	bool _disableSave = false;


	protected override void Awake()
	{
		base.Awake ();

		// Init waits for the app to be ready, so the pause and reset-flag hooks are not attached
		// before then.
		AppManager.sigAppMainReady += Init;

		_persistedStateFilename = Application.persistentDataPath + "/last_state.txt";
	}

	void Init()
	{
        AppManager.sigTransientPauseChanged += OnTransientPauseChanged;
        
        // The flag is cleared before the callback is added, so a true value left from a previous
        // run neither survives nor triggers the reset question.
        _ResetStatePref.Value = false;
        _ResetStatePref.AddChangedCallback(OnResetStateFlagChanged, false);
    }

	void OnTransientPauseChanged( bool pause )
	{
        // App has become invisable
		if ( pause )
		{
            // Save game state
            SaveState();
        }
        // App has become visable again
        else
        {
            // Reload persisted state and restore the time passed while paused
            _persistedState.ReadFromFile( _persistedStateFilename );
            // The file holds the LAST_TIME written by the save made at pause, so this ticks the
            // time spent in the background.
            RestorePassedTime( _persistedState );
        }
    }

	public void DisableSave()
	{
		_disableSave = true;
	}

	public void EnableSave()
	{
		_disableSave = false;
	}

	public void RestoreFromCloud( PersistedState cloudState )
	{
		_persistedState = cloudState;
        
        int version = _persistedState.GetInt( "SAVE_VERSION", 0 );
        if ( _version != version )
        {
            OnInvalidSaveState();
            return;
        }

        _isRestoring = true;
		cloudRestore = true;

        if ( sigRestoreState != null )
        {
            sigRestoreState.Invoke( _persistedState );
        }

        _isRestoring = false;

        if ( sigAfterRestoreState != null )
        {
            sigAfterRestoreState ();
        }

		cloudRestore = false;

        // Restore the time passed since last run
        RestorePassedTime( _persistedState );
    }

	public void SaveState()
	{
		if( _disableSave )
			return;

	    _persistedState.Clear();

		// Version
		_persistedState.SetInt( "SAVE_VERSION", _version );

		// Save LastTime
        DateTime now = DateTime.Now;
        _persistedState.SetString( "LAST_TIME", now.ToBinary().ToString() );
	    // Handlers run with IsSaving true. If one throws, the rest of the delegate list is skipped
	    // and the error text is stored under SAVE_ERROR, but the file is still written.
	    _isSaving = true;
        
        // Save all values.
        try
        {
            if ( sigSaveState != null )
            {
                sigSaveState(_persistedState);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            _persistedState.SetString("SAVE_ERROR", ex.ToString());
        }
        
        _isSaving = false;
        
        // Write to file.
        _persistedState.WriteToFile ( _persistedStateFilename );

		// Backup existing state
		BackupExistingState();

        // Flushes all PlayerPrefs to setting file
        PlayerPrefs.Save();        
	}

	public void RestoreState()
	{
		bool isDataLoaded = _persistedState.ReadFromFile( _persistedStateFilename );        
        // A missing file counts as a first run: sigFirstTime runs and nothing is restored.
        if(isDataLoaded == false )
        {
			// Do post game start initialisation.
			if ( sigFirstTime != null )
			{
				sigFirstTime.Invoke();
			}

			return;
		}
        
        int version = _persistedState.GetInt("SAVE_VERSION", 0);
        if ( _version != version )
        {
            OnInvalidSaveState();
            return;
        }

		_isRestoring = true;

        // Restore all values.
        if ( sigRestoreState != null )
        {
            sigRestoreState.Invoke( _persistedState );
        }

		_isRestoring = false;

		if ( sigAfterRestoreState != null )
		{
			sigAfterRestoreState ();
		}
		
        // Restore the time passed since last run
        RestorePassedTime( _persistedState );
    }

	/// <summary>
	/// Drops the last four characters, the .txt, and appends the local date and time, so
	/// last_state.txt becomes last_state_YYYYMMDD_HHMMSS.txt, copied from the file just written.
	/// </summary>
	void BackupExistingState()
	{
		// Source
		string backupFilename = _persistedStateFilename.Substring( 0, _persistedStateFilename.Length - 4);
		DateTime now = DateTime.Now;
		backupFilename += "_" + now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2");
		backupFilename += "_" + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
		backupFilename += ".txt";
		// File.Copy without overwrite throws when the target exists, which two saves within the
		// same second would cause.
		if(File.Exists(backupFilename))
		{
			// Horrible I know, nobody should be running the game frequently enough for this to
			// happen, but just in case.
			File.Delete(backupFilename);
		}

		// Copy it to a new file name
		File.Copy( _persistedStateFilename, backupFilename );
	}

	void RestorePassedTime(PersistedState persistedState)
	{
		string lastTimeStr = persistedState.GetString("LAST_TIME", null);
		if ( string.IsNullOrEmpty( lastTimeStr ) )
        {
            // Nothing to show, last time not found in peristed state
            return;
        }

        // LAST_TIME holds DateTime.ToBinary output, which FromBinary turns back into the saved
        // local time.
        long lastTimeBin = long.Parse(lastTimeStr);
        DateTime lastTime = DateTime.FromBinary(lastTimeBin);
        
        TimeSpan diffTime = DateTime.Now - lastTime;

        // Maximum number of seconds that can elapse. After this time the value is saturated.
        float tickLimit = ( 60 * 60 * 24 * 7 );
        // Elapsed seconds are clamped to float range and then to one week, 604800 seconds: ten
        // days away ticks 604800 seconds, and two hours ticks 7200.
        float tickValue = (float)Math.Min( float.MaxValue, diffTime.TotalSeconds );
        float tickSeconds = Mathf.Min(tickValue, tickLimit);
		    
        // Tick Jalladex manager to calc passed time, force tick because we killed app without letting it know
        JallaDexManager jallaDex = JallaDexManager.Instance;
        if ( jallaDex != null )
        {
            jallaDex.Tick( tickSeconds );
        }
        
        // Inform everyone else also
        if ( sigRestorePassedTime != null )
        {
            sigRestorePassedTime( tickSeconds );
        }
		
        Debug.Log("TIME PASSED SINCE LAST RUN: " + StatsManager.FormatUnitValue("UNIT_TIME", tickSeconds));
    }

    void OnInvalidSaveState()
    {
        // Only a message with an OK button is shown. The restore stops here, and the loaded state
        // is neither applied nor reset.
        Debug.LogWarning("PersistenceManager: Detected invalid JallaDex save, calling ResetGame");

		SingletonBehaviour<MessageBoxManager>.Instance.ShowMessageBox(
			"Out of Date Save",
			"Morgan changed something important in the JallaDex system and your save game has been invalidated. Sorry about that.\n\n(This is a development only message).",
			MessageBoxManager.OkAction
		);
	}

	/// <summary>
	/// IsResetting is true only while sigResetState runs. Afterwards saving is re-enabled and the
	/// fresh state is saved at once.
	/// </summary>
	public void ResetState()
	{
		// Call all reset handlers
		_isResetting = true;
        
        // Reset own settings
        _ResetStatePref.Clear ();

		// Reset all values.
		if ( sigResetState != null )
		{
			sigResetState.Invoke();
		}

		_isResetting = false;

		if ( sigAfterResetState != null )
		{
			sigAfterResetState ();
		}        
        
        EnableSave();
        SaveState();
    }



    #region Player Initiated Reset
    /// <summary>
    /// Acts only when the flag is true, so setting it back to false after the question does not ask
    /// again.
    /// </summary>
    void OnResetStateFlagChanged(string id)
    {
        if( _ResetStatePref.Value == false )
        {
            return;
        }

        AskResetGame();
    }
    
    public void AskResetGame()
    {
        string title = LocalizationManager.Localize( "MENU_RESET_GAME" );
	    string text = LocalizationManager.Localize( "MENU_RESET_GAME_ASK" );
        SingletonBehaviour<MessageBoxManager>.Instance.ShowMessageBox(
		    title,
		    text, 
            MessageBoxManager.YesNoActions, (int preference) =>
            {
                // Button index 0 of the yes/no choice resets; either answer clears the flag.
                if( preference == 0 )
                {
                    ResetState();
                }

                _ResetStatePref.Value = false;
            }
        );

    }
    #endregion
}
