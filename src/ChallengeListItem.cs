/*
 * A UI row for one challenge that shows its name, its item list and objects that switch on by
 * state. It can bind itself to the challenge stored in the transient store under _transientId, and
 * it re-binds whenever that entry changes. It redraws on the challenge's sigStateChanged, and its
 * Cancel and Stop methods pass through to the challenge.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeListItem : MonoBehaviour, IListItem {

	private Challenge			_challenge;
	
	[SerializeField]
	private string				_transientId;

	[SerializeField]
	private MarkupText			_nameLabel;

	[SerializeField]
	private ChallengeItemList	_challengeItemList;

	[SerializeField]
	private GameObject			_noProgressObject;

	[SerializeField]
	private GameObject			_inProgressObject;

	[SerializeField]
	private GameObject			_notInProgressObject;

	[SerializeField]
	private GameObject			_completedObject;


	//------------------------------------------------------------------------
	public Challenge Challenge {
		get { return _challenge; }
	}


	//------------------------------------------------------------------------
	private void OnEnable() {
		if (!string.IsNullOrEmpty(_transientId)) {
			// Registering and then applying the entry right away shows the current transient
			// challenge as soon as the row is enabled.
			Transient.AddChangedCallback(_transientId, OnTransientChanged);
			OnTransientChanged(_transientId);
		}

		ConnectCallbacks();
		Refresh();
	}

	private void OnDisable() {
		DisconnectCallbacks();

		if (!string.IsNullOrEmpty(_transientId)) {
			Transient.RemoveChangedCallback(_transientId, OnTransientChanged);
		}
	}

	private void OnTransientChanged(string id) {
		// Entries that are not objects leave the current binding unchanged.
		if (Transient.GetType(_transientId) == TransientType.Object) {
			Challenge challenge = Transient.GetObject<Challenge>(_transientId);
			SetChallenge(challenge);
		}
	}


	private void ConnectCallbacks() {
		if (_challenge == null) {
			return;
		}

		// Removing before adding keeps a single subscription. OnEnable can connect twice: first
		// through OnTransientChanged, then directly.
		_challenge.sigStateChanged -= OnChallengeStateChanged;
		_challenge.sigStateChanged += OnChallengeStateChanged;
	}

	private void DisconnectCallbacks() {
		if (_challenge == null) {
			return;
		}

		_challenge.sigStateChanged -= OnChallengeStateChanged;
	}


	//------------------------------------------------------------------------
	public void SetChallenge(Challenge challenge) {
		// Unlike the item row, this subscribes even while disabled, and the remove-then-add in
		// ConnectCallbacks prevents duplicate handlers.
		if (_challenge != challenge) {
			DisconnectCallbacks();
			_challenge = challenge;
			ConnectCallbacks();

			Refresh();
		}
	}


	//------------------------------------------------------------------------
	public void Clear() {
		SetChallenge(null);
	}


	private void OnChallengeStateChanged(Challenge challenge, ChallengeState state) {
		Refresh();
	}


	//------------------------------------------------------------------------
	public void Refresh() {
		if (_challenge == null) {
			return;
		}

		if (_nameLabel != null) {
			_nameLabel.SetLocalizedId(_challenge.Id);
		}

		if (_challengeItemList != null) {
			// The nested list rebuilds only when the challenge differs, so state refreshes do not
			// respawn item rows.
			_challengeItemList.SetChallenge(_challenge);
		}

		// None shows the no-progress and not-in-progress objects, InProgress shows only
		// in-progress, and Complete shows not-in-progress and completed.
		if (_noProgressObject != null) {
			_noProgressObject.SetActive(_challenge.State == ChallengeState.None);
		}

		if (_inProgressObject != null) {
			_inProgressObject.SetActive(_challenge.State == ChallengeState.InProgress);
		}

		if (_notInProgressObject != null) {
			_notInProgressObject.SetActive(_challenge.State != ChallengeState.InProgress);
		}

		if (_completedObject != null) {
			_completedObject.SetActive(_challenge.State == ChallengeState.Complete);
		}
	}

	//------------------------------------------------------------------------
	public void CancelChallenge() {
		if (_challenge != null) {
			_challenge.Cancel();
		}
	}

	public void StopChallenge() {
		if (_challenge != null) {
			_challenge.Stop();
		}
	}
}
