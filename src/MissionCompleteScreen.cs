/*
 * Closes the in-game mission-complete screen shortly after its reward is claimed. The child
 * MissionListItem's claim signal is raised again on a static signal and the claim button is
 * disabled. A 0.5-second timer then pops this Screen from ScreenManager.
 */
using System;
using UnityEngine;

//? Screen that shows up when a mission is complete in-game
public class MissionCompleteScreen : MonoBehaviour
{
    private Screen _screen;
    private MissionListItem _missionListItem;
    /// <summary>
    /// Static, so listeners need no reference to the screen; it receives the mission and its reward
    /// value.
    /// </summary>
    public static Action<Mission, float> sigMissionRewardClaimed;

    private EasyTimer _closeScreenDelay = new EasyTimer(0.5f);

    //? MonoBehaviour
    private void Awake()
    {
        _screen = GetComponent<Screen>();
        _missionListItem = GetComponentInChildren<MissionListItem>();
        if(_missionListItem != null)
        {
            _missionListItem.sigMissionRewardClaimed += OnMissionRewardClaimed;
        }
        _closeScreenDelay.sigFinished += CloseScreen;
    }

    //? Events
    private void OnMissionRewardClaimed(Mission mission, float reward)
    {

        if(sigMissionRewardClaimed != null)
        {
            sigMissionRewardClaimed(mission, reward);
        }
        

        // Blocks a second press while the close delay runs.
        if(_missionListItem.ClaimButton != null)
        {
            _missionListItem.ClaimButton.interactable = false;
        }

        _closeScreenDelay.Start();
    }

    private void CloseScreen()
    {

        if(_screen != null)
        {    
            ScreenManager.Instance.Pop(_screen);
        }
    }
}
