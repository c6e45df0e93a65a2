/*
 * Singleton screen for renaming the brewery. Show pushes its Screen. A push shows hide the main
 * panel and prefill the field with the current name, and push completion activates the field. A
 * pop hide shows the main panel again. Submitted text of at least two characters is saved, the
 * screen is popped, and the static sigBreweryNameChanged is raised.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class RenameBreweryScreen : SingletonBehaviour<RenameBreweryScreen> {
	TMP_InputField _inputField;
	
	Screen _screen;
	
	public static Action <string> sigBreweryNameChanged;
	
	protected override void Awake() {
		base.Awake ();
		
		if (_inputField == null) {
			_inputField = GetComponentInChildren <TMP_InputField>();
		}
		
		if (_inputField != null) {
			_inputField.onSubmit.AddListener (OnLabelSubmit);
		}

		_screen = GetComponent <Screen> ();

		if (_screen != null) {
			_screen.sigShow += OnScreenShow;
			_screen.sigShowCompleted += OnScreenShowCompleted;
			_screen.sigHide += OnScreenHide;
		}
	}
	
	/// <summary>
	/// Empty text is ignored here. A one-character name such as "A" passes this check but is
	/// rejected by ApplyNewName's length test.
	/// </summary>
	void OnLabelSubmit (string text) {
		if (!string.IsNullOrEmpty (text)) {
			ApplyNewName (text);
		}
	}

	/// <summary>
	/// Only Push transitions react; other transitions leave the field text and main panel alone.
	/// </summary>
	void OnScreenShow (Screen screen, ScreenTransition transition) {
		if (transition == ScreenTransition.Push) {
			MainScreen.Instance.HideMainPanel ();
			
			if (_inputField != null) {
				_inputField.text = BreweryManager.Instance.BreweryName;
			}
		}
	}
	
	void OnScreenShowCompleted (Screen screen, ScreenTransition transition) {
		if (transition == ScreenTransition.Push) {
			if (_inputField != null) {
				_inputField.ActivateInputField ();
			}
		}
	}

	void OnScreenHide (Screen screen, ScreenTransition transition) {
		if (transition == ScreenTransition.Pop) {
			MainScreen.Instance.ShowMainPanel ();
		}
	}
	
	/// <summary>
	/// The screen is popped before listeners of sigBreweryNameChanged are notified.
	/// </summary>
	void ApplyNewName (string text) {
		if (text != null && text.Length > 1) {
			BreweryManager.Instance.SetBreweryName (text);
			ScreenManager.Instance.Pop (_screen);
			
			sigBreweryNameChanged?.Invoke (text);
		}
	}
	
	public void Show () {
		if (_screen != null) {
			ScreenManager.Instance.Push (_screen);
		}
	}
}
