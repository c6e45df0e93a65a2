/*
 * Colors a slider's fill graphic, plus any extra graphics, by the configured value range the
 * slider value falls in. Awake resolves the slider and fill graphic and subscribes to value
 * changes. OnEnable applies the current value, so the color is right before the first change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Slider))]
[ExecuteInEditMode]
public class SliderColorRanges : MonoBehaviour
{
    [Serializable]
    public struct Range
    {
        public float 	begin;
        public float 	end;
        public Color 	color;
    }

    [SerializeField]
    private List<Range> _ranges;
    [SerializeField]
    private Slider		_slider;

    [SerializeField]
    private Graphic		_graphic;
    [SerializeField]
    private List<Graphic>	_extraGraphics;

    #region unity methods

    void Awake()
    {
        InitComponents();
    }

    void OnEnable()
    {
        if (_slider != null)
        {
            OnSliderValueChanged(_slider.value);
        }
    }

    #endregion

    void InitComponents()
    {
        if (_slider == null)
        {
            _slider = GetComponent<Slider>();
        }

        if (_slider != null)
        {
            _slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        if (_graphic == null)
        {
            // Without an assigned graphic, the slider's fill rect supplies it.
            _graphic = _slider.fillRect.GetComponent<Graphic>();
        }
    }

    void OnSliderValueChanged(float value)
    {
        // Ranges are checked in list order with both ends inclusive, and the first match wins.
        // With 0–0.5 red and 0.5–1 green, a value of 0.5 turns red. A value in no range leaves the
        // colors as they were.
        for (int i = 0; i < _ranges.Count; i++)
        {
            if (value >= _ranges[i].begin && value <= _ranges[i].end && _graphic != null)
            {
                _graphic.color = _ranges[i].color;

                for (int j = 0; j < _extraGraphics.Count; ++j)
                {
                    Graphic graphic = _extraGraphics[j];
                    if (graphic != null)
                    {
                        graphic.color = _ranges[i].color;
                    }
                }
                break;
            }
        }
    }
}
