/*
 * Scales a chosen fill rect uniformly as the slider moves, subscribing to value changes in both
 * Awake and Reset.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
[ExecuteInEditMode]
public class SliderScaleFill : MonoBehaviour
{
    [SerializeField]
    private RectTransform   _fill;

    [SerializeField]
    private float           _min = 0.0f;
    [SerializeField]
    private float           _max = 1.0f;

    private Slider		    _slider;

    #region unity methods

    void Awake()
    {
        InitComponents();
    }

    void Reset()
    {
        InitComponents();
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
    }

    void OnSliderValueChanged(float value)
    {
        if (_fill != null)
        {
            // Mathf.Lerp clamps the slider value to 0–1. With _min 0.5 and _max 1, a value of 0.5
            // gives a scale of 0.75, and a value of 2 gives 1.
            _fill.localScale = Vector3.one * Mathf.Lerp(_min, _max, value);
        }
    }
}
