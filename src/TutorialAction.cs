/*
 * Shows the tutorial whose id is set in the inspector each time the Screen on the same GameObject
 * finishes showing, if both are present.
 */
using UnityEngine;

public class TutorialAction : MonoBehaviour {
	[SerializeField]
	private string _tutorialId;

	private Screen _screen;

	private void Awake() {
		_screen = GetComponent<Screen>();
		if (_screen != null) {
			_screen.sigShowCompleted += OnScreenShowCompleted;
		}
	}

	private void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
		if (!string.IsNullOrEmpty(_tutorialId)) {
			TutorialManager.Instance.ShowTutorialById(_tutorialId);
		}
	}
}
