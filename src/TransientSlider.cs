/*
 * Keeps a Slider showing a float transient, updating it on each change and on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransientSlider : MonoBehaviour {

	[SerializeField]
	private TransientFloat _transientValue;

	private Slider _slider;



	private void Start() {
		InitProperties();
		_transientValue.AddChangedCallback((x) => UpdateSlider(), true);
	}

	private void InitProperties() {
		if (_slider == null) {
			_slider = GetComponent<Slider>();
		}
	}

	private void OnEnable() {
		// On the first enable this runs before Start, so _slider is still null and nothing is set
		// until Start's immediate callback.
		UpdateSlider();
	}

	private void UpdateSlider() {
		var value = _transientValue.GetValue();
		if (_slider != null) {
			_slider.value = value;
		}
	}

}
