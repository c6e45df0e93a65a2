/*
 * Mirrors the Slider's normalized value into an Image's fillAmount, optionally reversed, and syncs
 * once at start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ImageSlider : MonoBehaviour 
{
#pragma warning disable 0649
    [SerializeField]
    private Image _image;
    [SerializeField]
    private bool _reverse;
#pragma warning restore 0649

    private Slider _slider;

    private void Awake()
    {
        InitComponents();
    }

    private void InitComponents()
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }

        if (_slider == null)
        {
            _slider = GetComponent<Slider>();

            if (_slider != null)
            {
                // Guarded by the null check above, so the listener is added only once.
                _slider.onValueChanged.AddListener(OnSliderValueChanged);
                OnSliderValueChanged(_slider.normalizedValue);
            }
        }
    }

    private void OnSliderValueChanged(float value)
    {
        if (_image != null)
        {
            // Uses normalizedValue, not the passed value: a slider from 0 to 200 at 50 fills 0.25,
            // or 0.75 when reversed.
            _image.fillAmount = _reverse ? (1.0f - _slider.normalizedValue) : _slider.normalizedValue;
        }
    }
}
