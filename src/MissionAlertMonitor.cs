/*
 * Shows a mission-complete alert for each Daily or Epic mission that reaches ReadyToClaim. It
 * listens to MissionManager's static state-change signal, and every change triggers a full scan
 * rather than handling only the changed mission. Spawned alerts are tracked in _activeAlerts, so a
 * mission never gets a second alert while one is showing. When an alert finishes hiding, it is
 * dropped and the scan runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionAlertMonitor : MonoBehaviour
{
    [SerializeField]
    private BrewAlert_MissionCompleted _missionCompleteAlert;

    /// <summary>
    /// One entry per alert currently shown, matched to missions by reference through the alert's
    /// Mission.
    /// </summary>
    private List<BrewAlert_MissionCompleted> _activeAlerts = new List<BrewAlert_MissionCompleted>();


    //? MonoBehaviour

    private void Awake()
    {
        MissionManager.sigMissionStateChanged += OnMissionStateChanged;
    }

    private void OnDestroy()
    {
        MissionManager.sigMissionStateChanged -= OnMissionStateChanged;
    }


    //? Event Handlers 
    private void OnMissionStateChanged(Mission mission, MissionState state)
    {
        RefreshAlerts();
    }


    //? Implementation

    private void RefreshAlerts()
    {
        // Without a prefab nothing can be spawned, so the scan is skipped.
        if (_missionCompleteAlert == null)
        {
            return;
        }
        List<Mission> dailyMissions = new List<Mission>();
        dailyMissions.AddRange(MissionManager.Instance.GetMissions(MissionType.Daily));
        dailyMissions.AddRange(MissionManager.Instance.GetMissions(MissionType.Epic));

        for(int i = 0; i < dailyMissions.Count; i++)
        {
            Mission mission = dailyMissions[i];
            MissionState state = mission.State;
            if(state == MissionState.ReadyToClaim)
            {
                // A mission already covered by a shown alert is skipped, so repeated state changes
                // do not stack alerts.
                if(_activeAlerts.Find( x => x.Mission == mission) != null)
                {
                    continue;
                }

                BrewAlert_MissionCompleted alert = BrewAlertManager.Instance.SpawnBrewAlert(_missionCompleteAlert);
                alert.SetMission(mission);
                alert.sigHideCompleted += OnMissionAlertHideCompleted;
                _activeAlerts.Add(alert);
            }
        }
    }

    /// <summary>
    /// The handler unsubscribes before rescanning; if the mission is still ReadyToClaim, the rescan
    /// spawns a fresh alert for it.
    /// </summary>
    private void OnMissionAlertHideCompleted(AlertPrefab alert)
    {
        alert.sigHideCompleted -= OnMissionAlertHideCompleted;
        _activeAlerts.Remove(alert as BrewAlert_MissionCompleted);
        RefreshAlerts();
    }
}
