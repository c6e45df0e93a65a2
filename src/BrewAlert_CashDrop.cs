/*
 * Alert that, when activated, hides itself, grants a random cash amount through StatsManager and
 * shows that amount in a message box.
 */
using System;
using UnityEngine;

[Serializable]
public class BrewAlert_CashDrop : BrewAlert
{
	[SerializeField] string _messageBoxTitle = null, _messageBoxMessage = null;
	[SerializeField] int _minCash = 10, _maxCash = 100;

	public string MessageBoxTitle { get { return _messageBoxTitle; } set { _messageBoxTitle = value; } }
	public string MessageBoxMessage { get { return _messageBoxMessage; } set { _messageBoxMessage = value; } }

	public override void Activate()
	{
		Hide();

		int cash = UnityEngine.Random.Range(_minCash, _maxCash);
		// Rounds down to a multiple of _minCash, so a roll of 57 becomes 50. Because the int upper
		// bound is excluded, the defaults yield 10 to 90.
		cash = (cash / _minCash) * _minCash;

		string val = StatsManager.FormatUnitValue("UNIT_CASH", cash);
		MessageBoxManager.Instance.ShowMessageBox(_messageBoxTitle, "Something cool happened and you got\n" + val, MessageBoxManager.OkAction);

		StatsManager.UpdateStat("STAT_CASH", cash);
	}

	public override void Timeout ()
	{
	}
}
