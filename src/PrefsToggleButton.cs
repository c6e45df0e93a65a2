/*
 * Keeps an on/off state in sync with a PrefBool, a Button or Slider on the same object, on/off
 * objects and a tint colour. Clicks, slider changes and pref changes all go through SetOn, which
 * writes the pref, redraws and fires the on or off UnityEvent only when the state actually
 * changes. _mouseDown marks a user gesture in progress: while it is set, SetOn plays a sound and
 * the slider is not snapped to 0 or 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PrefsToggleButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private PrefBool _pref;
    [SerializeField]
    private GameObject _onObject;
    [SerializeField]
    private GameObject _offObject;
    [SerializeField]
    private SFXPreset _sfxOn;
    [SerializeField]
    private SFXPreset _sfxOff;
    [SerializeField]
    private Graphic _graphic;
    [SerializeField]
    private Color _offColor = Color.red;
    [SerializeField]
    private Color _onColor = Color.green;
    [SerializeField]
    private bool _defaultValue;
	[SerializeField]
	private UnityEvent _onToggedOn;
	[SerializeField]
	private UnityEvent _onToggedOff;

	private Button _button;
	private Slider _slider;
	private bool _isOn;
	private bool _mouseDown;


	private void Awake()
	{
		InitComponents();
		if (!String.IsNullOrEmpty(_pref.Id))
		{
			_pref.SetDefaultValue(_defaultValue);
			_pref.AddChangedCallback(OnPrefValueChanged, true);
		}
		// SetOn skips an off pref (_isOn starts false), so the objects are drawn here.
		UpdateObjects();

        ScreenManager.sigEventSystemEnabledChanged += EventSystemEnabledChanged;
	}

	/// <summary>
	/// If writing the pref in SetOn calls back here, SetOn finds the state unchanged and returns,
	/// so no loop forms.
	/// </summary>
	private void OnPrefValueChanged(string id)
	{
		SetOn(_pref.Value);
	}

	private void InitComponents()
	{
		if (_button == null)
		{
			_button = GetComponent<Button>();
			if (_button != null)
			{
				_button.onClick.AddListener(OnButtonClick);
			}
		}

		if (_slider == null)
		{
			_slider = GetComponent<Slider>();
			if (_slider != null)
			{
				_slider.onValueChanged.AddListener(OnSliderValueChanged);
			}
		}
	}

	private void UpdateObjects()
	{
		if (_onObject != null)
		{
			_onObject.SetActive(_isOn);
		}

		if (_offObject != null)
		{
			_offObject.SetActive(!_isOn);
		}
		
		if (_graphic != null)
		{
			_graphic.color = _isOn ? _onColor : _offColor;
		}

		if (!_mouseDown)
		{
			UpdateSlider();
		}
	}

	private void UpdateSlider()
	{
        if (_slider != null)
        {
            _slider.normalizedValue = _isOn ? 1 : 0;
        }
	}
			
	public void OnButtonClick()
	{
		// Marking the click as a gesture makes SetOn play the sound and leave the slider alone;
		// the saved flag is then restored, and the slider snaps only if no pointer is still held.
		bool wasDown = _mouseDown;
		_mouseDown = true;
		SetOn(!_isOn);
		_mouseDown = wasDown;
		if (!_mouseDown)
		{
			UpdateSlider();
		}
	}

	private void SetOn(bool isOn)
	{
		if (_isOn != isOn)
		{
			_isOn = isOn;
			if (_mouseDown)
			{
				SFXManager.PlaySFX(_isOn ? _sfxOn : _sfxOff);
			}

            if (!String.IsNullOrEmpty(_pref.Id))
            {
			    _pref.Value = isOn;
            }
			
			UpdateObjects();
		
			if (_isOn)
			{
				_onToggedOn.Invoke();
			}
			else
			{
				_onToggedOff.Invoke();
			}
		}
	}

	private void OnSliderValueChanged(float value)
	{
		// Anything above 0.75 counts as on: 0.8 turns on, while 0.75 or 0.5 turns off.
		SetOn(value > 0.75f);
	}

    public void OnPointerDown(PointerEventData eventData)
	{
		_mouseDown = true;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		_mouseDown = false;
		// Releasing the pointer snaps the slider to 0 or 1 to match the state chosen while
		// dragging.
		UpdateSlider();
	}
	
	private void EventSystemEnabledChanged(bool enabled)
	{
		_mouseDown = false;
		// Clears the held state and snaps the slider the same way OnPointerUp does.
		UpdateSlider();
	}
}
