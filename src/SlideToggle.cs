/*
 * Turns a Slider into an on/off switch. The slider's value decides the state, a Graphic is tinted
 * with the on or off color, and each change raises UnityEvents and a C# callback. While the
 * pointer is held, the slider stays where the user drags it. On release it snaps to the end that
 * matches the current state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SlideToggle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Graphic _graphic;

    [SerializeField]
    private bool _defaultValue;

    [SerializeField]
    private Color _offColor = Color.red;

    [SerializeField]
    private Color _onColor = Color.green;

    [SerializeField]
    private UnityEvent _onToggedOn;

    [SerializeField]
    private UnityEvent _onToggedOff;

    private Slider _slider;
    private bool _isOn;
    private bool _mouseDown;

    public Action<bool> sigToggleChanged;

    public bool IsOn
    {
        get { return this._isOn; }
        set { this.SetOn(value); }
    }

    void Awake()
    {
        this.InitComponents();
    }

    void InitComponents()
    {
        if (this._slider == null)
        {
            this._slider = GetComponent<Slider>();
            if (this._slider != null)
            {
                this._slider.onValueChanged.AddListener(OnSliderValueChanged);
            }
        }
    }

    void UpdateObjects()
    {
        if (this._graphic != null)
        {
            this._graphic.color = this._isOn ? this._onColor : this._offColor;
        }

        if (!this._mouseDown)
        {
            this.UpdateSlider();
        }
    }

    void UpdateSlider()
    {
        if (this._slider != null)
        {
            // Setting the slider fires onValueChanged, which calls SetOn with the same state and
            // stops at its equality check.
            this._slider.normalizedValue = this._isOn ? 1 : 0;
        }
    }

    void SetOn(bool isOn)
    {
        if (this._isOn != isOn)
        {
            this._isOn = isOn;
            this.UpdateObjects();

            // The inspector events fire before the C# callback.
            if (this._isOn)
            {
                this._onToggedOn.Invoke();
            }
            else
            {
                this._onToggedOff.Invoke();
            }

            if (this.sigToggleChanged != null)
            {
                this.sigToggleChanged(this._isOn);
            }
        }
    }

    void OnSliderValueChanged(float value)
    {
        // Compares the raw slider value, not the normalized one. On a 0–1 slider, a value of 0.6
        // means off, and releasing the pointer snaps the slider back to 0.
        this.SetOn(value > 0.75f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        this._mouseDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this._mouseDown = false;

        // Snaps the handle to 0 or 1 now that the drag is over; UpdateObjects skipped this while
        // the pointer was held.
        this.UpdateSlider();
    }
}
