/*
 * Animates a recipe upgrade and the range score it raises. ShowWithRecipes lists the current
 * recipes of purchased prototypes with the old recipe in place of the new one, backs the shown
 * score off by the new recipe's gain and pushes the screen. Once the screen is shown, a shake,
 * then a punch scale with confetti, then a score tween follow each other through iTween completion
 * callbacks, and the new recipe is swapped into the item midway. Hiding stops the item's tweens
 * and clears the list.
 */
using System.Collections.Generic;
using UnityEngine;
using JallaDex;

[RequireComponent(typeof(Screen))]
public class RecipeUpgradedScreen : SingletonBehaviour<RecipeUpgradedScreen> {

    Screen _screen;
    RecipeList _recipeList;
    Recipe _newRecipe;
    float _score;
    float _newScore;
    List<Recipe> _recipes = new List<Recipe>();
    RecipeListItem _listItem;

    [SerializeField] private GameObject _confettiObject;
    [SerializeField] private SFXPreset _sfxNumberIncreased;
    [SerializeField] private float _shakeTime = 1f;
    [SerializeField] private Vector3 _shakeAmount = new Vector3(0, 0, 10);
    [SerializeField] private float _punchScaleTime = 0.5f;
    [SerializeField] private Vector3 _punchScaleAmount = new Vector3(2f, 2f, 2f);
    [SerializeField] private float _valueChangeTime = 2f;
    [SerializeField] private float _valueChangeDelay = 1f;
    [SerializeField] private float _sfxMinDelay = 0.1f;

    /// <summary>
    /// Countdown that throttles the number sound; Update lowers it each frame.
    /// </summary>
    float _sfxTimer = 0.1f;

    protected override void Awake () {
        base.Awake ();
        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
            _screen.sigShowCompleted += OnScreenShowCompleted;
            _screen.sigHideCompleted += OnScreenHideCompleted;
        }
        _recipeList = GetComponentInChildren<RecipeList>();
    }

    void Update () {
        if (_sfxTimer > 0) {
            _sfxTimer -= Time.deltaTime;
        }
    }

    void OnScreenShow(Screen screen, ScreenTransition transition) {
        if (_confettiObject != null) {
            _confettiObject.SetActive(false);
        }
    }

    void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
        // Relies on the _listItem found in ShowWithRecipes; iTween calls the named method on this
        // object when the shake ends.
        iTween.ShakeRotation(_listItem.gameObject, iTween.Hash(
            "delay", 0.5f,
            "amount", _shakeAmount,
            "time", _shakeTime,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnShakeComplete"
        ));
    }

    void OnScreenHideCompleted(Screen screen, ScreenTransition transition) {
        if (_listItem != null) {
            iTween.Stop(_listItem.gameObject);
        }
        _recipes.Clear();
    }

    void OnShakeComplete () {
        // The range score is read again here as the tween's target.
        _newScore = BreweryManager.Instance.GetRangeScore();
        _listItem.SetRecipe(_newRecipe);
        iTween.PunchScale(_listItem.gameObject, iTween.Hash(
            "amount", _punchScaleAmount,
            "time", _punchScaleTime,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnPunchScaleComplete"
        ));
        if (_confettiObject != null) {
            _confettiObject.SetActive(true);
        }
    }

    void OnPunchScaleComplete () {
        var fromValue = _score;
        var toValue = _newScore;
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", fromValue,
            "to", toValue,
            "time", _valueChangeTime,
            "delay", _valueChangeDelay,
            "onupdate", "UpdateScore",
            "easetype", "easeOutCubic"
        ));
    }

    void UpdateScore (float value) {
        if (_score != value) {
            _score = value;
            var prevValue = Transient.GetFloat("RECIPE_UPGRADED_SCORE");
            // Sounds when the integer part changes, such as 116.8 to 117.1, and at most once per
            // _sfxMinDelay.
            if (Mathf.Floor(prevValue) != Mathf.Floor(value) && _sfxTimer <= 0) {
                SFXManager.PlaySFX(_sfxNumberIncreased);
                _sfxTimer = _sfxMinDelay;
            }
            Transient.SetFloat("RECIPE_UPGRADED_SCORE", value);
        }
    }

    public void ShowWithRecipes(Recipe oldRecipe, Recipe newRecipe) {
        _newRecipe = newRecipe;
        _recipes.Clear();
        var prototypes = RecipeManager.Instance.Prototypes;
        for (var i = 0; i < prototypes.Count; i++) {
            Prototype prototype = prototypes[i];
            if (!prototype.IsPurchased) {
                continue;
            }
            Recipe recipe = prototype.CurrentRecipe;
            // Purchased prototypes without a current recipe are logged and left out.
            if (recipe == null) {
                Debug.LogErrorFormat("RecipeUpgraded.ShowWithRecipes - prototype={0} does not have a valid recipe", prototype.Id);
                continue;
            }
            // The old recipe stands in for the new one, so the list first shows the state before
            // the upgrade.
            if (recipe == newRecipe) {
                recipe = oldRecipe;
            }
            _recipes.Add(recipe);
        }
        _recipeList.SetRecipes(_recipes);
        _listItem = _recipeList.Items.Find(x => x.Recipe == oldRecipe);

        float score = BreweryManager.Instance.GetRangeScore();
        // Subtracts the new recipe's gain: a range score of 120, with the new recipe's score 8
        // against a previous 5, starts the display at 117.
        score -= (newRecipe.Score - newRecipe.PreviousScore);
        // A positive timer keeps the initial UpdateScore below from playing the sound.
        _sfxTimer = 0.1f;
        UpdateScore(score);
        ScreenManager.Instance.Push(_screen);

        ShareController.Instance.ShareRecipePoster(newRecipe, ShareShowMode.Minimised);
    }
}
