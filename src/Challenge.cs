/*
 * Represents one challenge as a set of stat targets built from a CSV row, with a state of None,
 * InProgress or Complete. Each item reports its completion changes back to the challenge, and once
 * all items are complete the state moves to Complete. All state changes go through SetState, which
 * raises sigStateChanged only when the value actually differs. Unity serialization stores _state
 * and _items but not _id, so the id must come from the constructor. OnAfterDeserialize replays the
 * restored state so listeners hear about it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

[System.Serializable]
public class Challenge : ISerializationCallbackReceiver {

	private string				_id;

	[SerializeField]
	private ChallengeState		_state;

	[SerializeField]
	private List<ChallengeItem>	_items = new List<ChallengeItem>();

	public System.Action<Challenge, ChallengeState>	sigStateChanged;

	public System.Action<Challenge, int>			sigLevelChanged;

	//------------------------------------------------------------------------
	public Challenge(Dictionary<string, string> row) {
		// The row must contain "id", "item_stats" and "item_targets"; a missing key throws
		// KeyNotFoundException.
		_id = row["id"];

		CreateItems(row);
	}


	public string Id {
		get { return _id; }
	}

	public List<ChallengeItem> Items {
		get { return _items; }
	}

	public ChallengeState State {
		get { return _state; }
	}

	
	private void CreateItems(Dictionary<string, string> row) {
		// Stat ids and targets are newline-separated and paired by index, so "a\nb" with "10\n2.5"
		// yields a→10 and b→2.5. If there are fewer targets than stat ids, an
		// IndexOutOfRangeException is thrown. InvariantCulture makes "2.5" parse the same on every
		// locale.
		string[] statIds = row["item_stats"].Split('\n');
		string[] targets = row["item_targets"].Split('\n');

		for (int i = 0; i < statIds.Length; ++i) {
			string statId = statIds[i];
			double target = double.Parse(targets[i], CultureInfo.InvariantCulture);

			ChallengeItem item = new ChallengeItem(statId, target);
			item.sigCompletedChanged += OnItemCompletedChanged;
			_items.Add(item);
		}
	}


	//------------------------------------------------------------------------
	//
	// ISerializationCallbackReceiver Methods
	//
	//------------------------------------------------------------------------

	/// <summary>
	/// Callback that occurs before object is serialized 
	/// </summary>
	public void OnBeforeSerialize() {
	}

	/// <summary>
	/// Callback that occurs after object is deserialized
	/// </summary>
	public void OnAfterDeserialize() {
		// Resetting to None first makes SetState see a change, so a restored InProgress or
		// Complete state fires sigStateChanged.
		ChallengeState state = _state;
		_state = ChallengeState.None;
		SetState(state);
	}


	//------------------------------------------------------------------------
	public void Reset() {
		SetState(ChallengeState.None);

		for (int i = 0; i < _items.Count; ++i) {
			_items[i].Reset();
		}
	}

	/// <summary>
	/// With no items this returns true, so an empty challenge completes as soon as Start calls
	/// CheckForCompletion.
	/// </summary>
	private bool AllItemsCompleted() {
		bool result = true;

		for (int i = 0; i < _items.Count; ++i) {
			if (_items[i].Completed == false) {
				result = false;
				break;
			}
		}

		return result;
	}


	private void OnItemCompletedChanged(ChallengeItem item, bool completed) {
		CheckForCompletion();
	}

	private void CheckForCompletion() {
		if (AllItemsCompleted()) {
			SetState(ChallengeState.Complete);
		}
	}


	private void SetState(ChallengeState state) {
		if (_state != state) {
			_state = state;

			if (sigStateChanged != null) {
				sigStateChanged(this, _state);
			}
		}
	}

	//------------------------------------------------------------------------
	public void Start() {
		// A challenge that is not in None only logs an error here; Start still goes on and
		// restarts it.
		Debug.LogWarningFormat("STARTING CHALLENGE {0}", _id);

		if (_state != ChallengeState.None) {
			Debug.LogErrorFormat("Challenge.Start - Error state of {0} is {1}", _id, _state);
		}

		// The state is set to InProgress before the items start, so an item whose target is
		// already met (such as target 0 against value 0) can push the challenge to Complete during
		// the loop.
		SetState(ChallengeState.InProgress);

		for (int i = 0; i < _items.Count; ++i) {
			_items[i].Start();
		}

		// This catches challenges whose items raised no completion change during Start, such as a
		// challenge with no items.
		CheckForCompletion();
	}

	//------------------------------------------------------------------------
	public void Cancel() {
		// Does the same as Stop but without the log messages or the check that the challenge was
		// running.
		SetState(ChallengeState.None);

		for (int i = 0; i < _items.Count; ++i) {
			_items[i].Stop();
		}
	}

	//------------------------------------------------------------------------
	public void Stop() {
		Debug.LogWarningFormat("STOPPING CHALLENGE {0}", _id);

		if (_state == ChallengeState.None) {
			Debug.LogErrorFormat("Challenge.Stop - Error state of {0} is {1}", _id, _state);
		}

		SetState(ChallengeState.None);

		for (int i = 0; i < _items.Count; ++i) {
			_items[i].Stop();
		}
	}
}
