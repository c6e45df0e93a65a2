/*
 * Once the main app is ready, counts down a random timer on each JallaDexManager update, 10 to 30
 * seconds with the default range. When the timer runs out, it spawns one randomly picked brew
 * alert through the AlertManager and restarts the timer. Picks come from a weighted pool of alerts
 * that pass IsValid and, unless multiples are allowed, are not already active.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrewAlertManager : SingletonBehaviour<BrewAlertManager>
{
	[SerializeField] AlertManager _alertManager = null;
	[SerializeField] List<BrewAlert> _randomAlerts = new List<BrewAlert>();
	[SerializeField] float _minTimeTillReward = 10f;
	[SerializeField] float _maxTimeTillReward = 30f;
	[SerializeField] float _rewardTimer = 0f;
	List<BrewAlert> _randomAlertScratch = new List<BrewAlert>();

	public AlertManager AlertManager { get { return _alertManager; } }

	protected override void Awake()
	{
		base.Awake();
		AppManager.sigAppMainReady += Init;
	}

	void Init()
	{
		JallaDexManager.sigUpdate += Tick;
		ResetRewardTimer();
	}

	void Tick(float deltaTime)
	{
		// A timer at or below zero stays stopped; Init sets it from the range.
		if(_rewardTimer > 0)
		{
			_rewardTimer -= deltaTime;
			if(_rewardTimer <= 0)
			{
				SpawnReward();
				ResetRewardTimer();
			}
		}
	}

	void ResetRewardTimer()
	{
		_rewardTimer = Random.Range(_minTimeTillReward, _maxTimeTillReward);
	}

	void SpawnReward()
	{
		if(_alertManager == null || !_alertManager.isActiveAndEnabled)
		{
			return;
		}

		//fill out valid alerts based on their random probability
		_randomAlertScratch.Clear();
		FillValidBrewAlerts(_randomAlertScratch);
		if(_randomAlertScratch.Count > 0)
		{
			// The int overload of Random.Range excludes its upper bound, so every index is
			// reachable.
			BrewAlert alert = _randomAlertScratch[Random.Range(0, _randomAlertScratch.Count)];
			SpawnBrewAlert(alert);
		}
	}

	void FillValidBrewAlerts(List<BrewAlert> validAlerts)
	{
		for(int i = 0; i < _randomAlerts.Count; i++)
		{
			BrewAlert alert = _randomAlerts [i];
			if(alert == null || !alert.IsValid())
			{
				continue;
			}
			if(!alert.AllowMultiple)
			{
				// Maps each active alert back to its prefab to see whether this prefab already has
				// one showing.
				AlertPrefab prefab = _alertManager.Alerts.Active.Find(x => _alertManager.Alerts.GetPrefab(x) == alert);
				if(prefab != null)
				{
					continue;
				}
			}
			
			// Adds each alert RandomProbablity times, so weights 1 and 3 give the second a 3-in-4
			// chance. A weight of 0 or less means the alert is never picked.
			for(int j = 0; j < alert.RandomProbablity; j++)
			{
				validAlerts.Add(alert);
			}
		}
	}
	public T SpawnBrewAlert<T>(T brewAlertPrefab) where T : BrewAlert
	{
		return _alertManager.CreateAlert(brewAlertPrefab, string.Empty, string.Empty, null, brewAlertPrefab.DefaultDuration);
	}

	public bool HasBrewAlert(BrewAlert prefab)
	{
		PrefabPool<AlertPrefab> pool = _alertManager.Alerts.GetPrefabPool(prefab);
		return (pool != null && pool.Active.Count > 0);
	}
}
