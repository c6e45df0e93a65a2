/*
 * Holds the recipe to share and pushes the share screen. The recipe is published under the
 * RECIPE_SHARE transient key for the bound UI and reset to null once the screen has finished
 * hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareBottleScreen : SingletonBehaviour<ShareBottleScreen> {

    #region variables
 
    private JallaDex.Recipe _recipe; 
 
    private Screen _screen;

    #endregion

    #region transient ids

    private string _recipeTransient = "RECIPE_SHARE";

    #endregion

    #region properties

    public Screen Screen { get { return _screen; } }

    #endregion

    #region lifecycle

    protected override void Awake() {
        base.Awake();

        _screen = GetComponent<Screen>();
        if (_screen != null) {
            _screen.sigShow += OnScreenShow;
            _screen.sigHide += OnScreenHide;
            _screen.sigHideCompleted += OnScreenHideComplete;
        }
    }

    #endregion

    #region interface

    public void ShowWithRecipe(JallaDex.Recipe recipe) {
        // Without a Screen component, nothing is set or shown.
        if (_screen == null) {
            return;
        }

        // The recipe is published before the push, so the transient already holds it when the
        // screen starts showing.
        SetRecipe(recipe);
        ScreenManager.Instance.Push(_screen);
    }

    #endregion

    #region events

    void OnScreenShow(Screen screen, ScreenTransition transition) {

    }

    void OnScreenHide(Screen screen, ScreenTransition transition) {

    }

    void OnScreenHideComplete(Screen screen, ScreenTransition transition) {
        SetRecipe(null);
    }

    #endregion

    #region setters

    /// <summary>
    /// Publishes only on change, so setting the same recipe again fires no transient update.
    /// </summary>
    public void SetRecipe(JallaDex.Recipe recipe) {
        if (_recipe != recipe) {
            _recipe = recipe;
            Transient.SetObject(_recipeTransient, _recipe);
        }
    }

    #endregion
}
