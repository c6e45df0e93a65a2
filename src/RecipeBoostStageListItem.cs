/*
 * Binds one boost stage to a dial row: name, icon, dial settings and the slow-dial decrementer.
 * Stopping the dial disables the button and starts a 0.7 s timer whose end raises
 * sigBoostDialStopped. The dial's deactivation, raised inside Stop, copies its value into the
 * stage first, so listeners of the delayed signal read the final value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecipeBoostStageListItem : MonoBehaviour, IListItem {
    [SerializeField] private MarkupText _nameLabel;
    [SerializeField] private Image _iconImage;
    [SerializeField] private BoostDial _boostDial;
    [SerializeField] private StatDecrementer _slowDialStatDecrementer;
    [SerializeField] private Button _button;

    RecipeBoostStage _boostStage;

    public Action<RecipeBoostStageListItem> sigBoostDialStopped;

    EasyTimer _delay = new EasyTimer(0.7f);

    public RecipeBoostStage BoostStage => _boostStage;

    void Awake() {
        _delay.sigFinished += OnDelayFinished;
    }

    void OnEnable() {
        // Each enable restarts the dial.
        _boostDial.Active = true;
        _boostDial.sigActiveChanged += OnBoostDialActiveChanged;
    }

    void OnDisable() {
        _boostDial.sigActiveChanged -= OnBoostDialActiveChanged;
    }

    public void SetBoostStage(RecipeBoostStage boostStage) {
        if (_boostStage != boostStage) {
            _boostStage = boostStage;
            Refresh();
        }
    }

    public void Clear() {
        SetBoostStage(null);
    }

    public void Refresh() {
        if (_boostStage == null) {
            return;
        }
        if (_nameLabel != null) {
            _nameLabel.SetLocalizedId(_boostStage.Id);
        }
        if (_iconImage != null) {
            _iconImage.sprite = _boostStage.Icon;
        }
        if (_boostDial != null) {
            _boostDial.Range = _boostStage.DialRange;
            _boostDial.FocusRadius = _boostStage.DialFocusRadius;
            _boostDial.HandSpeed = _boostStage.DialSpeed;
            // Keeps the whole band inside the sweep: a radius of 0.25 puts the centre somewhere
            // between 0.25 and 0.75.
            _boostDial.FocusPosition = Mathf.Lerp(_boostStage.DialFocusRadius, 1.0f - _boostStage.DialFocusRadius, UnityEngine.Random.value);
            var dialRotation = _boostDial.transform.rotation.eulerAngles;
            // A random z rotation varies where the sweep starts on screen; the x and y angles are
            // kept.
            dialRotation.z = UnityEngine.Random.value * 360.0f;
            _boostDial.transform.rotation = Quaternion.Euler(dialRotation);
        }
        if (_slowDialStatDecrementer != null) {
            _slowDialStatDecrementer.ComparisonValue = _boostStage.SlowCost;
            // A new stage turns the slow option back on after SlowBoostDial has disabled it.
            _slowDialStatDecrementer.ForceDisabled = false;
        }
        if (_button != null) {
            _button.interactable = true;
        }
    }

    void OnBoostDialActiveChanged(BoostDial boostDial, bool active) {
        if (!active && _boostStage != null) {
            // Captures the score at the moment the dial goes inactive.
            _boostStage.Value = boostDial.Value;
        }
    }

    public void StopBoostDial() {
        if (_boostDial != null) {
            _boostDial.Stop();
        }
        if (_button != null) {
            _button.interactable = false;
        }
        _delay.Start();
    }

    public void SlowBoostDial() {
        if (_boostDial != null) {
            // Each call halves the current speed, so 1 becomes 0.5 and then 0.25.
            _boostDial.HandSpeed *= 0.5f;
        }
        if (_slowDialStatDecrementer != null) {
            _slowDialStatDecrementer.ForceDisabled = true;
        }
    }

    void OnDelayFinished() {
        sigBoostDialStopped?.Invoke(this);
    }
}
