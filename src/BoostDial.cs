/*
 * Drives a ping-pong dial: while active, each app tick moves the hand position from 0 to 1 and
 * back, and the hand's rotation and an optional slider follow it. A focus band, set by range,
 * focus position and focus radius, is drawn by rotating two containers and filling an image.
 * Stopping the dial deactivates it, raises sigActiveChanged so listeners can read Value, and plays
 * punch effects. Value scores the eased hand position against the focus band.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BoostDial : MonoBehaviour {
    [SerializeField] private float _handPosition = 0;
    [SerializeField] private float _handDirection = 1f;
    [SerializeField] private float _handSpeed = 1f;
    [SerializeField] private float _range = 1f;
    [SerializeField] private float _focusPosition = 0.5f;
    [SerializeField] private float _focusRadius = 0.25f;
    [SerializeField] private float _focusMinValue = 0.75f;
    [SerializeField] private float _focusMaxValue = 1f;
    [SerializeField] private float _unfocusValue = 0.25f;
    [SerializeField] private float _stopPunchScale = 0.1f;
    [SerializeField] private float _stopPunchScaleTime = 0.25f;
    [SerializeField] private float _stopPunchRotation = 10f;
    [SerializeField] private float _stopPunchRotationTime = 0.3f;
    [SerializeField] private Slider _slider;
    [SerializeField] private Transform _hand;
    [SerializeField] private Image _focusRadiusImage;
    [SerializeField] private RectTransform _rangeDisplayContainer;
    [SerializeField] private RectTransform _rangeCenterContainer;
    [SerializeField] private float _minHandRotation = 0;
    [SerializeField] private bool _active;

    /// <summary>
    /// Raised only when Active actually changes, with the dial and its new state.
    /// </summary>
    public Action<BoostDial, bool> sigActiveChanged;

    public float Value => GetValue();

    public float HandSpeed { get => _handSpeed; set => SetHandSpeed(value); }
    public float Range { get => _range; set => SetRange(value); }
    public float FocusPosition { get => _focusPosition; set => SetFocusPosition(value); }
    public float FocusRadius { get => _focusRadius; set => SetFocusRadius(value); }
    public bool Active { get => _active; set => SetActive(value); }

    void OnEnable() {
        // Ticks come from the app manager rather than Update; OnDisable removes the handler so a
        // disabled dial stops moving.
        AppManager.sigTick += Tick;
        RefreshFocusRadiusControls();
    }

    void OnDisable() {
        AppManager.sigTick -= Tick;
    }

    void OnValidate() {
        RefreshFocusRadiusControls();
    }

    void Tick(float deltaTime) {
        var handPosition = _handPosition;
        if (_active && _handSpeed > 0) {
            handPosition += _handDirection * _handSpeed * deltaTime;
            // Bounces at the ends: at speed 1 and position 0.95, a 0.1 s tick gives 1.05, which
            // clamps to 1 and reverses the direction.
            if (handPosition >= 1f) {
                handPosition = 1f;
                _handDirection = -1f;
            } else if (handPosition <= 0f) {
                handPosition = 0f;
                _handDirection = 1f;
            }
            SetHandPosition(handPosition);
        }
    }

    void SetActive(bool active) {
        if (_active != active) {
            _active = active;
            sigActiveChanged?.Invoke(this, _active);
        }
    }

    void SetHandSpeed(float handSpeed) {
        if (_handSpeed != handSpeed) {
            _handSpeed = handSpeed;
        }
    }

    void SetRange(float range) {
        if (_range != range) {
            _range = range;
            RefreshFocusRadiusControls();
        }
    }

    void SetFocusPosition(float focusPosition) {
        if (_focusPosition != focusPosition) {
            _focusPosition = focusPosition;
            RefreshFocusRadiusControls();
        }
    }

    void SetFocusRadius(float focusRadius) {
        if (_focusRadius != focusRadius) {
            _focusRadius = focusRadius;
            RefreshFocusRadiusControls();
        }
    }

    void RefreshFocusRadiusControls() {
        if (_focusRadiusImage != null) {
            // The range container is turned to the band's start and the fill spans twice the
            // radius scaled by range; focus 0.5, radius 0.25 and range 1 give -90 degrees and a
            // fill of 0.5.
            var angle = _focusPosition - _focusRadius;
			var rotation = Quaternion.Euler(0, 0, -angle * 360 * _range);
            if (_rangeDisplayContainer != null) {
                _rangeDisplayContainer.transform.localRotation = rotation;
            }
			rotation = Quaternion.Euler(0, 0, -_focusPosition * 360 * _range);
            if (_rangeCenterContainer != null) {
                _rangeCenterContainer.transform.localRotation = rotation;
            }
            _focusRadiusImage.fillAmount = _focusRadius * 2 * _range;
        }
    }

    void SetHandPosition(float handPosition) {
        if (_handPosition != handPosition) {
            _handPosition = handPosition;
            if (_slider != null) {
                // The slider gets the raw position, while the hand uses the eased one.
                _slider.value = handPosition;
            }
            if (_hand != null) {
                // SmoothStep slows the hand near both ends; the full sweep is 360 times range
                // degrees, applied as a negative z angle like the band containers.
                var t = Mathf.SmoothStep(0, 1, handPosition);
                var handRotation = Quaternion.Euler(0, 0, -t * 360 * _range);
                _hand.localRotation = handRotation;
            }
        }
    }

    public void Stop() {
        if (_active) {
            // Deactivating first freezes the hand before listeners of sigActiveChanged read Value.
            SetActive(false);
            iTween.PunchScale(gameObject, Vector3.one * _stopPunchScale, _stopPunchScaleTime);
            iTween.PunchRotation(_hand.gameObject, new Vector3(0, 0, _stopPunchRotation), _stopPunchRotationTime);
        }
    }

    float GetValue() {
        var value = _unfocusValue;
        // Uses the same eased position as the hand's rotation, so the score matches the band the
        // player sees.
        var position = Mathf.SmoothStep(0f, 1f, _handPosition);
        var distanceToFocus = Mathf.Abs(position - _focusPosition);
        // The strict comparison returns the unfocused value on the band edge and beyond, and a
        // zero radius never reaches the division. Inside the band the value falls from max at the
        // centre to min at the edge: eased 0.6 against focus 0.5 and radius 0.25 gives distance
        // 0.1 and Lerp(1, 0.75, 0.4) = 0.9.
        if (distanceToFocus < _focusRadius) {
            value = Mathf.Lerp(_focusMaxValue, _focusMinValue, distanceToFocus / _focusRadius);
        }
        Debug.LogFormat("value={0}", value);
        return value;
    }
}
