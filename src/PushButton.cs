/*
 * A UI press button that redraws itself from a PushButtonPreset and forwards pointer events to a
 * Unity Button found on the same object or a parent. Its interactable flag is mirrored from that
 * Button every frame, and together with FakeDisabled it picks the normal or disabled preset
 * colours. While the pointer is both down and over the button, and the button is interactable, the
 * top graphic is moved down over its shadow to look pressed. Clicks reach the listeners through
 * the Button's onClick, which raises the instance signal and then the static signal shared by all
 * push buttons.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class PushButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    // Member vars
    [SerializeField]
    private PushButtonPreset    _preset;

    [SerializeField]
    private Graphic             _topGraphic;
    [SerializeField]
    private Graphic             _shadowGraphic;
    [SerializeField]
    private MarkupText          _label;

    /// <summary>
    /// When set, the click is sent on pointer down and the later click event is ignored.
    /// </summary>
    [SerializeField]
    private bool                _activateOnDown;


    private Button              _button;
    private bool                _interactable = true;
    /// <summary>
    /// Greys the button out with the disabled colours without changing whether the Button accepts
    /// clicks.
    /// </summary>
    private bool                _fakeDisabled;
    private bool                _pointerDown;
    private bool                _pointerOver;
    private bool                _buttonDown;

    // Events
    public System.Action<PointerEventData>    sigPointerDown;
    public System.Action<PointerEventData>    sigPointerUp;
    public System.Action                      sigButtonClick;
    /// <summary>
    /// Static, so one subscriber hears clicks from every PushButton and gets the clicked instance.
    /// </summary>
    public static System.Action<PushButton>   sigStaticButtonClick;



    // Properties ============================================================
    public MarkupText Label {
        get { return _label; }
    }

    public Button Button {
        get { return _button; }
    }

    public bool Interactable {
        get { return GetInteractable (); }
        set { SetInteractable (value); }
    }

    public bool FakeDisabled {
        get { return _fakeDisabled; }
        set { SetFakeDisabled (value); }
    }


    // Unity interface =======================================================
    private void Awake() {
        _button = GetComponent<Button> ();
        if (_button == null) {
            // A parent Button lets this component sit on a child object while the Button lives
            // higher up.
            _button = GetComponentInParent<Button> ();
        }
        if (_button != null) {
            UpdateInteractable ();
            // onClick is the only route to OnButtonClick, so without a Button the click signals
            // never fire.
            _button.onClick.AddListener (OnButtonClick);
        }

        UpdateFromPreset ();
    }

    private void OnValidate() {
        UpdateFromPreset ();
    }

    private void Update() {
        // Polling keeps the colours in step when other code changes the Button's interactable flag
        // directly. Without a Button this forces the flag to false every frame, so setting
        // Interactable to true does not stick.
        UpdateInteractable ();
    }

    private void UpdateInteractable() {
        if (_button != null) {
            SetInteractable (_button.interactable);
        } 
        else {
            SetInteractable (false);
        }
    }

    private bool GetInteractable() {
        // The getter re-reads the Button first, so it never returns a value the Button has since
        // overridden.
        UpdateInteractable ();
        return _interactable;
    }

    private void SetInteractable(bool interactable) {
        if (_interactable != interactable) {
            _interactable = interactable;
            if (_button != null) {
                // Writing the value back to the Button is what lets the Interactable setter
                // survive the next Update, which reads it again.
                _button.interactable = _interactable;
            }
            UpdateFromPreset ();
        }
    }

    private void SetFakeDisabled(bool fakeDisabled) {
        if (_fakeDisabled != fakeDisabled) {
            _fakeDisabled = fakeDisabled;
            UpdateFromPreset ();
        }
    }

    public void SetPreset(PushButtonPreset preset) {
        if (_preset != preset) {
            _preset = preset;
            UpdateFromPreset ();
        }
    }

    private void UpdateFromPreset () {
        if (_preset != null) {
            // Either flag alone is enough to show the disabled colours.
            bool buttonDisabled = _fakeDisabled || (!_interactable);

            if (_topGraphic != null) {
                _topGraphic.color       = buttonDisabled ? _preset.DisabledTopColor : _preset.TopColor;
            }
            if (_shadowGraphic != null) {
                _shadowGraphic.color    = buttonDisabled ? _preset.DisabledShadowColor : _preset.ShadowColor;
            }
        }
    }

    // Pointer event interface ===============================================
    public void OnPointerDown(PointerEventData eventData) {
        _pointerDown = true;
        // The pressed look needs both flags, so pressing and then dragging off the button raises
        // it, and dragging back on lowers it again.
        SetButtonDown (_pointerDown && _pointerOver);
          
        if (_button != null) {
            _button.OnPointerDown (eventData);
        }
        if (_activateOnDown && _button != null) {            
            // The Button's own checks decide whether onClick fires on this down event.
            _button.OnPointerClick (eventData);
        }

        if (sigPointerDown != null) {
            sigPointerDown (eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        _pointerDown = false;
        SetButtonDown (_pointerDown && _pointerOver);

        if (_button != null) {
            _button.OnPointerUp (eventData);
        }

        if (sigPointerUp != null) {
            sigPointerUp (eventData);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _pointerOver = true;
        SetButtonDown (_pointerDown && _pointerOver);

        if (_button != null) {
            _button.OnPointerEnter (eventData);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        _pointerOver = false;
        SetButtonDown (_pointerDown && _pointerOver);

        if (_button != null) {
            _button.OnPointerExit (eventData);
        }
    }

    /// <summary>
    /// A Button on another object gets the click through these forwarded calls, and its onClick
    /// raises the signals in OnButtonClick.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if (_activateOnDown) {
            // If _activateOnDown flag was set, we click on the down event, so don't do anything on release.
            return;
        }

        // A Button on this same object already receives the click from the event system, so
        // forwarding it here as well would click it twice.
        if (_button != null && _button.gameObject != gameObject) {            
            _button.OnPointerClick (eventData);
        }
    }

    private void OnButtonClick() {
        if (sigButtonClick != null) {
            sigButtonClick();
        }
        if (sigStaticButtonClick != null) {
            sigStaticButtonClick(this);
        }
    }

    private void SetButtonDown(bool buttonDown) {
        if (!_interactable) {
            // A non-interactable button never looks pressed.
            buttonDown = false;
        }

        if (_buttonDown != buttonDown) {
            _buttonDown = buttonDown;
            // Both graphics are needed, since the shadow height sets the distance the top moves.
            if (_topGraphic != null && _shadowGraphic != null) {
                RectTransform topTransform      = _topGraphic.GetComponent<RectTransform>();
                RectTransform shadowTransform   = _shadowGraphic.GetComponent<RectTransform>();

                float shadowHeight  = shadowTransform.rect.height;
                float buttonOffset  = shadowHeight * 0.65F;

                Vector2 topPos      = topTransform.anchoredPosition;
                // For a shadow 20 units high the offset is 13, so the top sits at y 10 when up and
                // at 10 − 13 = −3 when pressed.
                topPos.y            = _buttonDown ? (shadowHeight / 2F - buttonOffset) : (shadowHeight / 2F);
                topTransform.anchoredPosition = topPos;
            }        
        }
    }
}
