/*
 * Holds the live value of one stat under an id made from a prefix plus the stat id. Updates merge
 * according to the stat's type: they sum, keep the minimum or maximum, or replace. Until a value
 * is set, Value reads 0 while the field holds the type's default. With serialization on, it
 * listens to the secured preference of the same id and reconciles it: a better saved value is
 * adopted, otherwise the current value is written back. Load and Save move the value through a
 * PersistedState, and each change goes out through sigOnChanged.
 */
using System;
using UnityEngine;

[Serializable]
public class StatInstance
{
	[SerializeField] string _statId;
	Stat _stat;

	[SerializeField] bool _hasBeenSet;

	[SerializeField] double _value;
	[SerializeField] bool _userFacing;
	[SerializeField] bool _serialize;
	[SerializeField] string _prefix;
	[SerializeField] string _id;

	public System.Action<StatInstance, double> sigOnChanged;
	public System.Action<StatInstance> sigOnSerialized;

	public string StatId { get { return (_statId); } set { SetStat(value); } }
	public Stat Stat { get { return (_stat); } }
	public bool HasBeenSet { get { return (_hasBeenSet); } }
	/// <summary>
	/// An unset Min stat stores double.MaxValue but reads 0 here.
	/// </summary>
	public double Value { get { return (_hasBeenSet ? _value : 0); } }
	public bool IsUserFacing { get { return (_userFacing); } set { _userFacing = value; } }
	public bool Serialize { get { return (_serialize); } set { SetSerialize(value); } }
	public string Prefix { get { return (_prefix); } set { SetPrefix(value); } }
	public string Id { get { return (_id); } }
	public Stat.Type StatType{ get { return _stat.StatType; } }

	void OnPrefValueChanged(string id)
	{
		var savedVal = PrefsManager.GetSecuredDouble(_id, 0);

		bool success = true;
		// Example: a Max stat at 10 with a saved 12 adopts 12, but with a saved 8 it writes 10
		// back. A Value stat always adopts the saved value.
		if (_stat.StatType == Stat.Type.Max || _stat.StatType == Stat.Type.Incremental)
		{
			success = savedVal > _value;
		}
		else if (_stat.StatType == Stat.Type.Min)
		{
			success = savedVal < _value;
		}

		if (success)
		{
			SetValue(savedVal);
		}
		else
		{
			PrefsManager.SetSecuredDouble(_id, _value);
		}
	}

	public void Clear()
	{
		_statId = null;
		_stat = null;
		// _id is kept, so SetSerialize below removes the preference callback from the key it was
		// added under.
		_hasBeenSet = false;
		_value = 0;

		_prefix = null;
		SetSerialize(false);
		_userFacing = false;

		// Listeners are dropped, but sigOnSerialized remains.
		sigOnChanged = null;
	}

	public void SetStat(string statId)
	{
		if (_statId != statId)
		{
			_statId = statId;
			// The id is the prefix followed by the stat id, so prefix "P." with stat "S" gives
			// "P.S".
			_id = _prefix + _statId;
			_stat = SingletonBehaviour<StatsManager>.Instance.GetStatById(_statId);
		}
		// Runs even when the id is unchanged, putting the value back to its unset default without
		// raising sigOnChanged.
		_value = GetDefaultValue();
		_hasBeenSet = false;
	}

	void SetSerialize(bool serialize)
	{
		if (_serialize != serialize)
		{
			// Detaches from the key before the flag flips, so exactly one callback is registered
			// while serialized.
			if (_serialize)
			{
				PrefsManager.RemoveChangedCallback(_id, OnPrefValueChanged);
			}
			_serialize = serialize;
			if (_serialize)
			{
				PrefsManager.AddChangedCallback(_id, OnPrefValueChanged);
			}
		}
	}

	void SetPrefix(string prefix)
	{
		if (_prefix != prefix)
		{
			_prefix = prefix;
			_id = _prefix + _statId;
		}
	}

	public double GetDefaultValue()
	{
		double defaultVal = 0;
		if (_stat != null)
		{
			switch (_stat.StatType)
			{
				case Stat.Type.Incremental:
					defaultVal = 0;
					break;
				case Stat.Type.Min:
					// Min starts at MaxValue and Max at MinValue, so the first Math.Min or
					// Math.Max always takes the incoming value.
					defaultVal = double.MaxValue;
					break;
				case Stat.Type.Max:
					defaultVal = double.MinValue;
					break;
				case Stat.Type.Value:
					defaultVal = 0;
					break;
			}
		}
		return (defaultVal);
	}

	public void Reset()
	{
		double defaultVal = GetDefaultValue();

		_value = defaultVal;
		_hasBeenSet = false;
		// Listeners receive the raw default, for example double.MaxValue for a Min stat, even
		// though Value now reads 0.
		sigOnChanged?.Invoke(this, _value);
		if (_serialize && PrefsManager.HasKey(_id))
		{
			PrefsManager.DeleteKey(_id);
		}
	}

	public bool Update(double inValue)
	{
		bool changed = false;
		if (_stat == null)
		{
			return (changed);
		}

		double val = _value;
		// Examples: Incremental 5 plus 3 gives 8. Min at 5 with 7 stays 5. An unset Min with 7
		// becomes 7.
		switch (_stat.StatType)
		{
			case Stat.Type.Incremental:
				val += inValue;
				break;
			case Stat.Type.Min:
				val = System.Math.Min(inValue, _value);
				break;
			case Stat.Type.Max:
				val = System.Math.Max(inValue, _value);
				break;
			case Stat.Type.Value:
				val = inValue;
				break;
		}

		changed = SetValue(val);
		return changed;
	}

	public bool SetValue(double value)
	{
		bool changed = false;
		// The first set always counts as a change, even when it equals the default.
		if (!_hasBeenSet || _value != value)
		{
			_value = value;
			changed = true;
			_hasBeenSet = true;
			sigOnChanged?.Invoke(this, _value);
		}
		return (changed);
	}

	public bool TryTake(double delta)
	{
		bool success = false;
		// Example: value 10 with delta 4 becomes 6 and returns true, while delta 12 returns false
		// and leaves it unchanged.
		if (_value >= delta)
		{
			SetValue(_value - delta);
			success = true;
		}
		return (success);
	}

	public void Load(PersistedState persistedState)
	{
		// A missing key leaves the current value and its unset state untouched.
		if (persistedState.HasKey(_id))
		{
			var val = persistedState.GetDouble(_id, 0);
			SetValue(val);
			Debug.LogFormat("StatInstance.Load id={0} value={1}", _id, _value);
		}
	}

	public void Save(PersistedState persistedState)
	{
		// Unset values are not saved, so defaults such as double.MaxValue never reach the stored
		// state.
		if (!_hasBeenSet)
		{
			return;
		}

		persistedState.SetDouble(_id, _value);

		sigOnSerialized?.Invoke(this);
	}
}
