using UnityEngine;

using JallaDex;
using TMPro;

/// <summary>
/// While its Screen is shown, binds a text input to the name of the recipe stored in the Transient
/// store under RECIPE_DESIGN, and lets a caller mark that recipe final.
/// </summary>
public class RecipeDesignScreen : MonoBehaviour
{
    // Member vars
    [SerializeField]
    private TMP_InputField			    _nameInput;

	private Recipe					    _recipe;
	private Screen					    _screen;

	// Unity interface =======================================================
	private void Awake() {
        InitComponents();
    }
		
	private void InitComponents() {
		// The null check makes the screen signals subscribe only once.
		if (_screen == null) {
			_screen = GetComponent<Screen>();
			if (_screen != null) {
				_screen.sigShow		+= OnScreenShow;
				_screen.sigHide		+= OnScreenHide;
			}
		}

	}

	// Signal handlers =======================================================
	private void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		_recipe = Transient.GetObject<Recipe>("RECIPE_DESIGN", null);

		if (_nameInput != null) { 
			if (_recipe != null) {
				// The text is filled in before the listener is added, so pre-filling does not
				// write the name back to the recipe.
				_nameInput.text = _recipe.Name;
			}

			_nameInput.onValueChanged.AddListener(OnNameChanged);
		}
	}

	private void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		if (_nameInput != null) {
			// Removing the listener on hide keeps repeated shows from stacking duplicate
			// listeners.
			_nameInput.onValueChanged.RemoveListener(OnNameChanged);
		}
	}

	private void OnNameChanged(string value) {
		if (_recipe != null) {
			_recipe.SetName (value);
		}
	}


	// Public interface ======================================================
	public void FinaliseRecipe() {
		if (_recipe != null) {
			_recipe.SetState (RecipeState.Final);
		}
	}
}
