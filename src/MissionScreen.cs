/*
 * Tabbed mission screen that can open focused on one mission and claim it automatically.
 * ShowWithMission stores the mission and pushes the screen. On show, every child MissionList is
 * refreshed, and the tab and scroll position move to the list holding that mission. Once the show
 * transition completes, that row's ClaimReward runs. The stored mission and the found row are
 * cleared after use, so each request acts only once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionScreen : SingletonBehaviour<MissionScreen>
{
    private ToggleGroup _tabToggleGroup;
    private Screen _screen;

    private Mission _missionToClaim;
    private MissionListItem _autoCollectMissionListItem;
    private List<MissionList> _missionLists = new List<MissionList>();

    //? MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Inactive children are included, so lists on hidden tabs are found too; the order here is
        // the tab index used in HighlightMission.
        GetComponentsInChildren<MissionList>(true, _missionLists);
        _tabToggleGroup = GetComponentInChildren<ToggleGroup>();

        _screen = GetComponent<Screen>();
        if(_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigShowCompleted += OnScreenShowCompleted;
        }
    }


    //? Public
    public void ShowWithMission(Mission mission)
    {
        if (_screen != null)
        {
            ScreenManager.Instance.Pop();
            // The mission is stored before the push, so it is in place when OnScreenShow reads it.
            _missionToClaim = mission;
            ScreenManager.Instance.Push(_screen);
        }
    }


    //? Implementation
    private MissionListItem HighlightMission(Mission mission)
    {
        MissionListItem missionListItemFound = null;
        for (int i = 0; i < _missionLists.Count; i++)
        {
            MissionList missionList = _missionLists[i];
            // Each list is rebuilt first so its Items hold current missions; if the mission
            // appears in more than one list, the last list wins.
            missionList.RefreshList();

            //? Look for mission in this mission list!
            int index = missionList.Items.FindIndex( x => x.Mission == mission);
            if(index != -1)
            {
                Debug.Log("FOUND MISSION IN LIST");
                missionListItemFound = missionList.Items[index];

                //? Switch to this tab
                if(_tabToggleGroup != null)
                {
                    _tabToggleGroup.SetActive(i);
                }

                ScrollRect scrollRect = missionList.GetComponent<ScrollRect>();
                if(scrollRect != null)
                {   
                    //? Find scroll normalized position. first = 1, last = 0
                    int lastIndex = missionList.Items.Count - 1;
                    // With 5 items and the mission at index 2, lastIndex is 4 and the position is
                    // 1 - 0.5 = 0.5; a single-item list stays at 1.
                    scrollRect.verticalNormalizedPosition = lastIndex > 0 ? 1.0f - (index / (float)lastIndex) : 1.0f;
                    Canvas.ForceUpdateCanvases();
                }
            }
            else
            {
                //? Scroll to top if no mission found
                ScrollRect scrollRect = missionList.GetComponent<ScrollRect>();
                if (scrollRect != null)
                {
                    Vector2 anchoredPosition = scrollRect.content.anchoredPosition;
                    anchoredPosition.y = 0;
                    scrollRect.content.anchoredPosition = anchoredPosition;
                }
            }
        }

        //? Return MissionListItem found for auto-claim
        return missionListItemFound;
    }

    #region Event Handlers
    private void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        //? Claim mission nav
        _autoCollectMissionListItem = HighlightMission(_missionToClaim);
        _missionToClaim = null;
    }

    private void OnScreenShowCompleted(Screen screen, ScreenTransition transition)
    {
        //? Claim reward!
        if(_autoCollectMissionListItem != null)
        {
            _autoCollectMissionListItem.ClaimReward();
            _autoCollectMissionListItem = null;
        }
    }
    #endregion
}
