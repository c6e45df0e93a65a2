using UnityEngine.UI;

public static partial class ToggleExtensions
{
	/// <summary>
	/// Sets the toggle without raising its onValueChanged.
	/// </summary>
	public static void SetIsOn(this Toggle toggle, bool isOn) {
		toggle.SetIsOnWithoutNotify(isOn);
	}
}
