/*
 * A UI row bound to one ChallengeItem that shows its description, the amount still needed and a
 * completed marker. It subscribes to the item's four signals only while enabled, and each signal
 * redraws the row through Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeItemListItem : MonoBehaviour, IListItem {

	private ChallengeItem	_challengeItem;

	[SerializeField]
	private MarkupText		_descLabel;

	[SerializeField]
	private MarkupText		_progressLabel;

	[SerializeField]
	private GameObject		_completedObject;


	//------------------------------------------------------------------------
	public ChallengeItem ChallengeItem {
		get { return _challengeItem; }
	}

	private void OnEnable() {
		ConnectCallbacks();
		Refresh();
	}

	private void OnDisable() {
		DisconnectCallbacks();
	}

	private void ConnectCallbacks() {
		if (_challengeItem == null) {
			return;
		}

		_challengeItem.sigActiveChanged += OnActiveChanged;
		_challengeItem.sigCompletedChanged += OnCompletedChanged;
		_challengeItem.sigTargetChanged += OnTargetChanged;
		_challengeItem.sigValueChanged += OnValueChanged;
	}

	private void DisconnectCallbacks() {
		if (_challengeItem == null) {
			return;
		}

		_challengeItem.sigActiveChanged -= OnActiveChanged;
		_challengeItem.sigCompletedChanged -= OnCompletedChanged;
		_challengeItem.sigTargetChanged -= OnTargetChanged;
		_challengeItem.sigValueChanged -= OnValueChanged;
	}


	//------------------------------------------------------------------------
	public void SetChallengeItem(ChallengeItem challengeItem) {
		if (_challengeItem != challengeItem) {
			// Callbacks are attached only while the row is enabled, so they are swapped only then;
			// a disabled row picks up its new item in OnEnable.
			if (isActiveAndEnabled) {
				DisconnectCallbacks();
			}

			_challengeItem = challengeItem;

			if (isActiveAndEnabled) {
				ConnectCallbacks();
			}

			Refresh();
		}
	}


	//------------------------------------------------------------------------
	public void Clear() {
		// Unbinds the row; Refresh returns early on null, so the labels keep their last text.
		SetChallengeItem(null);
	}


	private void OnTargetChanged(ChallengeItem challengeItem, double target) {
		Refresh();
	}

	private void OnValueChanged(ChallengeItem challengeItem, double value) {
		Refresh();
	}


	private void OnActiveChanged(ChallengeItem challengeItem, bool active) {
		Refresh();
	}

	private void OnCompletedChanged(ChallengeItem challengeItem, bool completed) {
		Refresh();
	}

	//------------------------------------------------------------------------
	public void Refresh() {
		if (_challengeItem == null) {
			return;
		}

		if (_descLabel != null) {
			string statId = _challengeItem.StatId;
			// The stat id is used both to format the target value and as the localization key.
			string targetStr = StatsManager.FormatStatValue(statId, _challengeItem.Target);
			var desc = LocalizationManager.LocalizeFormat(statId, targetStr);
			_descLabel.SetText(desc);
		}

		if (_progressLabel != null) {
			// Progress text appears only for an item that is running and not yet complete.
			bool showProgress = _challengeItem.Active && !_challengeItem.Completed;
			_progressLabel.gameObject.SetActive(showProgress);

			if (showProgress) {
				// For example, target 10 with value 4 shows 6. The Max clamp keeps the result from
				// going negative when the value passes the target.
				double remaining = System.Math.Max(0, _challengeItem.Target - _challengeItem.Value);
				var remainingText = LocalizationManager.LocalizeFormat("MENU_X_TO_GO", remaining);
				_progressLabel.SetText(remainingText);
			}
		}

		if (_completedObject != null) {
			_completedObject.SetActive(_challengeItem.Completed);
		}
	}
}
