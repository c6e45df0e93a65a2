/*
 * Fills a scroll list with one MissionListItem per mission of the serialized MissionType scope,
 * reading the missions from MissionManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionList : BaseList<MissionListItem>
{
    [SerializeField]
    private MissionType _scope;

    private ScrollRect _scrollRect;

    //? MonoBehaviour
    protected override void Awake()
    {
        base.Awake();
        _scrollRect = GetComponent<ScrollRect>();
    }
    private void OnEnable()
    {
        if (_scrollRect != null)
        {
        }
    }

    //? Public
    public override void RefreshList()
    {
        // The list is rebuilt from scratch and existing items are cleared first, so repeated calls
        // never duplicate rows. Nothing happens when the content, prefab or manager is missing.
        if (_listContent == null || _itemPrefab == null)
        {
            return;
        }

        if (MissionManager.Instance == null)
        {
            return;
        }

        Clear();

        System.Collections.Generic.List<Mission> missions = MissionManager.Instance.GetMissions(_scope);

        for (int i = 0; i < missions.Count; i++)
        {
            Mission mission = missions[i];

            MissionListItem item = SpawnItem();
            item.SetMission(mission);
        }
    }
}
