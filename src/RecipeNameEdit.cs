/*
 * Lets the player rename the Recipe stored under a transient id, RECIPE_DESIGN by default.
 * OnEnable loads the recipe and copies its name into the input field. When the parent Screen
 * finishes showing, the field is selected and activated for typing. The confirm button is disabled
 * while the text is empty. Submitting from the field or pressing confirm writes the name to the
 * recipe and, unless turned off, pops the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using JallaDex;

public class RecipeNameEdit : MonoBehaviour {
	Recipe _recipe;
	Screen _screen;

	[SerializeField] TMP_InputField _inputField;
	[SerializeField] Button _confirmButton;
	[SerializeField] string _recipeTransientId = "RECIPE_DESIGN";
	[SerializeField] bool _closeScreenOnSubmit = true;

	void Awake () {
		if (_inputField != null) {
			_inputField.onValueChanged.AddListener (OnInputFieldValueChanged);
			_inputField.onSubmit.AddListener (OnInputFieldSubmit);
		}
		
		_screen = GetComponentInParent <Screen> ();
		
		if (_screen != null) {
			_screen.sigShowCompleted += OnShowCompleted;
		}
	}
	
	/// <summary>
	/// The recipe is read only here, so a transient change while enabled is not picked up. A
	/// non-object value leaves the previous _recipe in place.
	/// </summary>
	void OnEnable () {
		if (Transient.GetType (_recipeTransientId) == TransientType.Object) {
			_recipe = Transient.GetObject <Recipe> (_recipeTransientId);
			
			if (_inputField != null) {
				_inputField.text = _recipe.Name;
			}
		}
	}
	
	void OnShowCompleted (Screen screen, ScreenTransition transition) {
		if (_inputField != null) {
			var eventSystem = ScreenManager.Instance.EventSystem;
			
			if (eventSystem != null) {
				eventSystem.SetSelectedGameObject (_inputField.gameObject, null);
				_inputField.ActivateInputField ();
			}
		}
	}
	
	/// <summary>
	/// Only empty text counts as invalid; whitespace is accepted. This gates only the button, since
	/// onSubmit calls ConfirmInput directly.
	/// </summary>
	void OnInputFieldValueChanged (string value) {
		var isValid = true;
		
		if (string.IsNullOrEmpty (value)) {
			isValid = false;
		}
	
		if (_confirmButton != null) {
			_confirmButton.interactable = isValid;
		}
	}

	void OnInputFieldSubmit (string value) {
		ConfirmInput ();
	}
	
	/// <summary>
	/// The name is written only when both recipe and field exist, but the screen is popped
	/// regardless.
	/// </summary>
	public void ConfirmInput () {
		if (_recipe != null && _inputField != null) {
			_recipe.SetName (_inputField.text);
		}
		
		if (_closeScreenOnSubmit) {
			ScreenManager.Instance.Pop();
		}
	}
}
