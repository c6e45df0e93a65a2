/*
 * Tracks progress on one stat toward a numeric target. While the item is active, it holds a
 * StatInstance from StatsManager whose changes flow into _value through OnStatChanged. The item
 * counts as completed when _value is at least _target. Each setter raises its matching signal only
 * when the value changes, and every value change recomputes completion. Unity serialization keeps
 * only _value and _active, and SyncStatInstance rebuilds the stat link and the completed flag
 * after a load.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ChallengeItem : ISerializationCallbackReceiver {

	private string		_statId;
	private double		_target;

	[SerializeField]
	private double		_value;

	[SerializeField]
	private bool		_active;

	private bool		_completed;

	/// <summary>
	/// Non-null only while the item is active and StatsManager existed when SyncStatInstance last
	/// ran.
	/// </summary>
	private StatInstance	_statInstance;

	public System.Action<ChallengeItem, bool>	sigActiveChanged;

	public System.Action<ChallengeItem, bool>	sigCompletedChanged;

	public System.Action<ChallengeItem, double>	sigValueChanged;

	public System.Action<ChallengeItem, double>	sigTargetChanged;

	//------------------------------------------------------------------------
	public ChallengeItem(string statId, double target) {
		_statId = statId;
		_target = target;
	}

	public string StatId {
		get { return _statId; }
	}

	public double Target {
		get { return _target; }
	}

	public double Value {
		get { return _value; }
	}

	public bool Active {
		get { return _active; }
	}

	public bool Completed {
		get { return _completed; }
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
		// Re-creates the stat link from the deserialized _active and _value, and recomputes
		// _completed, which is not serialized.
		SyncStatInstance();
	}

	//------------------------------------------------------------------------
	public void Reset() {
		SetCompleted(false);
		SetActive(false);
		// Setting -1 first means SetValue(0) always counts as a change, so sigValueChanged fires
		// and completion is recomputed even when the value was already 0.
		_value = -1.0;
		SetValue(0);
		SyncStatInstance();
	}

	//------------------------------------------------------------------------
	public void Start() {
		SetCompleted(false);
		SetActive(true);
		SetValue(0);
		// SyncStatInstance also recomputes completion, which covers the case where SetValue(0)
		// changed nothing.
		SyncStatInstance();
	}

	//------------------------------------------------------------------------
	public void Stop() {
		SetCompleted(false);
		SetActive(false);
		SetValue(0);
		SyncStatInstance();
	}


	//------------------------------------------------------------------------
	private void SetActive(bool active) {
		if (_active != active) {
			_active = active;

			if (sigActiveChanged != null) {
				sigActiveChanged(this, _active);
			}
		}
	}


	//------------------------------------------------------------------------
	public void SyncStatInstance() {
		// A stat instance is created only when none exists, the stat id is set, the item is active
		// and StatsManager is present; if any of these fails, nothing is tracked.
		if (_statInstance == null && !string.IsNullOrEmpty(_statId) && _active && StatsManager.Instance != null) {
			_statInstance = StatsManager.Instance.CreateStatInstance(_statId);
			_statInstance.sigOnChanged += OnStatChanged;
		}

		// An inactive item unsubscribes and gives its stat instance back to the manager.
		if (_statInstance != null && !_active && StatsManager.Instance != null) {
			_statInstance.sigOnChanged -= OnStatChanged;
			StatsManager.Instance.DestroyStatInstance(_statInstance);
			_statInstance = null;
		}

		if (_statInstance != null) {
			// Seeds the stat with the item's stored progress, so a restored value of 7 continues
			// from 7 instead of 0.
			_statInstance.SetValue(_value);
		}

		UpdateCompletedFlag();
	}


	//------------------------------------------------------------------------
	private void OnStatChanged(StatInstance statInstance, double value) {
		SetValue(value);
	}

	//------------------------------------------------------------------------
	private void SetCompleted(bool completed) {
		if (_completed != completed) {
			_completed = completed;

			if (sigCompletedChanged != null) {
				sigCompletedChanged(this, _completed);
			}
		}
	}

	//------------------------------------------------------------------------
	private void SetValue(double value) {
		if (_value != value) {
			_value = value;

			if (sigValueChanged != null) {
				sigValueChanged(this, _value);
			}
			UpdateCompletedFlag();
		}
	}

	//------------------------------------------------------------------------
	private void UpdateCompletedFlag() {
		// Target 10 with value 9.5 gives false, and value 10 gives true; a target of 0 or less
		// counts as completed at the start value of 0.
		SetCompleted(_value >= _target);
	}


	//------------------------------------------------------------------------
	private void SetTarget(double target) {
		if (_target != target) {
			_target = target;

			if (sigTargetChanged != null) {
				sigTargetChanged(this, _target);
			}
		}
	}


	//------------------------------------------------------------------------
	public string GetDisplayText() {
		// The stat id serves as the localization key, and the formatted target is passed in as its
		// argument.
		string valueText = StatsManager.FormatStatValue(_statId, _target);
		return LocalizationManager.LocalizeFormat(_statId, valueText);
	}
}
