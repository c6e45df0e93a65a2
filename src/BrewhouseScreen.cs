using System;
using UnityEngine;

/// <summary>
/// Screen for one brewhouse. It publishes the brewhouse as SELECTED_BREWHOUSE, the one the recipe
/// cards brew in, mirrors its state, progress and remaining time into transients, and offers
/// emptying it and skipping brewing time.
/// </summary>
public class BrewhouseScreen : SingletonBehaviour<BrewhouseScreen>
{
	Screen _screen;
	Brewhouse _brewhouse;
	BrewhouseState _state;

	string _timeRemainingTransientId = "BREWHOUSE_TIME_REMAINING";

	/// <summary>
	/// Reports skipped brewing as a label, the skip method and the skipped time in whole minutes,
	/// rounded up.
	/// </summary>
	public static Action<string, SkipTimeMethod, float> sigSkippedBrewing;

	public Screen Screen { get { return _screen; } }

	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		_screen = GetComponent<Screen>();
		if (_screen != null)
		{
			_screen.sigHide += OnScreenHide;
		}
	}

	void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		// Leaving the screen ends the selection; a screen pushed on top, such as the skip screen,
		// keeps it.
		if (transition == ScreenTransition.Pop)
		{
			SetBrewhouse(null);
		}
	}

	public void ShowWithBrewhouse(Brewhouse brewhouse)
	{
		SetBrewhouse(brewhouse);

		ScreenManager.Instance.Push(_screen);
	}

	// ------------------------------------------------------
	void SetBrewhouse(Brewhouse brewhouse)
	{
		if (_brewhouse == brewhouse) return;

		if (_brewhouse != null)
		{
			_brewhouse.sigStateChanged -= OnStateChanged;
			_brewhouse.sigBrewingProgressChanged -= OnBrewingProgressChanged;
			_brewhouse.sigBrewRemainingTimeChanged -= OnBrewRemainingTimeChanged;
		}

		_brewhouse = brewhouse;

		Transient.SetObject("SELECTED_BREWHOUSE", _brewhouse);

		if (_brewhouse != null)
		{
			_brewhouse.sigStateChanged += OnStateChanged;
			_brewhouse.sigBrewingProgressChanged += OnBrewingProgressChanged;
			_brewhouse.sigBrewRemainingTimeChanged += OnBrewRemainingTimeChanged;

			OnStateChanged(_brewhouse, _brewhouse.State);
			OnBrewingProgressChanged(_brewhouse, _brewhouse.BrewingProgress);
			OnBrewRemainingTimeChanged(_brewhouse, _brewhouse.BrewRemainingTime);
		}
		else
		{
			OnStateChanged(null, BrewhouseState.None);
		}
	}

	/// <summary>
	/// Only one BREWHOUSE_STATE_NAME flag is true at a time, e.g. BREWHOUSE_STATE_BREWING.
	/// </summary>
	void OnStateChanged(Brewhouse brewhouse, BrewhouseState state)
	{
		Transient.SetBool("BREWHOUSE_STATE_" + _state.ToString().ToUpper(), false);

		_state = state;

		Transient.SetBool("BREWHOUSE_STATE_" + _state.ToString().ToUpper(), true);
	}

	void OnBrewingProgressChanged(Brewhouse brewhouse, float progress)
	{
		Transient.SetFloat("BREWHOUSE_PROGRESS", progress);
	}

	void OnBrewRemainingTimeChanged(Brewhouse brewhouse, float remainingTime)
	{
		Transient.SetFloat(_timeRemainingTransientId, remainingTime);
	}

	// ------------------------------------------------------
	public void RemoveRecipe()
	{
		if (_brewhouse != null)
		{
			_brewhouse.RemoveRecipe();
		}
	}

	public void ShowSpeedUpScreen()
	{
		if (_brewhouse != null && _brewhouse.IsBrewing)
		{
			SkipTimeScreen.Instance.ShowWithCountdown("{loc:MENU_BREWING}", _timeRemainingTransientId, OnSkipTime);
		}
	}

	void OnSkipTime(float deltaTime, SkipTimeMethod method)
	{
		if (_brewhouse == null) return;

		_brewhouse.SkipBrewing(deltaTime, method);

		if (sigSkippedBrewing != null)
		{
			sigSkippedBrewing("Brewing Skipped", method, Mathf.Ceil(deltaTime / 60f));
		}
	}
}
