/*
 * Loads prototypes, tweaks and preset recipes from CSV text assets at main load, then keeps a
 * working list of recipes that starts as copies of the presets. Other code adds, removes,
 * duplicates and overwrites recipes through it. It forwards recipe state changes, prototype
 * purchase changes and current-recipe changes through its static signals. On save it writes the
 * working recipes and the unlocked prototypes. On restore it rebuilds the working list from the
 * presets before adding the saved recipes, and on reset it returns recipes and prototypes to their
 * starting state. Lookups by id search the working list first and then the presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JallaDex;

public class RecipeManager : SingletonBehaviour<RecipeManager>
{
    /// <summary>
    /// Static signals that listeners attach to with +=. sigRecipeStateChanged only carries changes
    /// from recipes in the working list, because AddRecipe attaches the handler and RemoveRecipe
    /// detaches it.
    /// </summary>
    public static Action<Recipe> sigRecipeAdded;
    public static Action<Recipe> sigRecipeRemoved;
    public static Action<Recipe> sigRecipeHidden;
    public static Action<Prototype, Recipe> sigCurrentRecipeChanged;
    public static Action<Prototype, bool> sigPrototypePurchasedChanged;
    public static Action<Recipe, RecipeState> sigRecipeStateChanged;

    /// <summary>
    /// Save record for one prototype: its id plus the whole prototype as JsonUtility JSON, which
    /// RestorePrototypeState writes back onto the loaded prototype with the same id.
    /// </summary>
    [Serializable]
    public struct PrototypeSaveInfo
    {
        public string prototypeId;
        public string state;
    }

    [SerializeField] private TextAsset _csvPrototypes;
    [SerializeField] private TextAsset _csvRecipes;
    [SerializeField] private TextAsset _csvTweaks;

    [SerializeField] private List<Prototype> _prototypes = new List<Prototype>();
    /// <summary>
    /// Not serialized, so it is filled only by LoadTweaks.
    /// </summary>
    private List<RecipeTweak> _tweaks = new List<RecipeTweak>();
    /// <summary>
    /// _presetRecipes holds the recipes as read from CSV and is the template ResetRecipes copies
    /// from; _recipes is the working list that AddRecipe and RemoveRecipe change.
    /// </summary>
    [SerializeField] private List<Recipe> _presetRecipes = new List<Recipe>();
    [SerializeField] private List<Recipe> _recipes = new List<Recipe>();

    public List<Prototype> Prototypes { get { return _prototypes; } }
    public List<Recipe> PresetRecipes { get { return _presetRecipes; } }
    public List<Recipe> Recipes { get { return _recipes; } }
    public List<RecipeTweak> Tweaks { get { return _tweaks; } }

    /// <summary>
    /// Shared parse buffer for LoadPrototypes and LoadPresetRecipes; each clears it before parsing.
    /// </summary>
    private List<Dictionary<string, string>> _rows = new List<Dictionary<string, string>>();
    /// <summary>
    /// Reusable buffer for RandomRecipe and GetPopularityRatio; each clears it before filling it.
    /// </summary>
    private List<Recipe> _recipeScratch = new List<Recipe>();

    protected override void Awake()
    {
        base.Awake();

        // Load, restore and reset handlers are registered with priority 2. ResearchManager
        // registers its restore and reset with 3, and its restore resolves a saved recipe id
        // through FindRecipe here.
        AppManager.sigAppMainLoad.Add(LoadMain, 2);

        PersistenceManager.sigSaveState += SaveState;
        PersistenceManager.sigRestoreState.Add(RestoreState, 2);
        PersistenceManager.sigResetState.Add(ResetState, 2);
    }

    private void LoadMain()
    {
        // Presets must be loaded before ResetRecipes, which builds the working list by copying
        // them.
        LoadTweaks();
        LoadPrototypes();
        LoadPresetRecipes();

        ResetRecipes();
    }

    private void SaveState(PersistedState persistedState)
    {
        // The whole working list goes under RECIPES; RestoreRecipes reads it back as a list of
        // Recipe.
        string recipeJson = JsonHelper.ToJson(_recipes);
        persistedState.SetString("RECIPES", recipeJson);

        SavePrototypeState(persistedState);
    }

    private void SavePrototypeState(PersistedState persistedState)
    {
        List<PrototypeSaveInfo> prototypeInfos = new List<PrototypeSaveInfo>();
        for (int i = 0; i < _prototypes.Count; ++i)
        {
            Prototype prototype = _prototypes[i];
            // Locked prototypes are not saved, so on restore they fall into the no-record branch
            // and re-check their unlock stat.
            if (!prototype.IsUnlocked)
            {
                continue;
            }

            PrototypeSaveInfo prototypeInfo = new PrototypeSaveInfo();
            prototypeInfo.prototypeId = prototype.Id;
            prototypeInfo.state = JsonUtility.ToJson(prototype);

            prototypeInfos.Add(prototypeInfo);
        }
        persistedState.SetList("PROTOTYPES", prototypeInfos);
    }

    private void RestorePrototypeState(PersistedState persistedState)
    {
        // With no PROTOTYPES key nothing is touched, and the prototypes keep whatever state they
        // already have.
        if (persistedState.HasKey("PROTOTYPES"))
        {
            List<PrototypeSaveInfo> prototypeInfos = persistedState.GetList<PrototypeSaveInfo>("PROTOTYPES");
            for (int i = 0; i < _prototypes.Count; ++i)
            {
                Prototype prototype = _prototypes[i];
                // Records are matched to loaded prototypes by id; a record whose id matches no
                // loaded prototype is never used.
                int index = prototypeInfos.FindIndex(x => x.prototypeId == prototype.Id);
                if (index == -1)
                {
                    // A prototype with no record re-evaluates its unlock state instead of being
                    // overwritten.
                    prototype.CheckUnlockStat();
                    continue;
                }

                // Overwrites the existing object in place, so it stays the same instance that the
                // manager's list and event hooks refer to.
                JsonUtility.FromJsonOverwrite(prototypeInfos[index].state, prototype);
            }
        }
    }

    private void ResetPrototypeState()
    {
        for (int i = 0; i < _prototypes.Count; ++i)
        {
            Prototype prototype = _prototypes[i];
            prototype.Reset();
        }
    }

    private void RestoreState(PersistedState persistedState)
    {
        RestoreRecipes(persistedState);
        RestorePrototypeState(persistedState);
    }

    private void ResetState()
    {
        ResetRecipes();
        ResetPrototypeState();
    }

    private void LoadTweaks()
    {
        // A missing tweaks asset is skipped without a warning, which leaves the tweak list empty.
        if (_csvTweaks == null)
        {
            return;
        }

        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
        // Each row is a dictionary keyed by column name. RecipeTweak reads the id and score
        // columns and throws if the score does not parse.
        CSVTools.ParseCSV(_csvTweaks.text, rows);

        for (int i = 0; i < rows.Count; ++i)
        {
            RecipeTweak tweak = new RecipeTweak(rows[i]);
            _tweaks.Add(tweak);
        }
    }

    private void LoadPrototypes()
    {
        if (_csvPrototypes == null)
        {
            Debug.LogWarning("RecipeManager - no prototypes csv file specified");
            return;
        }

        _rows.Clear();
        ParseCSV.parse(_csvPrototypes.text, _rows);

        for (int i = 0; i < _rows.Count; ++i)
        {
            Prototype prototype = new Prototype(_rows[i]);
            // Rows whose parsed prototype has no id are skipped and get no event hooks.
            if (string.IsNullOrEmpty(prototype.Id))
            {
                continue;
            }

            // The manager forwards each prototype's events through its static signals, so
            // listeners need not subscribe to every prototype.
            prototype.sigPurchasedChanged += OnPrototypePurchasedChanged;
            prototype.sigCurrentRecipeChanged += OnCurrentRecipeChanged;
            _prototypes.Add(prototype);
        }
    }

    private void LoadPresetRecipes()
    {
        if (_csvRecipes == null)
        {
            Debug.LogWarning("RecipeManager - no recipes csv file specified");
            return;
        }

        _rows.Clear();
        ParseCSV.parse(_csvRecipes.text, _rows);

        for (int i = 0; i < _rows.Count; ++i)
        {
            Recipe recipe = new Recipe(_rows[i]);
            if (string.IsNullOrEmpty(recipe.Id))
            {
                continue;
            }

            _presetRecipes.Add(recipe);
        }
    }

    private void RestoreRecipes(PersistedState persistedState)
    {
        // Without saved recipes the working list is left as it is, not reset.
        if (!persistedState.HasKey("RECIPES"))
        {
            return;
        }

        List<Recipe> restoredRecipes = persistedState.GetList<Recipe>("RECIPES");

        // Rebuilds the working list from the presets before adding the saved recipes. Recipes not
        // in the save are dropped, and presets missing from it come back as fresh copies.
        ResetRecipes();

        for (int i = 0; i < restoredRecipes.Count; ++i)
        {
            Recipe restoredRecipe = restoredRecipes[i];
            // ResetRecipes has just put a copy of each preset into _recipes, so a saved recipe
            // with a preset's id replaces that copy. Without the removal, AddRecipe would reject
            // it as a duplicate id.
            if (HasRecipe(restoredRecipe.Id))
            {
                Recipe existingRecipe = FindRecipe(restoredRecipe.Id);
                RemoveRecipe(existingRecipe);
            }

            AddRecipe(restoredRecipes[i]);
        }
    }

    private void ResetRecipes()
    {
        // Remove non-preset recipes, and reset preset recipes to original state
        for (int i = _recipes.Count - 1; i >= 0; --i)
        {
            // Iterates backwards because RemoveRecipe shrinks _recipes; going forwards would skip
            // the element after each removal.
            Recipe subject = _recipes[i];
            Recipe match = _presetRecipes.Find((x) => { return x.Id == subject.Id; } );
            if (match != null)
            {
                // Copies the preset's state into the working recipe but keeps its id, so anything
                // holding that recipe keeps the same instance.
                ReplaceRecipe(subject, match);
            }
            else
            {
                RemoveRecipe(subject);
            }
        }

        // Duplicate the original recipes
        for (int i = 0; i < _presetRecipes.Count; ++i)
        {
            Recipe presetRecipe = _presetRecipes[i];
            Recipe recipe = _recipes.Find((x) => { return x.Id == presetRecipe.Id; });
            if (recipe == null)
            {
                // DuplicateRecipe registers a new recipe under that recipe's own id. Setting the
                // preset's id afterwards makes later lookups by the preset id find this working
                // copy before the preset.
                Recipe duplicate = DuplicateRecipe(presetRecipe);
                duplicate.Id = presetRecipe.Id;
            }
        }
    }

    public void AddRecipe(Recipe recipe)
    {
        if (recipe == null)
        {
            Debug.LogError("RecipeManager.AddRecipe - Invalid recipe!");
            return;
        }

        // Ids must be unique in the working list. A second recipe with the same id is logged and
        // ignored, not merged.
        int index = _recipes.FindIndex(x => x.Id == recipe.Id);
        if (index != -1)
        {
            Debug.LogErrorFormat("RecipeManager.AddRecipe - Recipe with id={0} already exists!", recipe.Id);
            return;
        }

        _recipes.Add(recipe);
        // Only recipes in the list forward their state changes; RemoveRecipe detaches this same
        // handler.
        recipe.sigStateChanged += OnRecipeStateChanged;

        sigRecipeAdded?.Invoke(recipe);
    }

    public void RemoveRecipe(Recipe recipe)
    {
        if (recipe == null)
        {
            Debug.LogErrorFormat("RecipeManager.RemoveRecipe - Recipe is null");
            return;
        }

        // Removing a recipe that is not in the list only logs, and no signal is sent.
        if (!_recipes.Contains(recipe))
        {
            Debug.LogErrorFormat("RecipeManager.RemoveRecipe - Recipe not found id={0}", recipe.Id);
            return;
        }

        _recipes.Remove(recipe);
        recipe.sigStateChanged -= OnRecipeStateChanged;

        sigRecipeRemoved?.Invoke(recipe);
    }

    public void HideRecipe(Recipe recipe)
    {
        // Needs a non-null recipe. The recipe stays in the working list and is only flagged.
        recipe.IsHidden = true;

        sigRecipeHidden?.Invoke(recipe);
    }

    private void OnRecipeStateChanged(Recipe recipe, RecipeState recipeState)
    {
        sigRecipeStateChanged?.Invoke(recipe, recipeState);
    }

    private void OnPrototypePurchasedChanged(Prototype prototype, bool purchased)
    {
        sigPrototypePurchasedChanged?.Invoke(prototype, purchased);
    }

    private void OnCurrentRecipeChanged(Prototype prototype, Recipe recipe)
    {
        sigCurrentRecipeChanged?.Invoke(prototype, recipe);
    }

    public RecipeTweak FindTweak(string id)
    {
        // Logs and returns null when no tweak has the id.
        RecipeTweak tweak = _tweaks.Find(x => x.Id == id);
        if (tweak == null)
        {
            Debug.LogErrorFormat("ResearchManager.Findtweak - No tweak found with id={0}", id);
        }
        return tweak;
    }

    public bool HasRecipe(string id)
    {
        // Same search as FindRecipe but without the error log, so it can be used to test whether
        // an id exists.
        Recipe recipe = _recipes.Find(x => x.Id == id);
        if (recipe == null)
        {
            recipe = _presetRecipes.Find(x => x.Id == id);
        }
        return recipe != null;
    }

    public Recipe FindRecipe(string id)
    {
        // Working copies win over presets with the same id, so after ResetRecipes this returns the
        // working copy.
        Recipe recipe = _recipes.Find(x => x.Id == id);
        if (recipe == null)
        {
            recipe = _presetRecipes.Find(x => x.Id == id);
        }
        if (recipe == null)
        {
            Debug.LogErrorFormat("RecipeManager.FindRecipe: Could not find recipe '{0}'", id);
        }
        return recipe;
    }

    public Prototype FindPrototype(string id)
    {
        Prototype prototype = _prototypes.Find(x => x.Id == id);
        if (prototype == null)
        {
            Debug.LogErrorFormat("RecipeManager.FindPrototype: Could not find prototype '{0}'", id);
        }

        return prototype;
    }

    public Recipe CreateNewRecipe(Prototype prototype)
    {
        // The localized prototype id becomes the recipe's name key, and AddRecipe registers the
        // new recipe at once.
        string nameKey = LocalizationManager.Localize(prototype.Id, null);
        Recipe recipe = new Recipe(prototype, nameKey);

        AddRecipe(recipe);

        return recipe;
    }

    public Recipe DuplicateRecipe(Recipe source)
    {
        // Creates and registers an empty recipe for the same prototype first, so the copy is in
        // the working list and sigRecipeAdded has fired before its state is filled in.
        Recipe newRecipe = RecipeManager.Instance.CreateNewRecipe(source.Prototype);
        string id = newRecipe.Id;

        // Copies all serialized state from the source, then puts the new recipe's id back so the
        // copy does not take the source's id.
        string json = JsonUtility.ToJson(source);
        newRecipe.RestoreState(json, false);
        newRecipe.Id = id;

        return newRecipe;
    }

    public void ReplaceRecipe(Recipe dest, Recipe source)
    {
        string id = dest.Id;

        // dest keeps its identity and id; every other serialized value comes from source.
        string json = JsonUtility.ToJson(source);
        dest.RestoreState(json, false);
        dest.Id = id;
    }

    public Recipe RandomRecipe()
    {
        _recipeScratch.Clear();
        // Only purchased prototypes count here. GetCurrentRecipes also requires them to be
        // unlocked.
        for (int i = 0; i < _prototypes.Count; ++i)
        {
            Prototype prototype = _prototypes[i];
            if (!prototype.IsPurchased)
            {
                continue;
            }

            Recipe currentRecipe = prototype.CurrentRecipe;
            if (currentRecipe != null)
            {
                _recipeScratch.Add(currentRecipe);
            }
        }

        Recipe random = _recipeScratch.Random();
        // Cleared after the pick so the buffer keeps no references between calls.
        _recipeScratch.Clear();

        return random;
    }

    public void UnlockAllPrototypes()
    {
        for (int i = 0; i < _prototypes.Count; ++i)
        {
            Prototype prototype = _prototypes[i];
            // Sets both flags on every prototype, whatever its current state.
            prototype.SetUnlocked(true);
            prototype.SetPurchased(true);
        }
    }

    /// <summary>
    /// Only unlocked and purchased prototypes count; one with no CurrentRecipe is skipped.
    /// </summary>
    public void GetCurrentRecipes(List<Recipe> recipes)
    {
        // The caller's list is cleared first and used as the output buffer.
        recipes.Clear();
        for (int i = 0; i < _prototypes.Count(); ++i)
        {
            Prototype prototype = _prototypes[i];
            if (!prototype.IsUnlocked || !prototype.IsPurchased)
            {
                continue;
            }

            Recipe currentRecipe = prototype.CurrentRecipe;
            if (currentRecipe != null)
            {
                recipes.Add(currentRecipe);
            }
        }
    }

    public float GetPopularityRatio(Recipe recipe)
    {
        _recipeScratch.Clear();
        GetCurrentRecipes(_recipeScratch);

        // Sums the popularity of each current recipe's prototype. With popularities 2, 3 and 5 the
        // total is 10, so a recipe whose prototype has 3 gets 0.3.
        float total = 0;
        for (int i = 0; i < _recipeScratch.Count; ++i)
        {
            total += _recipeScratch[i].Prototype.Popularity;
        }

        // The recipe does not have to be current. With no current recipes the total stays 0, and
        // the float division gives infinity or NaN.
        return (recipe.Prototype.Popularity / total);
    }
}
