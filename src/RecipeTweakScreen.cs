/*
 * Drives the tweak-popping screen. Each show of its Screen enters the PopBubbles state, which
 * enables the bubbles panel. After each tweak consumption reported by ResearchManager, the screen
 * checks whether available tier points have reached zero. If so, it starts an EasyTimer built with
 * 0.5f, and when the timer finishes, OnFinished pops this screen and shows RecipeBoostScreen.
 */
using UnityEngine;

public class RecipeTweakScreen : MonoBehaviour {
	[SerializeField] GameObject _bubblesPanel;
	
	Screen _screen;
	RecipeTweakScreenState _state;
	EasyTimer _finishedDelay = new EasyTimer (0.5f);

	void Awake () {
		InitComponents ();

		ResearchManager.sigTweakConsumed += OnTweakConsumed;
		
		_finishedDelay.sigFinished += OnFinished;
		
		Refresh ();
	}
	
	void InitComponents () {
		if (_screen == null) {
			_screen = GetComponent <Screen> ();
			
			if (_screen != null) {
				_screen.sigShow += OnScreenShow;
			}
		}
	}
	
	void OnScreenShow (Screen screen, ScreenTransition transition) {
		SetState (RecipeTweakScreenState.PopBubbles);
	}

	void OnFinished () {
		ScreenManager.Instance.Pop ();
		RecipeBoostScreen.Instance.Show ();
	}
	
	/// <summary>
	/// Only PopBubbles is ever set here, so after the first show the equality check makes later
	/// shows skip Refresh.
	/// </summary>
	void SetState (RecipeTweakScreenState state) {
		if (_state != state) {
			_state = state;
			
			Refresh ();
		}
	}
	
	void Refresh () {
		if (_bubblesPanel != null) {
			_bubblesPanel.SetActive (_state == RecipeTweakScreenState.PopBubbles);
		}
	}
	
	public void OnTweakConsumed (RecipeTweak tweak) {
		if (_state == RecipeTweakScreenState.PopBubbles) {
			// Requires exactly 0 points, checked only after a consumption while in PopBubbles.
			if (ResearchManager.Instance.AvailableTierPoints.Value == 0) {
				_finishedDelay.Start ();
			}
		}
	}
}
