/*
 * Keeps one pooled Brewhouse per brewhouse building slot, with a null entry wherever a slot has no
 * brewhouse yet, and forwards each brewhouse's state and time-skip events as static signals. Clear
 * resizes the list to the slot count reported by BuildingManager, and CreateBrewhouse fills one
 * entry, giving it a pooled Flow and registering it in Transient. On main load and on reset the
 * list is rebuilt and the starting plot is bought for free. Buying a plot goes through
 * ShowBrewhouseScreen, which records the chosen slot in _currentPlot for the later OnPlotPurchased
 * call. Saving writes one JSON string per slot, and restoring recreates brewhouses by list
 * position.
 */
using System.Collections.Generic;
using JallaDex;
using UnityEngine;

// Note: Brewhouse will be responsible for the flow and UI, BrewhouseManager is responsible for holding the state as a whole

public class BrewhouseManager : SingletonBehaviour<BrewhouseManager>
{
    // Serialized
    [SerializeField] private int _startingBrewhouseIx = 0;
    [SerializeField] private Flow _brewhouseFlowPrefab;
    [SerializeField] private BrewhouseListItem _worldIndicatorPrefab;

    /// <summary>
    /// Pool of world indicator items handed out by SpawnWorldIndicator and taken back by
    /// DespawnWorldIndicator.
    /// </summary>
    private PrefabPool<BrewhouseListItem> _worldIndicatorPool = null;
    /// <summary>
    /// Holds one entry per brewhouse building slot, and empty slots stay null, so every reader of
    /// this list must check for null.
    /// </summary>
    private List<Brewhouse> _brewhouses = new List<Brewhouse>();
    private Pool<Brewhouse> _brewhousePool = null;
    private PrefabPool<Flow> _brewhouseFlowPool = null;
    private Screen _brewhouseScreen = null;
    private Screen _brewhouseForSaleScreen = null;
    /// <summary>
    /// Cached current cost of the brewhouse building at index 1, refreshed by
    /// UpdateBrewhousePlotCost.
    /// </summary>
    private float _plotCost = 0;
    /// <summary>
    /// Slot index that the next CreatePlot call buys into; ShowBrewhouseScreen and
    /// CheckDefaultBrewhouse set it.
    /// </summary>
    private int _currentPlot = 0;
    private string _persistenceId = "BREWHOUSES";
    private string _brewhouseScreenId = "SCREEN_BREWHOUSE";
    private string _brewhouseForSaleScreenId = "SCREEN_BREWHOUSE_FOR_SALE";

    // Properties
    public int StartingBrewhouseIx { get { return _startingBrewhouseIx; } }
    public List<Brewhouse> Brewhouses { get { return _brewhouses; } }


    // Signals
    public static System.Action<Brewhouse> sigBrewhouseCreated;
    public static System.Action<Brewhouse> sigBrewhouseDestroyed;
    public static System.Action<int> sigBrewhouseCountChanged;
    public static System.Action<Brewhouse, BrewhouseState> sigBrewhouseStateChanged;
    public static System.Action<Brewhouse> sigBrewhousePlotPurchased;
    public static System.Action<Brewhouse, float, SkipTimeMethod> sigBrewingTimeSkipped;
    public static System.Action<List<Brewhouse>> sigBrewHousesPlotsChanged;


    // ==============================================================================
    // BREWHOUSE MANAGER
    // ==============================================================================
    protected override void Awake()
    {
        base.Awake();

        // The delegate set as ClearFunc calls Clear on the brewhouse; the same is done for flows
        // below.
        _brewhousePool = new Pool<Brewhouse>(true);
        _brewhousePool.ClearFunc += delegate(Brewhouse x) { x.Clear(); };

        _brewhouseFlowPool = new PrefabPool<Flow>(_brewhouseFlowPrefab);
        _brewhouseFlowPool.ClearFunc += delegate(Flow x) { x.Clear(); };
        
        _worldIndicatorPool = new PrefabPool<BrewhouseListItem>(_worldIndicatorPrefab);

        // Main-load and persistence callbacks are registered here. The second argument is a
        // priority value whose ordering is set by the signal type, not by this class.
        AppManager.sigAppMainLoad.Add(MainLoad, 4);
        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 3);
        PersistenceManager.sigResetState.Add(ResetState, 3);
    }

    private void MainLoad()
    {
        // Clear runs first so that the list has one entry per slot before CheckDefaultBrewhouse
        // indexes into it.
        Clear();

        _brewhouseScreen = Transient.GetObject<Screen>(_brewhouseScreenId);
        _brewhouseForSaleScreen = Transient.GetObject<Screen>(_brewhouseForSaleScreenId);

        UpdateBrewhousePlotCost();

        CheckDefaultBrewhouse();
    }

    private void CheckDefaultBrewhouse()
    {
        // This requires _startingBrewhouseIx to be below the slot count, or the list indexer
        // throws.
        Brewhouse defaultBrewhouse = _brewhouses[_startingBrewhouseIx];
        if (defaultBrewhouse == null)
        {
            defaultBrewhouse = CreateBrewhouse(_startingBrewhouseIx);
        }

        BuildingInstance defaultBrewhouseBuildingInst = null;
        if (defaultBrewhouse != null)
        {
            defaultBrewhouseBuildingInst = defaultBrewhouse.BuildingInstance;
        }
        // A building index of 0 is the same condition ShowBrewhouseScreen treats as a plot still
        // for sale, so the starting plot is bought here for free (price 0, defaultBuilding true).
        if (defaultBrewhouseBuildingInst != null && defaultBrewhouseBuildingInst.BuildingIndex == 0)
        {
            // CreatePlot reads its target slot from _currentPlot, so that field must be set before
            // the call.
            _currentPlot = _startingBrewhouseIx;
            CreatePlot(0, true);
        }
    }

    /// <summary>
    /// Takes an indicator from the pool, activates it and binds it to the brewhouse. Callers hand
    /// the returned GameObject back through DespawnWorldIndicator.
    /// </summary>
    public GameObject SpawnWorldIndicator(Brewhouse brewhouse)
    {
        BrewhouseListItem brewhouseIndicator = _worldIndicatorPool.Take();
        brewhouseIndicator.gameObject.SetActive(true);
        brewhouseIndicator.SetBrewhouse(brewhouse);

        return brewhouseIndicator.gameObject;
    }

    /// <summary>
    /// The GameObject must be one returned by SpawnWorldIndicator, because its BrewhouseListItem
    /// component is what goes back to the pool.
    /// </summary>
    public void DespawnWorldIndicator(GameObject gameObject)
    {
        BrewhouseListItem brewhouseIndicator = gameObject.GetComponent<BrewhouseListItem>();
        brewhouseIndicator.gameObject.SetActive(false);
        _worldIndicatorPool.Return(brewhouseIndicator);
    }

    /// <summary>
    /// Follows the same steps as MainLoad but does not look up the screens again.
    /// </summary>
    public void ResetState()
    {
        Clear();

        UpdateBrewhousePlotCost();

        CheckDefaultBrewhouse();
    }

    /// <summary>
    /// Writes one JSON entry per list slot, in slot order, so RestoreState can match entry i to
    /// slot i.
    /// </summary>
    private void SaveState(PersistedState persistedState)
    {
        List<string> brewhouses = new List<string>();
        for (int i = 0; i < _brewhouses.Count; ++i)
        {
            string brewhouseStateJson = JsonUtility.ToJson(_brewhouses[i]);
            brewhouses.Add(brewhouseStateJson);
        }
        persistedState.SetStrings(_persistenceId, brewhouses);
    }

    private void RestoreState(PersistedState persistedState)
    {
        // With no saved key, the current brewhouses are left as they are.
        if (!persistedState.HasKey(_persistenceId))
        {
            return;
        }

        List<string> brewhouses = persistedState.GetStrings(_persistenceId);

        Clear();

        for (int i = 0; i < brewhouses.Count; ++i)
        {
            //parse brewhouseState
            string brewhouseJson = brewhouses[i];

            // An entry is restored only when BuildingManager has a brewhouse instance with a
            // Building at the same index; otherwise that slot stays null.
            BuildingInstance buildingInst = SingletonBehaviour<BuildingManager>.Instance.GetBuildingInstance(BuildingType.BLD_BREWHOUSE, i);
            if (buildingInst == null || buildingInst.Building == null)
            {
                continue;
            }

            Brewhouse brewhouse = CreateBrewhouse(i);
            // An empty JSON string leaves the newly created brewhouse in its pooled default state;
            // otherwise FromJsonOverwrite writes the saved fields onto the existing object.
            if (!string.IsNullOrEmpty(brewhouseJson))
            {
                JsonUtility.FromJsonOverwrite(brewhouseJson, brewhouse);
            }
        }

        UpdateBrewhousePlotCost();
    }

    /// <summary>
    /// Destroys every live brewhouse, then refills the list with nulls up to SlotsCount. For
    /// example, 3 slots give [null, null, null]. It then sends the count and plots signals.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < _brewhouses.Count; ++i)
        {
            if (_brewhouses[i] != null)
            {
                DestroyBrewhouse(_brewhouses[i]);
            }
        }
        _brewhouses.Clear();

        // Create empty brewhouses
        BuildingTypeInfo buildingTypeInfo = SingletonBehaviour<BuildingManager>.Instance.GetBuildingTypeInfo(BuildingType.BLD_BREWHOUSE);
        int requiredSlots = buildingTypeInfo.SlotsCount;
        while (_brewhouses.Count < requiredSlots)
        {
            _brewhouses.Add(null);
        }

        //send signal
        if (sigBrewhouseCountChanged != null)
        {
            sigBrewhouseCountChanged(_brewhouses.Count);
        }

        // Signal
        if (sigBrewHousesPlotsChanged != null)
        {
            sigBrewHousesPlotsChanged(_brewhouses);
        }
    }

    /// <summary>
    /// Fills an empty slot and returns the new brewhouse, or logs an error and returns null if the
    /// slot is already occupied. The index must be within the list.
    /// </summary>
    public Brewhouse CreateBrewhouse(int index)
    {
        if (_brewhouses[index] != null)
        {
            Debug.LogErrorFormat("BrewhouseManager.CreateBrewhouse - Brewhouse already exists at index={0}", index);
            return null;
        }

        Flow brewhouseFlow = _brewhouseFlowPool.Take();
        // Each brewhouse flow is parented under the JallaDexManager object.
        brewhouseFlow.transform.SetParent(SingletonBehaviour<JallaDexManager>.Instance.transform);
        brewhouseFlow.name = _brewhouseFlowPool.Prefab.name + "(" + _brewhouses.Count + ")";

        Brewhouse brewhouse = _brewhousePool.Take();
        brewhouse.Index = index;
        brewhouse.SetFlow(brewhouseFlow);
        brewhouse.sigBuildingChanged += OnBrewhouseBuildingChanged;
        brewhouse.sigStateChanged += OnBrewhouseStateChanged;
        brewhouse.sigBrewingTimeSkipped += OnBrewhouseBrewingTimeSkipped;
        _brewhouses[index] = brewhouse;
        // Stored in Transient under "BREWHOUSE" plus the index, for example "BREWHOUSE2", so that
        // lookups by key can find it.
        Transient.SetObject("BREWHOUSE" + index, brewhouse);

        UpdateBrewhousePlotCost();

        //send signal
        if (sigBrewhouseCreated != null)
        {
            sigBrewhouseCreated(brewhouse);
        }

        //signal count changes
        if (sigBrewhouseCountChanged != null)
        {
            sigBrewhouseCountChanged(_brewhouses.Count);
        }

        // Finishes by announcing the Empty state through the same path the brewhouse's own state
        // changes take.
        OnBrewhouseStateChanged(brewhouse, BrewhouseState.Empty);

        return brewhouse;
    }

    /// <summary>
    /// Signals go out before teardown, so listeners can still read the brewhouse's Flow. The flow
    /// and then the brewhouse go back to their pools, and the handlers are removed so a reused
    /// brewhouse does not call into this manager twice.
    /// </summary>
    private void DestroyBrewhouse(Brewhouse brewhouse)
    {
        if (sigBrewhouseDestroyed != null)
        {
            sigBrewhouseDestroyed(brewhouse);
        }

        Flow brewhouseFlow = brewhouse.Flow;
        brewhouse.SetFlow(null);
        _brewhouseFlowPool.Return(brewhouseFlow);
        brewhouse.sigBuildingChanged -= OnBrewhouseBuildingChanged;
        brewhouse.sigStateChanged -= OnBrewhouseStateChanged;
        brewhouse.sigBrewingTimeSkipped -= OnBrewhouseBrewingTimeSkipped;

        _brewhousePool.Return(brewhouse);
    }

    private void OnBrewhouseStateChanged(Brewhouse brewhouse, BrewhouseState brewhouseState)
    {
        if (sigBrewhouseStateChanged != null)
        {
            sigBrewhouseStateChanged(brewhouse, brewhouseState);
        }
    }

    private void OnBrewhouseBrewingTimeSkipped(Brewhouse brewhouse, float deltaTime, SkipTimeMethod method)
    {
        if (sigBrewingTimeSkipped != null)
        {
            sigBrewingTimeSkipped(brewhouse, deltaTime, method);
        }
    }

    private void OnBrewhouseBuildingChanged(Building building)
    {
        UpdateBrewhousePlotCost();
    }

    /// <summary>
    /// The plot price always comes from the brewhouse building at index 1, the same building
    /// CreatePlot purchases.
    /// </summary>
    private void UpdateBrewhousePlotCost()
    {
        Building brewhouseBuilding = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, 1);
        _plotCost = brewhouseBuilding.GetCurrentCost();

        //set transient value used by popup dialog
        Transient.SetFloat("BREWHOUSE_PLOT_COST", _plotCost);
    }

    /// <summary>
    /// Returns null both for an out-of-range index and for an empty slot.
    /// </summary>
    public Brewhouse GetBrewhouseByIndex(int ix)
    {
        Brewhouse brewhouse = null;
        if (ix >= 0 && ix < _brewhouses.Count)
        {
            brewhouse = _brewhouses[ix];
        }
        return brewhouse;
    }

    /// <summary>
    /// Appends matching brewhouses to the caller's list without clearing it first. A filter of 0
    /// matches every non-null brewhouse; otherwise the flags are OR-ed, so Brewing|Ready matches
    /// brewhouses in Brewing or in ReadyForBottling.
    /// </summary>
    public void GetBrewhouses(BrewhouseFilter filter, List<Brewhouse> brewhouses)
    {
        for (int i = 0; i < _brewhouses.Count; ++i)
        {
            bool add = filter == 0;
            Brewhouse brewhouse = _brewhouses[i];
            if (brewhouse == null)
            {
                continue;
            }
            if ((filter & BrewhouseFilter.Brewing) != 0 && brewhouse.State == BrewhouseState.Brewing)
            {
                add = true;
            }
            if ((filter & BrewhouseFilter.Bottling) != 0 && brewhouse.State == BrewhouseState.Bottling)
            {
                add = true;
            }
            if ((filter & BrewhouseFilter.Ready) != 0 && brewhouse.State == BrewhouseState.ReadyForBottling)
            {
                add = true;
            }
            if (add)
            {
                brewhouses.Add(brewhouse);
            }
        }
    }

    /// <summary>
    /// Appends the recipe of every non-null brewhouse that has one, without clearing the list, so
    /// two brewhouses with the same recipe add it twice.
    /// </summary>
    public void GetBrewingRecipes(List<Recipe> recipes)
    {
        for (int i = 0; i < _brewhouses.Count; ++i)
        {
            Brewhouse brewhouse = _brewhouses[i];
            if (brewhouse == null)
            {
                continue;
            }
            Recipe brewingRecipe = brewhouse.Recipe;
            if (brewingRecipe != null)
            {
                recipes.Add(brewingRecipe);
            }
        }
    }

    /// <summary>
    /// Stops at the first non-null brewhouse whose Recipe equals the argument under ==.
    /// </summary>
    public bool IsRecipeBrewing(Recipe recipe)
    {
        bool brewing = false;
        for (int i = 0; i < _brewhouses.Count; ++i)
        {
            Brewhouse brewhouse = _brewhouses[i];
            if (brewhouse == null)
            {
                continue;
            }
            if (brewhouse.Recipe == recipe)
            {
                brewing = true;
                break;
            }
        }
        return brewing;
    }

    /// <summary>
    /// Slots that are empty or whose building index is 0 open the for-sale screen and remember the
    /// slot for OnPlotPurchased; other slots open the brewhouse screen.
    /// </summary>
    public void ShowBrewhouseScreen(int index)
    {
        if (index < 0 || index >= _brewhouses.Count)
        {
            Debug.LogErrorFormat("BrewhouseManager.ShowBrewhouseScreen - Invalid index {0}", index);
            return;
        }

        Brewhouse brewhouse = _brewhouses[index];
        if (brewhouse == null || brewhouse.BuildingInstance.BuildingIndex == 0)
        {
            ScreenManager screenMgr = SingletonBehaviour<ScreenManager>.Instance;
            screenMgr.Push(_brewhouseForSaleScreen);
            _currentPlot = index;
        }
        else
        {
            BrewhouseScreen brewhouseScreen = SingletonBehaviour<BrewhouseScreen>.Instance;
            brewhouseScreen.ShowWithBrewhouse(brewhouse);
        }
    }

    public void OnPlotPurchased(float price)
    {
        CreatePlot(price, false);
    }

    /// <summary>
    /// Buys building index 1 into the slot at _currentPlot, creating the brewhouse first if the
    /// slot is empty, then sends the purchase and plots-changed signals.
    /// </summary>
    private void CreatePlot(float price, bool defaultBuilding)
    {
        Brewhouse brewhouse = _brewhouses[_currentPlot];
        if (brewhouse == null)
        {
            brewhouse = CreateBrewhouse(_currentPlot);
        }

        Building building = SingletonBehaviour<BuildingManager>.Instance.GetBuilding(BuildingType.BLD_BREWHOUSE, 1);
        BuildingInstance buildingInst = brewhouse.BuildingInstance;
        buildingInst.PurchaseBuilding(building, price, defaultBuilding);
        buildingInst.SetBuilding(building);

        if (sigBrewhousePlotPurchased != null)
        {
            sigBrewhousePlotPurchased(brewhouse);
        }

        if (sigBrewHousesPlotsChanged != null)
        {
            sigBrewHousesPlotsChanged(_brewhouses);
        }
    }
}
