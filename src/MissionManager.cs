/*
 * Loads missions from a CSV asset on app main load, groups them by MissionType and keeps their
 * progress across sessions through PersistenceManager. Each mission's own state signal is relayed
 * on the static sigMissionStateChanged. Saving writes one JSON list per type. Restoring overwrites
 * the already loaded Mission objects by position, then replays every mission's state so listeners
 * can catch up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionManager : SingletonBehaviour<MissionManager>
{
    [SerializeField]
    private TextAsset _csvMissions;

    /// <summary>
    /// Filled in Awake with an empty list for every MissionType value, so later lookups and Add
    /// calls find a key.
    /// </summary>
    private Dictionary<MissionType, List<Mission>> _missionsLookup = new Dictionary<MissionType, List<Mission>>();


#region MonoBehaviour
    protected override void Awake()
    {
        // The second argument to each Add is a priority for that callback; save and after-restore
        // use plain event subscription.
        base.Awake();
        AppManager.sigAppMainLoad.Add(OnLoad, 3);
        PersistenceManager.sigResetState.Add(ResetState, 3);

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 0);
        PersistenceManager.sigAfterRestoreState += AfterRestoreState;

        foreach (MissionType type in Enum.GetValues(typeof(MissionType)))
        {
            _missionsLookup[type] = new List<Mission>();
        }
    }
    #endregion


    #region Public
    /// <summary>
    /// Fires for each loaded mission's state change, and once per mission after a restore.
    /// </summary>
    public static Action<Mission, MissionState> sigMissionStateChanged;

    /// <summary>
    /// Returns the manager's own list, not a copy, so any change a caller makes to it affects the
    /// manager.
    /// </summary>
    public List<Mission> GetMissions(MissionType missionType)
    {
        List<Mission> missions = _missionsLookup[missionType];
        if(missions == null)
        {
            Debug.LogErrorFormat("MissionManager.GetMissions - No mission list for scope={0}!", missionType);
        }

        return missions;
    }
    #endregion


    #region Private
    private void OnLoad()
    {
        LoadMissions(_csvMissions);
    }

    #region State
    private void ResetState()
    {
        foreach(KeyValuePair<MissionType, List<Mission>> kvp in _missionsLookup)
        {
            ResetMissions(kvp.Value);
        }
    }

    private void ResetMissions(List<Mission> missions)
    {
        for(int i = 0; i < missions.Count; i++)
        {
            missions[i].Reset();
        }
    }

    private void SaveState(PersistedState persistedState)
    {
        foreach (KeyValuePair<MissionType, List<Mission>> kvp in _missionsLookup)
        {
            //? Per mission type
            string key = "MISSIONS_" + kvp.Key.ToString().ToUpper();

            string missionStates = SaveStateForMissions(kvp.Value);
            // Stored under a key built from the type name; for example, MissionType.Daily goes
            // under "MISSIONS_DAILY".
            persistedState.SetString(key, missionStates);
        }
    }

    /// <summary>
    /// Each mission is serialized on its own, and the strings are wrapped into one JSON list.
    /// Position in that list is the only link to a mission, so the CSV row order must stay the same
    /// between save and restore.
    /// </summary>
    private string SaveStateForMissions(List<Mission> missions)
    {
        List<string> missionJsons = new List<string>();

        //? Make JSON where index indicates which mission
        for(int i = 0; i < missions.Count; i++)
        {
            string missionJson = JsonUtility.ToJson(missions[i]); //? one mission
            missionJsons.Add(missionJson);
        }

        return JsonHelper.ToJson(missionJsons);
    }

        private void RestoreState(PersistedState persistedState)
    {
        foreach (KeyValuePair<MissionType, List<Mission>> kvp in _missionsLookup)
        {
            //? Per mission type
            string key = "MISSIONS_" + kvp.Key.ToString().ToUpper();

            // A type with no saved key keeps its loaded values.
            if(! persistedState.HasKey(key))
            {
                continue;
            }
            //? decode missions
            string missionStatesValue = persistedState.GetString(key);
            RestoreStateForMissions(missionStatesValue, kvp.Value);
        }
    }

    /// <summary>
    /// JsonUtility.FromJsonOverwrite writes fields directly, so restoring fires no state signals;
    /// this method replays each mission's current state through the relay.
    /// </summary>
    private void AfterRestoreState()
    {
        foreach (KeyValuePair<MissionType, List<Mission>> kvp in _missionsLookup)
        {
            List<Mission> missions = kvp.Value;

            for(int i = 0; i < missions.Count; i++)
            {
                Mission mission = missions[i];
                OnMissionStateChanged(mission, mission.State);
            }
        }
    }
    
    private void RestoreStateForMissions(string statesValue, List<Mission> missions)
    {
        List<string> missionStates = JsonHelper.FromJsonList<string>(statesValue);


        // Entries match missions by index. With 12 saved entries and 10 missions, the last two
        // entries are ignored; with fewer entries than missions, the remaining missions keep their
        // loaded values.
        for(int i = 0; i < missionStates.Count; i++)
        {
            if(i >= missions.Count)
            {
                continue; //? in case missions were changed
            }

            string missionValue = missionStates[i];
            JsonUtility.FromJsonOverwrite(missionValue, missions[i]);
        }
    }
    #endregion


    /// <summary>
    /// Each CSV row becomes one Mission, filed under its own Type and subscribed to the relay.
    /// </summary>
    private void LoadMissions(TextAsset cvsTextAsset)
    {
        if(cvsTextAsset == null)
        {
            Debug.LogError("MissionManager.LoadMissions - Missing csv file");
            return;
        }

        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
        CSVTools.ParseCSV(cvsTextAsset.text, rows);

        for(int i = 0; i < rows.Count; i++)
        {
            Mission mission = new Mission(rows[i]);
            _missionsLookup[mission.Type].Add(mission);
            mission.sigStateChanged += OnMissionStateChanged;
        }
    }


    #region Event Handlers
    private void OnMissionStateChanged(Mission mission, MissionState state)
    {
        if(sigMissionStateChanged != null)
        {
            sigMissionStateChanged(mission, state);
        }
    }
    #endregion
    #endregion
}
