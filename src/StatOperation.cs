/*
 * Click handler that changes a stat by a configured amount through StatsManager. A zero amount
 * instead resets the lifetime instance to its default.
 */
using UnityEngine;

public class StatOperation : OnClickHandler
{
	[SerializeField] string _statId;
	[SerializeField] float _value;

	protected override void OnClick()
	{
		if (_value == 0)
		{
			StatInstance stat = StatsManager.Instance.GetStatInstance(StatScope.Lifetime, _statId);
			if (stat != null)
				stat.Reset();
			
		}
		else
		{
			StatsManager.UpdateStat(_statId, _value);
		}
	}
}
