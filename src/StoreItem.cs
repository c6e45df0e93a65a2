/*
 * Describes one store entry built from a parsed CSV row. It holds the entry's id, which of four
 * kinds it is and the id used for each kind. It also holds a list of tag flags used to filter
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StoreItem
{
	public enum ItemType
	{
		InAppPurchase,
		RewardedAd,
		TimedReward,
		GameMode
	}

	[SerializeField] private string 		_id;


	[SerializeField] private ItemType		_type;

	[SerializeField] private string 		_inAppPurchaseId;
	[SerializeField] private string			_rewardedAdId;
	[SerializeField] private string			_timedRewardId;

	[SerializeField] private List<string> _flags = new List<string>();

	public StoreItem(Dictionary<string, string> row)
	{
		_id = row["Id"];
		// The Type cell must match an enum member name exactly, including case, or Enum.Parse
		// throws.
		_type = (ItemType)System.Enum.Parse(typeof(ItemType), row["Type"]);
		_inAppPurchaseId = row["InAppPurchase"];
		_rewardedAdId = row["RewardedAd"];
		_timedRewardId = row["TimedReward"];

		// Flags are split on commas without trimming, so "a, b" stores "a" and " b". An empty cell
		// gives one empty flag.
		string[] flags = row["Flags"].Split(',');
		for(int i=0; i<flags.Length; i++)
		{
			_flags.Add(flags[i]);
		}
	}

	// PROPERTIES ///////////////////////////////////////////////////////

	public string Id{ get { return _id; } }
	
	public ItemType Type { get { return _type; } }

	public string InAppPurchaseId { get { return _inAppPurchaseId; } }
	public string RewardedAdId { get { return _rewardedAdId; } }
	public string TimedRewardId { get { return _timedRewardId; } }

	// PUBLIC ///////////////////////////////////////////////////////

	public bool HasFlag(string flag)
	{
		return _flags.Contains(flag);
	}
}
