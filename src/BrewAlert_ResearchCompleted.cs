/*
 * Alert that, when activated, hides itself and shows a fixed message box; timing out does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BrewAlert_ResearchCompleted : BrewAlert
{
	Brewhouse _brewHouse = null;

	public override void Activate()
	{
		Hide();
	
		MessageBoxManager.Instance.ShowMessageBox("YO RESEARCH FINISHED", "RESEARCH FINIHSED FOR A BEER", MessageBoxManager.OkAction);
	}

	public override void Timeout ()
	{
	}
}
