using System;
using UnityEngine;

/// <summary>
/// Random in-game pop-up; _randomProbablity is its weight in the random pick, ticked from
/// JallaDexManager's update start.
/// </summary>
[Serializable]
public abstract class BrewAlert : AlertPrefab
{
	[SerializeField] protected bool _allowMultiple = false;
	[SerializeField] protected int _randomProbablity = 1;
	[SerializeField] protected float _defaultDuration = 5f;

	public int RandomProbablity { get { return _randomProbablity; } }
	public float DefaultDuration { get { return _defaultDuration; } }
	public bool AllowMultiple { get{ return _allowMultiple; } }

	protected override void StartTick()
	{
		JallaDexManager.sigUpdateBegin += Tick;
	}

	protected override void StopTick()
	{
		JallaDexManager.sigUpdateBegin -= Tick;
	}

	public abstract void Activate();

	public virtual bool IsValid()
	{
		return true;
	}

	public abstract void Timeout();
}
