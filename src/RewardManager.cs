/*
 * Loads the reward table from a CSV asset, keeps running reward timers as pooled RewardInstance
 * objects and persists them through PrefsManager. Start builds the pool, parses rewards, then
 * restores saved instances. Only when nothing was restored does it start every reward flagged
 * ActivateOnStartup and save at once. Each instance's sigCollected goes to
 * OnRewardInstanceCollected, which raises sigRewardCollected. It then either moves the instance to
 * the reward named by NextReward and restarts it, or destroys and returns it, and saves the active
 * list after each collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardManager : SingletonBehaviour<RewardManager>
{
    [SerializeField] private TextAsset _csvRewards;
    [SerializeField] private List<Reward> _rewards = new List<Reward>();    

	public Action<Reward> sigRewardCollected;	
    
	private Pool<RewardInstance> _instancePool;
    
    private void Start()
    {
		_instancePool = new Pool<RewardInstance>(true);
		// The pool's clear hook calls Clear, which nulls every sig handler, including the one
		// StartRewardInstance attaches.
		_instancePool.ClearFunc = (RewardInstance item) => { item.Clear(); };

		LoadRewards();
		LoadFromPrefs();

		// A nonzero active count means saved timers were restored, so startup rewards are not
		// started a second time.
		if(_instancePool.Active.Count == 0)
		{
			for(int i=0; i<_rewards.Count; i++)
			{
				Reward reward = _rewards[i];
				if(reward.ActivateOnStartup)
				{
					StartRewardInstance(reward, DateTime.Now);
				}
			}
			
			if(_instancePool.Active.Count > 0)
			{
				SaveToPrefs();
			}
		}
    }        
        
        
    // INIT ///////////////////////////////////////////////////////

	private void LoadRewards()
	{
		if(_csvRewards == null)
			return;

		var rewardDataList = new List<Dictionary<string,string>>();
		CSVTools.ParseCSV(_csvRewards.text, rewardDataList);

		for(int i=0; i<rewardDataList.Count; i++)
		{
			Reward reward = new Reward(rewardDataList[i]);
			// CSV rewards are appended after any rewards set in the inspector, and GetReward
			// returns the first one with a matching id.
			_rewards.Add(reward);
		}
	}


	private RewardInstance StartRewardInstance(Reward reward, DateTime time)
	{
		// Take supplies a pooled instance. SetReward and then SetStartTime each raise their change
		// event only if the value differs.
		RewardInstance rewardInstance = _instancePool.Take();
		rewardInstance.SetReward(reward);
		rewardInstance.SetStartTime(time);

		rewardInstance.sigCollected += OnRewardInstanceCollected;

		return rewardInstance;
	}

	public void Log()
	{
		Debug.Log("Active Timed Rewards (" + _instancePool.Active.Count + " items):");
		for(int i=0; i<_instancePool.Active.Count; i++)
		{
			RewardInstance rewardInstance = _instancePool.Active[i];
			Debug.Log("\tid=" + rewardInstance.Reward.Id);		
			Debug.Log("\tstartTime=" + rewardInstance.StartTime);
		}
	}
        
	public void LoadFromPrefs()
	{	
		int rewardCount = PrefsManager.GetSecuredInt("REWARD_COUNT", 0);
		for(int i=0; i<rewardCount; i++)
		{
			// Slots are numbered from one. With REWARD_COUNT 2 the keys read are REWARD_1_ID,
			// REWARD_1_START, REWARD_2_ID and REWARD_2_START.
			string prefix = "REWARD_" + (i+1) + "_";
			string id = PrefsManager.GetString(prefix + "ID", string.Empty);
			string startTimeStr = PrefsManager.GetString(prefix + "START", string.Empty);
			if(string.IsNullOrEmpty(id) == false)
			{
				Reward reward = GetReward(id);
				DateTime startTime;
				// An unknown id or an unparseable start string skips that slot; only GetReward
				// logs an error.
				if(reward != null && DateTime.TryParse(startTimeStr, out startTime))
				{
					StartRewardInstance(reward, startTime);
				}
			}
		}
	}
        
	public void SaveToPrefs()
	{
		// The count is rewritten on each save. Slots above the new count keep their old values but
		// are never read, because loading stops at the count.
		PrefsManager.SetSecuredInt("REWARD_COUNT", _instancePool.Active.Count);

		for(int i=0; i<_instancePool.Active.Count; i++)
		{
			RewardInstance rewardInstance = _instancePool.Active[i];
			string prefix = "REWARD_" + (i+1) + "_";
			PrefsManager.SetString(prefix + "ID", rewardInstance.Reward.Id);
			// Written in the current culture's default DateTime format, which LoadFromPrefs reads
			// back with DateTime.TryParse.
			PrefsManager.SetString(prefix + "START", rewardInstance.StartTime.ToString());
		}
	}
		
        
    // PUBLIC ///////////////////////////////////////////////////////
        
	public Reward GetReward(string id)
	{
		for(int i=0; i<_rewards.Count; i++)
		{
			if(_rewards[i].Id == id)
			{
				return _rewards[i];
			}
		}
		
		Debug.LogError("Unabel to find reward with id=" + id);
		return null;
	}
		
	public RewardInstance GetRewardInstance(string id)
	{
		for(int i=0; i<_instancePool.Active.Count; i++)
		{
			if(_instancePool.Active[i].Reward.Id == id)
			{
				return _instancePool.Active[i];
			}
		}
		
		return null;
	}
        
	private void OnRewardInstanceCollected(RewardInstance rewardInstance)
	{
		Debug.Log("RewardManager COLLECTED " + rewardInstance.Reward.Id);
		Reward reward = rewardInstance.Reward;
		if(sigRewardCollected != null)
		{
			sigRewardCollected(reward);
		}

		// A blank NextReward ends the chain without calling GetReward, so no error is logged for
		// it.
		Reward nextReward = string.IsNullOrEmpty(reward.NextReward) ? null : GetReward(reward.NextReward);
		if(nextReward != null)
		{
			// Continue to next reward
			rewardInstance.SetReward(nextReward);
			// Start sets the start time to now, so the next reward's timer runs from the moment of
			// collection.
			rewardInstance.Start();
		}
		else
		{
			// Return to pool, also when the next id is unknown
			rewardInstance.OnDestroy();
			_instancePool.Return(rewardInstance);
		}
		
		SaveToPrefs();
	}    			    
}
