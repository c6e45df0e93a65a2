/*
 * Tracks one timed reward from a start time, and reports to listeners through the sig actions. It
 * raises events when the reward or start time actually changes, when the reward is collected and
 * when the owner destroys it. The owner polls Update, which calls Collect once the
 * hours-and-minutes duration has passed. Collect fires sigCollected only while no seconds remain.
 */
using System;
using UnityEngine;

[Serializable]
public class RewardInstance
{		
	private Reward _reward;
	private DateTime _startTime;

	public Action<RewardInstance> sigCollected;
	public Action<RewardInstance> sigRewardChanged;
	public Action<RewardInstance> sigStartTimeChanged;
	public Action<RewardInstance> sigDestroyed;



	// PROPERTIES ///////////////////////////////////////////////////////

	public Reward Reward
	{ 
		get { return _reward; }
		set { SetReward(value); }
	}

	public DateTime StartTime
	{ 
		get { return _startTime; }
		set { SetStartTime(value); }
	}

	/// <summary>
	/// Ready once the clamped remaining count reaches zero. A reward must be set, because
	/// GetSecondsRemaining reads it.
	/// </summary>
	public bool IsReady { get { return GetSecondsRemaining() == 0; } }		



	// PUBLIC ///////////////////////////////////////////////////////////

	public void Clear()
	{
		// Setting null can raise sigRewardChanged to the current listeners before every handler is
		// dropped, so a reused instance starts with no subscribers.
		SetReward(null);

		sigCollected = null;
		sigRewardChanged = null;
		sigStartTimeChanged = null;
		sigDestroyed = null;
	}
				
	public void OnDestroy()
	{
		if(sigDestroyed != null)
			sigDestroyed(this);
	}
				
	public void SetReward(Reward reward)
	{
		// Equal references skip both the store and the notification, so setting the same reward
		// again raises no event.
		if(_reward == reward)
			return;

		_reward = reward;

		if(sigRewardChanged != null)
			sigRewardChanged(this);
	}

	public void SetStartTime(DateTime startTime)
	{
		if(_startTime == startTime)
			return;

		_startTime = startTime;

		if(sigStartTimeChanged != null)
			sigStartTimeChanged(this);
	}

	public void Start()
	{
		SetStartTime(DateTime.Now);
	}

	public int GetSecondsRemaining()
	{
		int totalSeconds = _reward.TotalDurationSeconds;
		// Counts whole seconds elapsed, truncated toward zero. A 3600-second reward started 3599.7
		// s ago gives 3599 elapsed and 1 remaining.
		int timeSinceStarted = (int)(DateTime.Now - _startTime).TotalSeconds;
		int remainingSeconds = totalSeconds - timeSinceStarted;
		remainingSeconds = Mathf.Max(0, remainingSeconds);

		return remainingSeconds;
	}

	public void Update()
	{
		if(_reward == null)
			return;
			
		// This only decides when to try collecting. Collect still checks IsReady itself, which
		// uses TotalDurationSeconds.
		TimeSpan duration = new TimeSpan(_reward.DurationHours, _reward.DurationMinutes, 0);
		if(_startTime + duration < DateTime.Now)
		{
			Collect();
		}				
	}
				
				
	public void Collect()
	{
		Debug.Log("REWARDINSTANE COLLECT " + _reward.Id);
		Debug.Log(" IsReady " + IsReady);
		if(!IsReady)
			return;

		if(sigCollected != null)
			sigCollected(this);
	}



	// SAVE & LOAD ///////////////////////////////////////////////////////

	public void SaveToPrefs(string prefix)
	{
	}
	
	public void LoadFromPrefs(string prefix)
	{
	}
}
