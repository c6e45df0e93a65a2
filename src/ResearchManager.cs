/*
 * Drives a single research job through a JallaDex research flow. InitResearchSetup prepares a
 * levelled, unregistered copy of a base recipe as the next recipe; ConsumeTweak adds tweaks to it
 * by spending tier points, and ApplyBoost boosts it. StartResearch charges the cost in cash, makes
 * that copy the current recipe and loads a full packet into the flow. Packet updates from the
 * researcher node set the progress, and a full packet moves the state from Researching to
 * ReadyForDesign and the recipe to Design. A recipe reaching Final returns everything to Empty;
 * flow state, recipe id and state are saved and restored.
 */
using UnityEngine;
using JallaDex;

/// <summary>
/// Saved as its integer value under RESEARCH_STATE, so reordering the members changes how saves are
/// read back. Each name, uppercased, also forms a Transient flag key such as
/// RESEARCH_STATE_READYFORDESIGN.
/// </summary>
public enum ResearchState
{
    Empty,
    Researching,
    ReadyForDesign,
}

/// <summary>
/// Runs one research at a time through the "FLOW_RESEARCH" jalladex; progress and remaining time
/// are mirrored into Transient for UI.
/// </summary>
public class ResearchManager : SingletonBehaviour<ResearchManager>
{
    public static System.Action<Recipe> sigRecipeChanged;
    public static System.Action<ResearchState> sigStateChanged;
    public static System.Action<RecipeTweak> sigTweakConsumed;
    public static System.Action<float> sigResearchProgressChanged;
    public static System.Action<float> sigResearchRemainingTimeChanged;
    public static System.Action<float, SkipTimeMethod> sigResearchTimeSkipped;
    public static System.Action<float> sigResearchStarted;
    public static System.Action<bool> sigResearchFinished;

    /// <summary>
    /// Tier points left for ConsumeTweak. InitResearchSetup sets them from the research building,
    /// and each consumed tweak takes one.
    /// </summary>
    private TransientInt _availableTierPoints = "AVAILABLE_TIER_POINTS";
    public TransientInt AvailableTierPoints { get { return _availableTierPoints;  } }

    /// <summary>
    /// Capacity of the input storage and size of the research packet, and the numerator of the
    /// researcher's throughput.
    /// </summary>
    [SerializeField] private float _researchAmount = 100f;
    private Recipe _recipe;
    /// <summary>
    /// _nextRecipe is the recipe being configured before StartResearch and is kept out of
    /// RecipeManager's list; _recipe is the recipe under research and is registered there.
    /// </summary>
    private Recipe _nextRecipe;
    public Recipe Recipe { get { return _recipe; } }
    public Recipe NextRecipe { get { return _nextRecipe; } }
    public float ResearchAmount { get { return _researchAmount; } }

    [SerializeField] private float _researchProgress;
    public float ResearchProgress { get { return _researchProgress; } }

    [SerializeField] private float _researchRemainingTime;
    public float ResearchRemainingTime { get { return _researchRemainingTime; } }

    /// <summary>
    /// Cash cost copied from the base recipe in InitResearchSetup and charged in StartResearch.
    /// </summary>
    private int _researchCost;

    private JallaDex.Flow _flow;
    private JallaDex.Storage _researchInput;
    private JallaDex.Processor _researcher;

    /// <summary>
    /// Ids of the storage and processor nodes looked up in the research flow.
    /// </summary>
    private string _researchInputId = "CF_NODE_RESEARCH_INPUT";
    private string _researcherId = "CF_NODE_RESEARCHER";

    private ResearchState _state;
    public ResearchState State { get { return _state; } }

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainLoad.Add(MainLoad, 2);

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 3);
        PersistenceManager.sigResetState.Add(OnResetState, 3);

        JallaDexManager.sigFlowInitialised += OnJallaDexInitialised;
    }

    private void MainLoad()
    {
        // _state starts as Empty and SetState only writes flags when the state changes, so the
        // initial Empty flag is set here.
        Transient.SetBool("RESEARCH_STATE_EMPTY", true);
    }

    private void OnJallaDexInitialised(JallaDexManager jallaDexManager)
    {
        _flow = Transient.GetObject<JallaDex.Flow>("FLOW_RESEARCH", null);
        if (_flow == null)
        {
            Debug.LogError("ResearchManager.OnJallaDexInitialised - Unable to find research flow!");
            return;
        }

        // A node that is not found leaves its field null. StartResearch checks both fields, while
        // SkipTime and the packet replay in RestoreState use the researcher directly.
        _researchInput = _flow.FindNode<JallaDex.Storage>(_researchInputId);
        _researcher = _flow.FindNode<JallaDex.Processor>(_researcherId);
        if (_researcher != null)
        {
            _researcher.sigPacketChanged += OnResearcherPacketChanged;
            _researcher.sigRemainingTimeChanged += OnResearchRemainingTimeChanged;
        }
    }

    private void OnResetState()
    {
        if (_flow != null)
        {
            // Clears the flow here as well, because SetState only clears it when the state
            // actually changes to Empty.
            _flow.Clear();
        }
        StopResearch();
    }

    private void SaveState(PersistedState persistedState)
    {
        if (_flow != null)
        {
            string researchFlow = _flow.SaveStateToString();
            persistedState.SetString("RESEARCH_FLOW_STATE", researchFlow);
        }

        // The recipe id is written only when there is a current recipe; the state is written as an
        // int every time.
        if (_recipe != null)
        {
            persistedState.SetString("RESEARCH_RECIPE", _recipe.Id);
        }
        persistedState.SetInt("RESEARCH_STATE", (int)_state);
    }

    private void RestoreState(PersistedState persistedState)
    {
        // Nothing is restored unless the flow exists and a saved flow state is present, even if a
        // state and a recipe id were saved.
        if (_flow != null && persistedState.HasKey("RESEARCH_FLOW_STATE"))
        {
            string researchFlow = persistedState.GetString("RESEARCH_FLOW_STATE");
            // Flow contents come back first, so the researcher's packet is in place for the replay
            // below.
            _flow.RestoreStateFromString(researchFlow);

            Recipe recipe = null;
            ResearchState researchState = (ResearchState) persistedState.GetInt("RESEARCH_STATE");

            if (persistedState.HasKey("RESEARCH_RECIPE"))
            {
                string recipeId = persistedState.GetString("RESEARCH_RECIPE");
                if (!string.IsNullOrEmpty(recipeId))
                {
                    // FindRecipe also falls back to presets. An unknown id logs an error and
                    // yields null, which leads to StopResearch below.
                    recipe = RecipeManager.Instance.FindRecipe(recipeId);
                }
            }

            // The recipe is set before the state so the replay below has a recipe to check.
            // SetRecipe adds it to RecipeManager if its id is unknown there.
            SetRecipe(recipe);
            SetState(researchState);

            if (_state != ResearchState.Empty)
            {
                // Replays the researcher's first packet to bring progress back in line. If that
                // packet is already full while the recipe is in Research, this moves straight to
                // ReadyForDesign.
                OnResearcherPacketChanged(_researcher, _researcher.GetPacket(0), 0);
            }

            if (_recipe == null)
            {
                StopResearch();
            }
        }
    }

    private void SetState(ResearchState state)
    {
        if (_state != state)
        {
            // On leaving Researching, sigResearchFinished reports true only when the new state is
            // ReadyForDesign; a move to Empty reports false.
            if (_state == ResearchState.Researching)
            {
                bool success = (state == ResearchState.ReadyForDesign);
                sigResearchFinished?.Invoke(success);
            }

            // The old state's flag is cleared before _state changes and the new one is set after,
            // so the flags follow the current state.
            Transient.SetBool("RESEARCH_STATE_" + _state.ToString().ToUpper(), false);

            _state = state;

            if (_state == ResearchState.Empty)
            {
                SetResearchProgress(0);
            }
            else if (_state == ResearchState.ReadyForDesign)
            {
                SetResearchProgress(1);
            }

            // Entering Empty clears the flow and drops the current recipe, which SetRecipe also
            // removes from RecipeManager.
            if (_state == ResearchState.Empty)
            {
                if (_flow != null)
                {
                    _flow.Clear();
                }

                SetRecipe(null);
            }

            Transient.SetBool("RESEARCH_STATE_" + _state.ToString().ToUpper(), true);

            sigStateChanged?.Invoke(_state);
        }
    }

    /// <summary>
    /// Replacing a recipe detaches its state handler and removes it from RecipeManager. The new
    /// recipe is hooked, and registered only if its id is not already known.
    /// </summary>
    public void SetRecipe(Recipe recipe)
    {
        if (_recipe == recipe)
        {
            return;
        }

        // Remove current
        if (_recipe != null)
        {
            _recipe.sigStateChanged -= OnRecipeStateChanged;
            RecipeManager.Instance.RemoveRecipe(_recipe);
        }

        // Update
        _recipe = recipe;

        // Add new
        if (_recipe != null)
        {
            _recipe.sigStateChanged += OnRecipeStateChanged;

            // HasRecipe also checks presets, so a recipe whose id matches a preset is not added.
            if (!RecipeManager.Instance.HasRecipe(_recipe.Id))
            {
                RecipeManager.Instance.AddRecipe(_recipe);
            }
        }

        sigRecipeChanged?.Invoke(_recipe);
    }

    public void SetNextRecipe(Recipe nextRecipe)
    {
        if (_nextRecipe == nextRecipe)
        {
            return;
        }

        // Only stored; no signal is sent for the next recipe.
        _nextRecipe = nextRecipe;
    }

    private void OnRecipeStateChanged(Recipe recipe, RecipeState recipeState)
    {
        // Finalising the researched recipe ends the research and returns to Empty.
        if (recipeState == RecipeState.Final)
        {
            StopResearch();
        }
    }

    public void InitResearchSetup(Recipe baseRecipe)
    {
        _researchCost = baseRecipe.ResearchCost;

        BuildingInstance researchBuilding = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_RESEARCH, 0);
        // Tier points are the research building's upgraded value truncated to an int, so 3.7 gives
        // 3.
        _availableTierPoints.Value =  (int)researchBuilding.GetCurrentValueWithUpgrades();

        Recipe recipe = RecipeManager.Instance.DuplicateRecipe(baseRecipe);
        // DuplicateRecipe registers the copy, so it is removed again at once. It stays out of
        // RecipeManager until StartResearch makes it the current recipe.
        RecipeManager.Instance.RemoveRecipe(recipe);

        recipe.IncrementLevel();
        // Tweaks from the base recipe are cleared so that only those chosen through ConsumeTweak
        // apply.
        recipe.Tweaks.Clear();
        recipe.SetState(RecipeState.Research);

        SetNextRecipe(recipe);
    }

    /// <summary>
    /// Needs InitResearchSetup to have set a next recipe. Each call spends one point; with none
    /// left it returns false and changes nothing.
    /// </summary>
    public bool ConsumeTweak(RecipeTweak tweak)
    {
        bool wasConsumed = false;
        if (_availableTierPoints.Value > 0)
        {
            _availableTierPoints.Value--;

            _nextRecipe.Tweaks.Add(tweak);

            sigTweakConsumed?.Invoke(tweak);

            wasConsumed = true;
        }

        return wasConsumed;
    }

    public void ApplyBoost(float boost)
    {
        if (_nextRecipe != null)
        {
            _nextRecipe.ApplyBoost(boost);
        }
    }

    public void StartResearch()
    {
        if (_nextRecipe == null)
        {
            Debug.LogError("ResearchManager.StartResearch: No recipe specified");
            return;
        }

        StatInstance stat = StatsManager.Instance.GetStatInstance(StatScope.Lifetime, "STAT_CASH");
        // Without the cash stat, or when TryTake fails, nothing changes and the next recipe stays
        // set for another try.
        if (stat == null || !stat.TryTake(_researchCost))
        {
            return;
        }

        // The recipe becomes current before the packet is created, because the packet is named
        // after its id.
        SetRecipe(_nextRecipe);
        SetNextRecipe(null);

        if (_researchInput != null)
        {
            _researchInput.Clear();
            // Storage max, packet max and the amount added all equal _researchAmount, so the
            // packet starts filled to its max.
            _researchInput.Max = _researchAmount;

            Packet packet = _researchInput.CreatePacket(_recipe.Id);
            packet.Max = _researchAmount;
            packet.AddAmount(_researchAmount);
        }

        if (_researcher != null)
        {
            _researcher.Clear();
            // Throughput is set so that the researcher gets through the whole amount in
            // TimeToResearch: an amount of 100 over 50 time units gives 2 per unit.
            _researcher.Throughput = _researchAmount / _recipe.Prototype.TimeToResearch;
        }

        SetState(ResearchState.Researching);

        sigResearchStarted?.Invoke(_recipe.Prototype.TimeToResearch);
    }

    private void OnResearcherPacketChanged(Node node, Packet packet, double delta)
    {
        // Updates are ignored unless the recipe is in Research. Once it moves to Design, the full
        // packet triggers nothing more.
        if (_recipe == null || _recipe.State != RecipeState.Research)
        {
            return;
        }

        SetResearchProgress(packet.Progress);

        if (packet.IsFull)
        {
            if (_recipe.State == RecipeState.Research)
            {
                ReadyForDesign();
            }
        }
    }

    /// <summary>
    /// Needs a current recipe. The state changes before the recipe moves to Design.
    /// </summary>
    public void ReadyForDesign()
    {
        SetState(ResearchState.ReadyForDesign);
        _recipe.SetState(RecipeState.Design);
    }

    public void StopResearch()
    {
        // SetState(Empty) already drops the recipe when the state changes; the explicit
        // SetRecipe(null) covers a call made while already Empty.
        SetState(ResearchState.Empty);
        SetRecipe(null);
    }

    private void OnResearchRemainingTimeChanged(float remainingTime)
    {
        SetResearchRemainingTime(remainingTime);
    }

    private void SetResearchRemainingTime(float researchRemainingTime)
    {
        // Writes Transient and signals only when the value differs.
        if (_researchRemainingTime != researchRemainingTime)
        {
            _researchRemainingTime = researchRemainingTime;

            Transient.SetFloat("RESEARCH_TIME_REMAINING", researchRemainingTime);

            sigResearchRemainingTimeChanged?.Invoke(researchRemainingTime);
        }
    }

    private void SetResearchProgress(float researchProgress)
    {
        // Writes Transient and signals only when the value differs.
        if (_researchProgress != researchProgress)
        {
            _researchProgress = researchProgress;

            Transient.SetFloat("RESEARCH_PROGRESS", researchProgress);

            sigResearchProgressChanged?.Invoke(researchProgress);
        }
    }

    public void SkipTime(float deltaTime, SkipTimeMethod method)
    {
        // Adds what the researcher would process over deltaTime at its current throughput: a
        // throughput of 2 and a deltaTime of 10 add 20. Needs the researcher node to have been
        // found.
        _researcher.ThroughputBump += (_researcher.Throughput * deltaTime);

        sigResearchTimeSkipped?.Invoke(deltaTime, method);
    }
}
