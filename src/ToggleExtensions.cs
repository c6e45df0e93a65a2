using System.Collections.Generic;
using UnityEngine.UI;

public static class ToggleExtensions
{
	/// <summary>
	/// Turns on the toggle at index among the group's active child toggles and the others off,
	/// raising their change events.
	/// </summary>
	public static void SetActive(this ToggleGroup group, int index)
	{
		var toggles = new List<Toggle>();
		group.GetComponentsInChildren<Toggle>(toggles);
		if (index >= 0 && index < toggles.Count)
		{
			toggles[index].isOn = true;
		}
		for (int i = 0; i < toggles.Count; i++)
		{
			if (i != index)
			{
				toggles[i].isOn = false;
			}
		}
	}
	// ------------------------------------------------------
	// Sets the value without raising onValueChanged.
	public static void SetIsOn(this Toggle toggle, bool value)
	{
		toggle.SetIsOnWithoutNotify(value);
	}
}
