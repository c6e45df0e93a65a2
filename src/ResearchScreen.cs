/*
 * Drives the research screen. It tracks the selected recipe and prototype, mirrors research state,
 * cost and time into Transient keys for the bound UI, and passes start, cancel, speed-up and
 * completion actions to ResearchManager and the related screens. Selection comes either from the
 * prototype grid or from ResearchManager's recipe signal, and both paths end in SetRecipe, which
 * then calls SetPrototype. ResearchManager and ResearchCompleteScreen signals are subscribed only
 * while the screen is showing, from OnScreenShow to OnScreenHide. When research is waiting for
 * design, showing the screen opens the completion screen, and its confirm or design-bottle choice
 * finalises the researched recipe.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResearchScreen : SingletonBehaviour<ResearchScreen> {

    #region variables

    // UI references
    [SerializeField] private ScrollRectGridSnap _prototypeGridSnap;
    [SerializeField] private PrototypeList _prototypeList;

    // Model references
    private JallaDex.Prototype _prototype = null;
    /// <summary>
    /// Selected recipe. When it comes from ResearchManager it can be a different object from its
    /// prototype's CurrentRecipe, which SetRecipe publishes separately as the source.
    /// </summary>
    private JallaDex.Recipe _recipe = null;

    private ResearchState _researchState;

    private Screen _screen;
    /// <summary>
    /// Set when the bottle designer is opened from the completion flow. The next show-completed
    /// pass then skips reopening the completion screen once and clears the flag.
    /// </summary>
    private bool _designing;

    /// <summary>
    /// Raised after a research skip with a fixed label, the skip method and the skipped time in
    /// whole minutes, rounded up. It stays null when nothing listens.
    /// </summary>
    public static Action<string, SkipTimeMethod, float> sigSkippedResearch;

    #endregion

    #region properties

    public Screen Screen { get { return _screen; } }

    #endregion

    #region protected

    protected override void Awake() {
        base.Awake();

        // Screen lifecycle signals are hooked once here, while manager subscriptions are made on
        // each show in OnScreenShow.
        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
            _screen.sigShowCompleted += OnScreenShowCompleted;
            _screen.sigHide += OnScreenHide;
        }

        if (_prototypeGridSnap != null) {
            // Grid selection changes go to OnPrototypeGridSelectedIxChanged, which resolves the
            // chosen item's current recipe.
            _prototypeGridSnap.sigSelectedIxChanged += OnPrototypeGridSelectedIxChanged;
        }
    }

    #endregion

    #region interface

    public JallaDex.Recipe GetRecipe() {
        return _recipe;
    }

    public JallaDex.Prototype GetPrototype() {
        return _prototype;
    }

    #endregion

    #region screen events

    /// <summary>
    /// Each subscription is followed by an immediate call with the manager's current value. State,
    /// time and recipe are therefore in sync on show even if nothing changes while the screen is
    /// visible.
    /// </summary>
    void OnScreenShow(Screen screen, ScreenTransition transition) {
        ResearchManager.sigStateChanged += OnResearchStateChanged;
        OnResearchStateChanged(ResearchManager.Instance.State);

        ResearchManager.sigResearchRemainingTimeChanged += OnResearchRemainingTimeChanged;

        ResearchManager.sigRecipeChanged += OnResearchRecipeChanged;
        OnResearchRecipeChanged(ResearchManager.Instance.Recipe);

        // listen for research complete actions
        ResearchCompleteScreen.sigConfirm += OnResearchCompleteConfirm;
        ResearchCompleteScreen.sigDesignBottle += OnResearchCompleteDesignBottle;
    }

    void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // Opens the completion screen when research is ready for design, unless this show follows
        // opening the bottle designer. In that case the flag is used up, so the next show behaves
        // normally again.
        if (!_designing && _researchState == ResearchState.ReadyForDesign) {
            ShowCompleteScreen();
        }
        else {
            _designing = false;
        }
    }

    /// <summary>
    /// Undoes every subscription made in OnScreenShow, so these handlers stay silent while the
    /// screen is hidden.
    /// </summary>
    void OnScreenHide(Screen screen, ScreenTransition transition) {
        ResearchManager.sigStateChanged -= OnResearchStateChanged;
        ResearchManager.sigResearchRemainingTimeChanged -= OnResearchRemainingTimeChanged;

        ResearchManager.sigRecipeChanged -= OnResearchRecipeChanged;

        // stop listening for research complete actions
        ResearchCompleteScreen.sigConfirm -= OnResearchCompleteConfirm;
        ResearchCompleteScreen.sigDesignBottle -= OnResearchCompleteDesignBottle;
    }

    #endregion

    #region grid list

    /// <summary>
    /// Scrolls the grid to the prototype's index in RecipeManager.Prototypes, and null selects
    /// index 0. A prototype not in the list gives FindIndex's -1, which
    /// OnPrototypeGridSelectedIxChanged turns into a null recipe.
    /// </summary>
    void SelectPrototypeListItem(JallaDex.Prototype prototype) {
        int ix = 0;
        if (prototype != null) {
            ix = RecipeManager.Instance.Prototypes.FindIndex((JallaDex.Prototype x) => { return x == prototype; });
        }

        if (_prototypeGridSnap != null) {
            _prototypeGridSnap.ScrollToIx(ix);
            // special case if researching isn't going on toggle the selected object so that the recipe is updated
            if (ResearchManager.Instance.State == ResearchState.Empty) {
                OnPrototypeGridSelectedIxChanged(ix);
            }
        }
    }

    /// <summary>
    /// Maps a grid index to that item's prototype's CurrentRecipe. An out-of-range index, or an
    /// item without a prototype, clears the selection with a null recipe.
    /// </summary>
    void OnPrototypeGridSelectedIxChanged(int ix) {
        if (_prototypeList == null) {
            return;
        }

        JallaDex.Recipe recipe = null;

        if (ix >= 0 && ix < _prototypeList.Items.Count) {
            JallaDex.Prototype prototype = _prototypeList.Items[ix].Prototype;
            if (prototype != null) {
                recipe = prototype.CurrentRecipe;
            }
        }

        SetRecipe(recipe);
    }

    #endregion

    #region research manager events

    /// <summary>
    /// Updates the state flags, then the time string, whose format depends on the manager's current
    /// state.
    /// </summary>
    void OnResearchStateChanged(ResearchState state) {
        SetResearchState(state);
        RefreshResearchTime();
    }

    void OnResearchRemainingTimeChanged(float remainingTime) {
        RefreshResearchTime();
    }

    /// <summary>
    /// A null recipe from the manager falls back to the current recipe of the prototype already
    /// selected. With nothing selected, it falls back to the first prototype's current recipe, so
    /// the screen always keeps a selection. This expects RecipeManager to hold at least one
    /// prototype.
    /// </summary>
    void OnResearchRecipeChanged(JallaDex.Recipe recipe) {
        if (recipe == null && _recipe != null) {
            recipe = _recipe.Prototype.CurrentRecipe;
        }
        else if (recipe == null) {
            recipe = RecipeManager.Instance.Prototypes[0].CurrentRecipe;
        }

        SetRecipe(recipe);
    }

    #endregion

    #region setters

    /// <summary>
    /// Does nothing when the recipe is unchanged. Otherwise it publishes the recipe and its
    /// prototype's CurrentRecipe as the source (null for a null recipe), refreshes the time text,
    /// then switches to the recipe's prototype, which refreshes the time again if the prototype
    /// changed.
    /// </summary>
    private void SetRecipe(JallaDex.Recipe recipe) {
        if (_recipe != recipe) {
            _recipe = recipe;
            Transient.SetObject("RESEARCH_RECIPE", _recipe);

            JallaDex.Recipe source = null;
            if (_recipe != null) {
                source = _recipe.Prototype.CurrentRecipe;
            }
            Transient.SetObject("RESEARCH_RECIPE_SOURCE", source);

            RefreshResearchTime();

            JallaDex.Prototype prototype = null;
            if (_recipe != null) {
                prototype = _recipe.Prototype;
            }
            SetPrototype(prototype);
        }
    }

    /// <summary>
    /// Moves the unlocked and purchased subscriptions from the old prototype to the new one and
    /// pushes its current flags at once, then publishes its research cost and time. With no
    /// prototype, cost and time are 0 and the two flags keep their last values.
    /// </summary>
    private void SetPrototype(JallaDex.Prototype prototype) {
        if (_prototype != prototype) {

            if (_prototype != null) {
                _prototype.sigUnlockedChanged -= OnPrototypeUnlockedChanged;
                _prototype.sigPurchasedChanged -= OnPrototypePurchasedChanged;
            }

            _prototype = prototype;

            Transient.SetObject("RESEARCH_PROTOTYPE", _prototype);

            if (_prototype != null) {
                _prototype.sigUnlockedChanged += OnPrototypeUnlockedChanged;
                _prototype.sigPurchasedChanged += OnPrototypePurchasedChanged;

                OnPrototypeUnlockedChanged(prototype, prototype.IsUnlocked);
                OnPrototypePurchasedChanged(prototype, prototype.IsPurchased);
            }

            float cost = 0f;
            float time = 0f;
            if (_prototype != null) {
                cost = prototype.ResearchCost;
                time = prototype.TimeToResearch;
            }
            Transient.SetFloat("RESEARCH_SELECTED_RESEARCH_COST", cost);
            Transient.SetFloat("RESEARCH_SELECTED_RESEARCH_TIME", time);

            RefreshResearchTime();
        }
    }

    /// <summary>
    /// Turns the old state's key off before turning the new one on, so only the current state's
    /// RESEARCH_STATE_ flag is left true by this method. For example, going from Researching to
    /// ReadyForDesign clears RESEARCH_STATE_RESEARCHING and sets RESEARCH_STATE_READYFORDESIGN.
    /// </summary>
    private void SetResearchState(ResearchState researchState) {
        if (_researchState != researchState) {
            Transient.SetBool("RESEARCH_STATE_" + _researchState.ToString().ToUpper(), false);

            _researchState = researchState;

            Transient.SetBool("RESEARCH_STATE_" + _researchState.ToString().ToUpper(), true);
        }
    }

    #endregion

    #region getters

    void OnPrototypeUnlockedChanged(JallaDex.Prototype prototype, bool unlocked) {
        Transient.SetBool("RESEARCH_PROTOTYPE_UNLOCKED", unlocked);
    }

    void OnPrototypePurchasedChanged(JallaDex.Prototype prototype, bool purchased) {
        Transient.SetBool("RESEARCH_PROTOTYPE_PURCHASED", purchased);
    }

    #endregion

    #region UI events

    /// <summary>
    /// Asks for confirmation first. Only the answer at index 0 of the yes/no actions stops the
    /// research.
    /// </summary>
    public void CancelResearch() {
        // show a confirmation dialog asking if they want to stop researching
        string title = "{loc:MENU_STOP_RESEARCHING}"; // @localize
        string prototypeName = LocalizationManager.Localize(_prototype.Id);
        string description = LocalizationManager.LocalizeFormat("MENU_STOP_RESEARCHING_ASK", prototypeName); // @localize

        MessageBoxManager.Instance.ShowMessageBox(title, description, MessageBoxManager.YesNoActions, (int ix) => {
            if (ix == 0) {
                ResearchManager.Instance.StopResearch();
            }
        });
    }

    /// <summary>
    /// Drag-and-drop handler: removing the prototype from its slot stops research at once, without
    /// the confirmation that CancelResearch asks for.
    /// </summary>
    public void OnPrototypeRemoved(DraggableItem draggableItem, DragReceiver dragReceiver, GameObject droppedObject) {
        // clear out any currently researching recipe
        ResearchManager.Instance.StopResearch();
    }

    #endregion

    #region research actions

    /// <summary>
    /// Prepares ResearchManager with the recipe before pushing the setup screen. That screen is
    /// looked up through the SCREEN_RECIPE_TWEAKS transient, with null as the default.
    /// </summary>
    private void StartResearchRecipe(JallaDex.Recipe recipe) {
        ResearchManager.Instance.InitResearchSetup(recipe);
        Screen researchSetupScreen = Transient.GetObject<Screen>("SCREEN_RECIPE_TWEAKS", null);
        ScreenManager.Instance.Push(researchSetupScreen);
    }

    public void StartResearch() {
        if (_recipe != null) {
            StartResearchRecipe(_recipe);
        }
    }

    public void ShowCompleteScreen() {
        JallaDex.Recipe finalRecipe = GetFinalResearchedRecipe();
        ResearchCompleteScreen.Instance.ShowWithRecipe(finalRecipe);
    }

    /// <summary>
    /// Runs when the completion screen is confirmed. It marks the researched recipe final, swaps it
    /// in for its prototype's current recipe, pops this screen, shows the upgrade screen with the
    /// new and the replaced recipe, and only then stops research. previous is read before
    /// ReplaceRecipe so that it names the recipe being replaced.
    /// </summary>
    void OnResearchCompleteConfirm() {
        JallaDex.Recipe recipe = GetFinalResearchedRecipe();

        // explicitly set the state to final
        recipe.SetState(JallaDex.RecipeState.Final);

        JallaDex.Recipe previous = _recipe.Prototype.CurrentRecipe;
        RecipeManager.Instance.ReplaceRecipe(previous, recipe);

        // back to recipe screen, replacing current screen - which happened to be the research screen
        ScreenManager.Instance.Pop(_screen);

        RecipeUpgradedScreen.Instance.ShowWithRecipes(recipe, previous);

        // stop our research manager
        ResearchManager.Instance.StopResearch();
    }

    void OnResearchCompleteDesignBottle() {
        ShowBottleDesignScreen();
    }

    /// <summary>
    /// Copies the label state, bottle and cap colours, and name from the prototype's current recipe
    /// onto ResearchManager's researched recipe, so the result keeps the existing look and name. It
    /// changes and returns that same recipe object, so every call applies the copy again.
    /// </summary>
    private JallaDex.Recipe GetFinalResearchedRecipe() {
        JallaDex.Recipe from = ResearchManager.Instance.Recipe.Prototype.CurrentRecipe;
        JallaDex.Recipe final = ResearchManager.Instance.Recipe;

        string state = from.GetLabelState();
        final.RestoreLabelState(state);
        final.BottleColor = from.BottleColor;
        final.CapColor = from.CapColor;
        final.SetName(from.Name);

        return final;
    }

    /// <summary>
    /// The flag is set after opening the designer, so that when this screen shows again
    /// OnScreenShowCompleted does not reopen the completion screen.
    /// </summary>
    private void ShowBottleDesignScreen() {
        var finalRecipe = GetFinalResearchedRecipe();
        BottleDesignerScreen.Instance.ShowWithRecipe(finalRecipe, BottleDesignerMode.Finalise);
        _designing = true;
    }

    #endregion

    #region speedup actions

    public void ShowSpeedUpScreen() {
        // The countdown reads the remaining time from the RESEARCH_TIME_REMAINING transient, and
        // any time the player skips comes back through OnSkipTime.
        SkipTimeScreen.Instance.ShowWithCountdown("{loc:MENU_RESEARCHING}", "RESEARCH_TIME_REMAINING", OnSkipTime);
    }

    private void OnSkipTime(float deltaTime, SkipTimeMethod method) {
        ResearchManager.Instance.SkipTime(deltaTime, method);

        // If something is listening to this
        if (sigSkippedResearch != null) {
            // Converts the skipped time to minutes and rounds up for the signal, so 90 gives 1.5
            // and then 2. ResearchManager still receives the exact amount.
            float estMinutes = deltaTime / 60f;
            estMinutes = Mathf.Ceil(estMinutes);
            sigSkippedResearch("Researching Skipped", method, estMinutes);
        }
    }

    #endregion

    #region time remaining

    /// <summary>
    /// Publishes the time text for the manager's state. Empty shows the prototype's full research
    /// time, Researching shows the remaining time, and any other state shows the localized ready
    /// text. Without a selected prototype, the previous text stays.
    /// </summary>
    void RefreshResearchTime() {
        if (_prototype == null) {
            return;
        }

        string timeString = null;

        if (ResearchManager.Instance.State == ResearchState.Empty) {
            timeString = StatsManager.FormatUnitValue("UNIT_RACETIME", _prototype.TimeToResearch);
        }
        else if (ResearchManager.Instance.State == ResearchState.Researching) {
            timeString = StatsManager.FormatUnitValue("UNIT_RACETIME", ResearchManager.Instance.ResearchRemainingTime);
        }
        else {
            timeString = LocalizationManager.Localize("MENU_READY"); // @localize
        }

        Transient.SetString("RESEARCH_TIME_STRING", timeString);
    }

    #endregion
}
