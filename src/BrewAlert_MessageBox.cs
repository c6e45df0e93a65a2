/*
 * Alert that, when activated, hides itself and shows its configured title and message in a message
 * box with an OK action; timing out does nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class BrewAlert_MessageBox : BrewAlert
{
	[SerializeField] string _messageBoxTitle = null, _messageBoxMessage = null;

	public string MessageBoxTitle { get { return _messageBoxTitle; } set { _messageBoxTitle = value; } }
	public string MessageBoxMessage { get { return _messageBoxMessage; } set { _messageBoxMessage = value; } }

	public override void Activate()
	{
		Hide();
		MessageBoxManager.Instance.ShowMessageBox(_messageBoxTitle, _messageBoxMessage, MessageBoxManager.OkAction);
	}

	public override void Timeout ()
	{
	}
}
