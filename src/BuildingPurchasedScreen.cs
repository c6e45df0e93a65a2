/*
 * The purchase ceremony screen. ShowCeremonyScreen stores the old and new buildings as Transient
 * objects and pushes the screen, and on show the stat label counts up from the old building's
 * value to the new one through an iTween value tween. Each tween step converts the value into the
 * new building's display unit, writes it and plays a counting sound no more often than
 * _sfxMinDelay allows. Tick counts that sound timer down only while the screen is shown. Showing
 * hides the main panel and turns off the town camera blur; hiding reverses both.
 */
using UnityEngine;

public class BuildingPurchasedScreen : SingletonBehaviour<BuildingPurchasedScreen> 
{
	[SerializeField] private float _valueChangeTime = 2.0f;
	[SerializeField] private float _valueChangeDelay = 1.0f;
	[SerializeField] private MarkupText _statValueLabel;
	[SerializeField] private MarkupText _statUnitLabel;
	[SerializeField] private SFXPreset _sfxNumberIncreased;
	[SerializeField] private float _sfxMinDelay = 0.1f;

	private Screen _screen;

	private Building _oldBuilding;
	private Building _newBuilding;

	/// <summary>
	/// Starts above zero, so the first counting sound waits until Tick has counted the timer down.
	/// </summary>
	private float _sfxTimer = 0.1f;
	
	protected override void Awake()
	{
		base.Awake();

		_screen = GetComponentInParent<Screen>();

		_screen.sigShow += OnScreenShow;
		_screen.sigHide += OnScreenHide;
	}

	private void Tick(float deltaTime)
	{
		if(_sfxTimer > 0.0f)
		{
			_sfxTimer -= deltaTime;
		}
	}

	private void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		AppManager.sigTick += Tick;

		_oldBuilding = Transient.GetObject<Building>("OLD_BUILDING");
		_newBuilding = Transient.GetObject<Building>("NEW_BUILDING");

		if(_statValueLabel != null)
		{
			float startValue = _oldBuilding != null ? _oldBuilding.GetCurrentValue() : 0;
			UpdateValue(startValue);
			// Any tween still running on this object is stopped first, so showing the screen again
			// does not run two count-ups against one label.
			iTween.Stop(this.gameObject);
			// iTween calls UpdateValue by name on this GameObject for each step, after
			// _valueChangeDelay seconds and for _valueChangeTime seconds with cubic ease-out.
			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", startValue,
				"to", _newBuilding.GetCurrentValue(),
				"time", _valueChangeTime,
				"delay", _valueChangeDelay,
				"onupdate", "UpdateValue",
				"easetype", "easeOutCubic"));
		}

		MainScreen.Instance.HideMainPanel();

		if(TownController.Instance != null)
		{
			TownController.Instance.ToggleCameraBlur(false);
		}
	}



	private void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		AppManager.sigTick -= Tick;

		MainScreen.Instance.ShowMainPanel();

		if(TownController.Instance != null)
		{
			TownController.Instance.ToggleCameraBlur(true);
		}
	}

	public void UpdateValue(float value)
	{
		BuildingTypeInfo buildingTypeInfo = BuildingManager.Instance.GetBuildingTypeInfo(_newBuilding.Type);
		StatUnit unit = StatsManager.Instance.GetUnit(buildingTypeInfo.ValueUnit);
		// The raw value is shifted and then scaled into display units; for example, with Offset 0
		// and Scale 100 a value of 1.5 becomes 150.
		value = (value + unit.Offset) * unit.Scale;

		string strValue = StatsManager.FormatUnitValue("UNIT_NULL", value);
		if(_statValueLabel.Text != strValue)
		{
			// With _sfxMinDelay at 0.1 s, this allows at most about ten counting sounds per second
			// however fast the digits change.
			if(_sfxTimer <= 0)
			{
				SFXManager.PlaySFX(_sfxNumberIncreased);
				_sfxTimer = _sfxMinDelay;
			}
			_statValueLabel.SetText(strValue);
		}

		if(_statUnitLabel != null)
		{
			strValue = unit.GetLocalisedUnit(value);
			_statUnitLabel.SetText(strValue);
		}
	}

	public void ShowCeremonyScreen(Building prevBuilding, Building newBuilding)
	{
		// The buildings travel through Transient so that OnScreenShow can read them once the
		// ScreenManager shows this screen.
		Transient.SetObject("OLD_BUILDING", prevBuilding);
		Transient.SetObject("NEW_BUILDING", newBuilding);
		ScreenManager.Instance.Push(_screen);
	}
}
