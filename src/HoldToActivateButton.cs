/*
 * Fires an event after the pointer is held on this element for _timeToActivate seconds, showing
 * progress on an optional slider. The timer fills while held and drains after release, and it runs
 * on the unscaled tick only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class HoldToActivateButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
#pragma warning disable 0649

    [SerializeField]
    private UnityEvent _onActivate;
    [SerializeField]
    private Slider _progressSlider;
    [SerializeField]
    private float _timeToActivate = 1f;
    [SerializeField]
    private SFXPreset _sfxActivated;

#pragma warning restore 0649

    private bool _pointerDown;
    private float _timer;
    private float _value;

    private void OnEnable()
    {
        AppManager.sigTickUnscaled += Tick;

        _timer = 0.0f;

        SetProgress(0.0f);
    }

    private void OnDisable()
    {
        AppManager.sigTickUnscaled -= Tick;
    }

    private void SetPointerDown(bool pointerDown)
    {
        if (_pointerDown != pointerDown)
        {
            _pointerDown = pointerDown;

            SetProgress(0.0f);
        }
    }

    private void Tick(float deltaTime)
    {
        if (!_pointerDown && _timer == 0.0f)
        {
            return;
        }

        if (_pointerDown)
        {
            _timer += deltaTime;
        }
        else if (_timer > 0.0f)
        {
            _timer -= deltaTime;
        }

        _timer = Mathf.Clamp(_timer, 0.0f, _timeToActivate);

        SetProgress(_timer / _timeToActivate);

        // Example: with 1 second to activate, holding for 0.6 seconds shows 0.6. Holding the full
        // second fires once, and SetPointerDown(false) means the button must be pressed again to
        // fire again.
        if (_timer >= _timeToActivate && _pointerDown)
        {
            SFXManager.PlaySFX(_sfxActivated);

            _onActivate.Invoke();
            SetPointerDown(false);
        }
    }

    private void SetProgress(float progress)
    {
        if (_progressSlider != null)
        {
            _progressSlider.normalizedValue = Mathf.Clamp01(progress);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        SetPointerDown(true);
        // Set after SetPointerDown, so every new press starts from zero rather than from a partly
        // drained timer.
        _timer = 0.0f;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        SetPointerDown(false);
    }
}
