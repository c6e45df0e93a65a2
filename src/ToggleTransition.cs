/*
 * Sets a graphic's color to _onCol or _offCol whenever the toggle changes. When none are assigned,
 * it falls back to the Toggle and Graphic components on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleTransition : MonoBehaviour {
	[SerializeField]
	private Toggle			_toggle;
	[SerializeField]
	private Graphic			_graphic;

	[SerializeField]
	private Color			_onCol = Color.white;
	[SerializeField]
	private Color			_offCol = Color.gray;

	#region Unity:

	void Awake()
	{
		InitComponents();
	}

	#endregion

	private void InitComponents()
	{
		if(_toggle == null)
		{
			_toggle = GetComponent<Toggle>();
		}

		if(_toggle != null)
		{
			_toggle.onValueChanged.AddListener(OnToggleChanged);
		}

		if(_graphic == null)
		{
			_graphic = GetComponent<Graphic>();
		}
	}

	// listeners --------------------------------------------------

	void OnToggleChanged( bool isOn )
	{
		if(_graphic != null)
		{
			_graphic.color = (isOn)?(_onCol):(_offCol);
		}
	}
}
