/*
 * Runs a bottle-editing screen that works on a duplicate of a recipe. ShowWithRecipe copies the
 * recipe, publishes the copy under a transient key and pushes the screen. SaveChanges writes the
 * copy back into the original through JSON, while RevertChanges and Exit throw the copy away. The
 * screen's show and hide callbacks move the bottle into and out of the screen root with a scale
 * tween, and they start or stop a per-tick time stat. Each frame, LateUpdate keeps three hotspot
 * buttons over their world anchor objects, using the camera captured when the screen was shown.
 */
using System;
using JallaDex;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class BottleDesignerScreen : SingletonBehaviour<BottleDesignerScreen>
{
    /// <summary>
    /// Screen component on the same object; if it is null, the show and hide callbacks are never
    /// subscribed.
    /// </summary>
    private Screen _screen;
    public GameObject bottleMiddlePos;
    public GameObject hotspotCapPos;
    public GameObject hotspotNeckPos;
    public GameObject hotspotLabelPos;
    public GameObject zoomedCapPos;
    public GameObject zoomedNeckPos;
    public GameObject zoomedLabelPos;
    public GameObject zoomedFinalPos;
    
    [SerializeField] private Graphic _hotspotCapButton;
    [SerializeField] private Graphic _hotspotNeckButton;
    [SerializeField] private Graphic _hotspotLabelButton;

    /// <summary>
    /// Mode chosen by the caller; Finalise changes what SaveChanges does after it writes back.
    /// </summary>
    private BottleDesignerMode _mode;
    /// <summary>
    /// Caller's recipe: it receives the edits only on save and is the baseline for both change
    /// checks.
    /// </summary>
    private Recipe _destRecipe;
    /// <summary>
    /// Working duplicate that the editor changes; Exit removes it from the recipe manager.
    /// </summary>
    private Recipe _recipe;
    private Camera _camera;
    private Transform _bottle;
    private Transform _bottleParent;

    public Screen Screen => _screen;
    public static Action sigLabelChanged;
    public static Action<string> sigRecipeNameChanged;

    protected override void Awake()
    {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigHide += OnScreenHide;
        }
        
        // The scene must contain an object with this exact name. Its original parent is kept so
        // the bottle can be put back when the screen is popped.
        _bottle = GameObject.Find("Bottle Holder").transform;
        _bottleParent = _bottle.parent;
    }

    /// <summary>
    /// Reads _camera, which is first assigned in OnScreenShow.
    /// </summary>
    public void LateUpdate()
    {
        UpdateFloatingGraphic(_hotspotCapButton, hotspotCapPos.transform);
        UpdateFloatingGraphic(_hotspotNeckButton, hotspotNeckPos.transform);
        UpdateFloatingGraphic(_hotspotLabelButton, hotspotLabelPos.transform);
    }

    // Update the Hotspot Graphics position to the hotspot
    private void UpdateFloatingGraphic(Graphic graphic, Transform target)
    {
        if(graphic == null || target == null) return;

        // Projects the anchor to screen pixels, then turns those pixels back into a world position
        // for the UI graphic.
        Vector3 position = _camera.WorldToScreenPoint(target.position);
        graphic.transform.position = graphic.ScreenToWorldPoint(position);
    }

    public void ShowWithRecipe(Recipe recipe, BottleDesignerMode mode)
    {
        _destRecipe = recipe;
        _mode = mode;

        // Edits go to a duplicate, so the original stays untouched until SaveChanges copies them
        // back.
        Recipe tempRecipe = RecipeManager.Instance.DuplicateRecipe(recipe);
        SetRecipe(tempRecipe);

        ScreenManager.Instance.Push(_screen);
    }

    // Locally assigns this recipe to be used in the designer with a temp key to make it easy to save/cancel changes
    private void SetRecipe(Recipe recipe)
    {
        // Setting the same recipe again does not republish it; SetRecipe(null) stores null under
        // the key.
        if (_recipe != recipe)
        {
            _recipe = recipe;
            Transient.SetObject("RECIPE_DESIGN", recipe);
        }
    }

    // Used to listen to Bottle name changes and assign them to the temp recipe (if not empty or null)
    private void OnNameChanged(string value)
    {
        // Empty or null names are ignored, so clearing the field keeps the last non-empty name.
        if (!string.IsNullOrEmpty(value))
        {
            _recipe.SetName(value);
        }
    }

    // Save the changes from the tempRecipe (using JSON serialization utility) and Exit out of the screen
    public void SaveChanges()
    {
        
        // Both checks must run before RestoreState below; after it, the two recipes would match
        // and neither signal would fire.
        if (HasLabelChanged())
        {
            sigLabelChanged?.Invoke();
        }

        if (_recipe.Name != _destRecipe.Name)
        {
            sigRecipeNameChanged?.Invoke(_recipe.Name);
        }
        
        // Passes the working copy to the original as JSON through RestoreState; Exit then removes
        // the copy and pops this screen.
        string json = JsonUtility.ToJson(_recipe);
        _destRecipe.RestoreState(json, true);
        Exit();

        // Outside Finalise mode, the saved recipe is shared as a poster with buttons.
        if (_mode != BottleDesignerMode.Finalise)
        {
            SingletonBehaviour<ShareController>.Instance.ShareRecipePoster(_destRecipe, ShareShowMode.WithButtons);
        }
        
        // If we're in finalise mode, complete the customisation and switch it to the in-world recipe
        if (_mode == BottleDesignerMode.Finalise)
        {
            _destRecipe.SetState(RecipeState.Final);
            // Runs after Exit has already popped this screen. It snapshots the prototype's current
            // recipe before ReplaceRecipe, pops the research screen, hands the snapshot and the
            // replaced recipe to the upgrade screen, then removes the snapshot from the manager.
            Recipe oldRecipe = _destRecipe.Prototype.CurrentRecipe;
            Recipe temp = RecipeManager.Instance.DuplicateRecipe(oldRecipe);
            RecipeManager.Instance.ReplaceRecipe(oldRecipe, _destRecipe);
            ScreenManager.Instance.Pop(ResearchScreen.Instance.Screen);

            RecipeUpgradedScreen.Instance.ShowWithRecipes(temp, oldRecipe);
            RecipeManager.Instance.RemoveRecipe(temp);
        }   
    }

    private bool HasRecipeChanged()
    {
        string a = JsonUtility.ToJson(_destRecipe);
        
        // Gives the copy the original's Id for a moment, so a different Id alone does not count as
        // a change; the copy's own Id is put back before comparing.
        string id = _recipe.Id;
        _recipe.Id = _destRecipe.Id;
        string b = JsonUtility.ToJson(_recipe);
        _recipe.Id = id;
        
        return a != b;
    }

    private bool HasLabelChanged()
    {
        // Compares only the label symbol, serialised the same way.
        string a = JsonUtility.ToJson(_destRecipe.LabelSymbol);
        string b = JsonUtility.ToJson(_recipe.LabelSymbol);
        
        
        return a != b;
    }

    // Check if the tempRecipe has changed (using JSON serialization utility), and spawn a dialog if so. (If equal, Exits screen)
    public void RevertChanges()
    {
        // An unchanged recipe exits at once; a changed one asks first, and answer index 0 exits.
        // If there is no message box manager, nothing happens and the screen stays open.
        if (HasRecipeChanged())
        {
            // Bring up message dialog first
            MessageBoxManager msgBox = SingletonBehaviour<MessageBoxManager>.Instance;
            if (msgBox != null)
            {
                msgBox.ShowMessageBox(
                    "{loc:MENU_REVERT_CUSTOMISATION}",
                    "{loc:MENU_REVERT_CUSTOMISATION_ASK}",
                    MessageBoxManager.YesNoActions,
                    (x =>
                    {
                        if (x == 0) Exit();
                    }));
            }
        }
        else
        {
            Exit();
        }
    }

    public void Exit()
    {
        // After the first call _recipe is null, so a second Exit only pops the screen.
        if (_recipe != null)
        {
            SingletonBehaviour<RecipeManager>.Instance.RemoveRecipe(_recipe);
            SetRecipe(null);
        }
        
        ScreenManager.Instance.Pop();
    }
    
    #region Update methods and Utility functions
    private void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        _camera = ScreenManager.Instance.Camera;

        // Only a push sets up the bottle and the stat; any other show transition just refreshes
        // the camera and the button flag.
        if (transition == ScreenTransition.Push)
        {
            SingletonBehaviour<MainScreen>.Instance.HideMainPanel();
            
            ScreenManager.Instance.AddToRoot(_bottle.transform);
            _bottle.transform.localScale = Vector3.zero;
            // The bottle grows from zero to full size over 0.2 seconds.
            iTween.ScaleTo(_bottle.gameObject, iTween.Hash("scale", Vector3.one, "time", .2f));

            // Track the amount of time the designer is open for analytics/stats
            AppManager.sigTick += TickDesignerTime;
        }

        Transient.SetBool("BOTTLE_SCREEN_SHOW_BUTTONS", true);
    }

    private void OnScreenHide(Screen screen, ScreenTransition transition)
    {
        // Mirrors the push setup: the bottle goes back under its original parent and shrinks to
        // zero, and the tick handler is removed so += and -= stay paired.
        if (transition == ScreenTransition.Pop)
        {
            SingletonBehaviour<MainScreen>.Instance.ShowMainPanel();

            ScreenManager.Instance.RemoveFromRoot(_bottle.transform, _bottleParent);
            iTween.ScaleTo(_bottle.gameObject, iTween.Hash("scale", Vector3.zero, "time", .2f));

            AppManager.sigTick -= TickDesignerTime;
        }

        Transient.SetBool("BOTTLE_SCREEN_SHOW_BUTTONS", false);
    }
    
    // Update stats
    private void TickDesignerTime(float deltaTime)
    {
        // Passes each tick's delta to the stat while the screen is on the stack.
        StatsManager.UpdateStat("STAT_BOTTLE_DESIGNER_TIME", deltaTime);
    }

    public void CopyCustomisationToClipboard()
    {
        _recipe.CopyCustomisationToClipboard();
    }

    public void PasteCustomisationFromClipboard()
    {
        // Ask if you want to overwrite before you paste
        SingletonBehaviour<MessageBoxManager>.Instance.ShowMessageBox(
            "Overwrite Design",
            "This will replace the current design with the contents of the clipboard. Are you sure?",
            MessageBoxManager.YesNoActions,
            (x =>
            {
                // Answer index 0 pastes into the working copy, so the paste can still be reverted.
                if (x == 0) _recipe.PasteCustomisationFromClipboard();
            }));
    }
    #endregion
}
