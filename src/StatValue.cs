/*
 * A lightweight handle to a stat by id, convertible from a string. It resolves the session and
 * lifetime StatInstance through StatsManager under ids prefixed with "SESSION." and "LIFETIME.",
 * and caches them. With an empty id or no instance found, reads return 0 and writes, takes and
 * callback changes do nothing. Update skips the caches and forwards the bare id to
 * StatsManager.UpdateStat.
 */
using UnityEngine;

[System.Serializable]
public class StatValue
{
	[SerializeField] protected string _id;

	StatInstance _sessionInstance;
	StatInstance _lifetimeInstance;

	bool _callbackLinked;

	public StatValue(string id)
	{
		_id = id;
	}

	public string Id { get { return (_id); } set { SetId(value); } }
	public double SessionValue { get { return GetValue(StatScope.Session); } set { SetValue(StatScope.Session, value); } }
	public double LifetimeValue { get { return GetValue(StatScope.Lifetime); } set { SetValue(StatScope.Lifetime, value); } }

	public static implicit operator StatValue(string id)
	{
		return new StatValue(id);
	}

	void SetId(string id)
	{
		// Changing the id drops any cached instances, so they are looked up again for the new stat.
		if (_id != id)
		{
			_id = id;
			_sessionInstance = null;
			_lifetimeInstance = null;
		}
	}

	public StatInstance GetStatInstance(StatScope scope)
	{
		StatInstance instance = null;

		if (!string.IsNullOrEmpty(_id))
		{
			if (scope == StatScope.Session)
			{
				// Only a found instance is cached, so a missing one is looked up again on the next
				// call.
				if (_sessionInstance == null)
				{
					_sessionInstance = StatsManager.Instance.GetStatInstanceById("SESSION." + _id);
				}
				instance = _sessionInstance;
			}
			else if (scope == StatScope.Lifetime)
			{
				if (_lifetimeInstance == null)
				{
					_lifetimeInstance = StatsManager.Instance.GetStatInstanceById("LIFETIME." + _id);
				}
				instance = _lifetimeInstance;
			}
		}
		return (instance);
	}

	public double GetValue(StatScope scope)
	{
		double value = 0;
		var instance = GetStatInstance(scope);
		if (instance != null)
		{
			value = instance.Value;
		}
		return (value);
	}

	public void SetValue(StatScope scope, double value)
	{
		var instance = GetStatInstance(scope);
		if (instance != null)
		{
			instance.SetValue(value);
		}
	}

	public void Update(double value)
	{
		StatsManager.UpdateStat(_id, value);
	}

	public bool TryTake(StatScope scope, double delta)
	{
		bool success = false;
		var instance = GetStatInstance(scope);
		if (instance != null)
		{
			success = instance.TryTake(delta);
		}
		return success;
	}

	public void AddChangedCallback(StatScope scope, System.Action<StatInstance, double> callback, bool callImmediately)
	{
		var instance = GetStatInstance(scope);
		if (instance != null)
		{
			instance.sigOnChanged += callback;
			if (callImmediately)
			{
				// The immediate call passes Value, so an unset instance reports 0.
				callback.Invoke(instance, instance.Value);
			}
		}
	}

	public void RemoveChangedCallback(StatScope scope, System.Action<StatInstance, double> callback)
	{
		var instance = GetStatInstance(scope);
		if (instance != null)
		{
			// Removal resolves the instance from the current id, so it must happen before the id
			// changes to reach the instance the callback was added to.
			instance.sigOnChanged -= callback;
		}
	}
}
