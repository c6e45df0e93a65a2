/*
 * Fills a list with one item per brewhouse that passes the filter set in the editor. It rebuilds
 * when the app's main is ready and whenever the brewhouse count or any brewhouse's state changes.
 * Each rebuild clears the spawned items and the cached brewhouse list, asks the BrewhouseManager
 * to fill that list, and spawns an item for every non-null entry.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BrewhouseList : BaseList<BrewhouseListItem>
{
    //
    // Unity Editor Fields
    //
    [SerializeField, EnumFlag]
    private BrewhouseFilter _filter;

    private List<Brewhouse> _brewHouses = new List<Brewhouse>();

    //
    // MonoBehaviour functions
    //

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainReady += () => { RefreshList(); };
        BrewhouseManager.sigBrewhouseCountChanged += OnBrewhouseCountChanged;
        BrewhouseManager.sigBrewhouseStateChanged += OnBrewhouseStateChanged;
    }

   void OnBrewhouseCountChanged(int count)
    {
        RefreshList();
        // A count change alters how many items exist, so the layout is flagged for rebuild; state
        // changes only refresh the items.
        LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
    }

    void OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState state)
    {
        RefreshList();
    }


    //
    // Public methods
    //

    public override void RefreshList()
    {
        if (_listContent == null || _itemPrefab == null)
        {
            return;
        }
        // Does nothing before the manager singleton exists, leaving any earlier items in place.
        if (SingletonBehaviour<BrewhouseManager>.Instance == null)
        {
            return;
        }

        Clear();

        _brewHouses.Clear();
        SingletonBehaviour<BrewhouseManager>.Instance.GetBrewhouses(_filter, _brewHouses);

        for (int ix = 0; ix < _brewHouses.Count; ix++)
        {
            Brewhouse brewHouse = _brewHouses[ix];

            if (brewHouse != null)
            {
                BrewhouseListItem item = SpawnItem();
                item.SetBrewhouse(brewHouse);
            }
        }
    }
}
