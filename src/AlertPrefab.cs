/*
 * Drives a UI alert through a small state machine, raising a signal at the start and end of each
 * show and hide. Init fills in the text and icon and sets an auto-hide duration. Show activates
 * the object, optionally starts an Animator transition and subscribes Tick to the app tick so the
 * timer can call Hide. With an Animator, the Showing and Hiding states only end when
 * OnShowCompleted or OnHideCompleted is called from outside; without one, Show and Hide call them
 * at once. Clear resets the timers, forces a hidden state and then returns the alert to None.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (RectTransform), typeof (PersistAnimatorState))]
public class AlertPrefab : MonoBehaviour {

    /// <summary>
    /// None is the reset state that Clear sets and Hide treats specially; the other four pair a
    /// settled state with its transition.
    /// </summary>
    protected enum ShowState {
        None,
        Hidden,
        Hiding,
        Shown,
        Showing,
    }

    [SerializeField] private SFXPreset _sfxShow;

    [SerializeField] protected MarkupText _title;
    [SerializeField] protected MarkupText _message;
    [SerializeField] protected Image      _icon;

    /// <summary>
    /// _duration keeps the requested length and _timer counts down from it in Tick; a value of zero
    /// disables auto-hide.
    /// </summary>
    protected float _duration;
    protected float _timer;

    public Action<AlertPrefab> sigShow;
    public Action<AlertPrefab> sigShowCompleted;

    public Action<AlertPrefab> sigHide;
    public Action<AlertPrefab> sigHideCompleted;

    public  MarkupText Title   => _title;
    public  MarkupText Message => _message;

    private Animator _animator;
    public  Animator Animator => _animator;

    private PersistAnimatorState _persistAnimatorState;

    private RectTransform _rectTransform;

    [SerializeField] protected ShowState _state;

    protected ShowState State {
        get { return _state; }
        set {
            SetState(value);
        }
    }

    public bool IsShown {
        get { return (_state == ShowState.Shown); }
    }

    public bool IsShowing {
        get { return (_state == ShowState.Showing); }
    }

    public bool IsHidden {
        get { return (_state == ShowState.Hidden); }
    }

    public bool IsHiding {
        get { return (_state == ShowState.Hiding); }
    }

    protected virtual void Awake() {
        InitComponents();
    }

    protected virtual void StartTick() {
        AppManager.sigTick += Tick;
    }

    protected virtual void StopTick() {
        AppManager.sigTick -= Tick;
    }

    /// <summary>
    /// Runs only while subscribed, between Show and OnHideCompleted. With a duration of 3 and ticks
    /// of 0.5, the timer reaches 0 on the sixth tick and Hide is called once; since the timer is
    /// then no longer above 0, later ticks do nothing.
    /// </summary>
    protected void Tick(float deltaTime) {
        if (IsHidden) {
            return;
        }

        // Timer
        if (_timer > 0f) {
            _timer -= deltaTime;
            if (_timer <= 0f) {
                Hide();
            }
        }
    }

    private void InitComponents() {
        if (_animator == null) {
            _animator = GetComponent<Animator>();
        }

        if (_rectTransform == null) {
            _rectTransform = GetComponent<RectTransform>();
        }

        if (_persistAnimatorState == null) {
            _persistAnimatorState = GetComponent<PersistAnimatorState>();
        }
    }

    /// <summary>
    /// HideImmediately runs first so that StopTick and sigHideCompleted happen before the state is
    /// forced back to None.
    /// </summary>
    public virtual void Clear() {
        _duration   = 0f;
        _timer      = 0f;

        HideImmediately();

        State       = ShowState.None;

        if (_persistAnimatorState != null) {
            _persistAnimatorState.Clear();
        }
    }

    private void SetState(ShowState state) {
        if (_state != state) {
            _state = state;
        }
    }

    public void SetTitle(string text) {
        if (_title != null) {
            _title.SetText(text);
        }
    }

    public void SetMessage(string text) {
        if (_message != null) {
            _message.SetText(text);
        }
    }

    public void Init(string message, string title, Sprite icon, float duration) {
        SetTitle(title);
        SetMessage(message);

        if (_title != null) {
            _title.SetText(title);
        }

        if (_message != null) {
            _message.SetText(message);
        }

        if (_icon != null) {
            _icon.sprite = icon;
        }

        _duration = duration;
        _timer    = duration;
    }

    /// <summary>
    /// Returns early if the alert is already shown or showing, so repeated calls neither replay the
    /// sound nor raise sigShow again.
    /// </summary>
    public void Show() {
        if (IsShown || IsShowing) {
            return;
        }

        gameObject.SetActive(true);
        State = ShowState.Showing;

        if (sigShow != null) {
            sigShow(this);
        }

        if (_animator != null) {
            _animator.SetBool("Show", true);
            _animator.Update(0f); // Gets the Animator playing asap to avoid flicker
        } else {
            OnShowCompleted();
        }

        SFXManager.PlaySFX(_sfxShow);

        StartTick();
    }

    /// <summary>
    /// Ignored unless a show is in progress, so a late call after Hide has begun does not flip the
    /// alert back to Shown.
    /// </summary>
    public void OnShowCompleted() {
        if (_state != ShowState.Showing) {
            return;
        }

        if (sigShowCompleted != null) {
            sigShowCompleted(this);
        }

        State = ShowState.Shown;
    }

    /// <summary>
    /// An alert still in None raises sigHideCompleted here and returns without going through a
    /// normal hide.
    /// </summary>
    public void Hide() {

        if (_state == ShowState.None) {

            if (sigHideCompleted != null) {
                sigHideCompleted(this);
            }
            return;
        }

        if (IsHidden || IsHiding) {
            return;
        }

        // The Animator of an inactive object does not advance, so waiting for a hide transition
        // would leave the alert stuck in Hiding.
        if (!gameObject.activeInHierarchy) {
            HideImmediately();
            return;
        }

        State = ShowState.Hiding;

        if (sigHide != null) {
            sigHide(this);
        }

        if (_animator != null) {
            _animator.SetBool("Show", false);
        } else {
            OnHideCompleted();
        }
    }

    /// <summary>
    /// Passes through Hiding so that the guard in OnHideCompleted lets it through, giving the same
    /// StopTick and sigHideCompleted as an animated hide.
    /// </summary>
    public void HideImmediately() {
        if (IsHidden) {
            return;
        }

        State = ShowState.Hiding;

        OnHideCompleted();
    }

    /// <summary>
    /// Ignored unless the alert is hiding, so a duplicate call raises sigHideCompleted only once.
    /// </summary>
    public void OnHideCompleted() {
        if (!IsHiding) {
            return;
        }

        State = ShowState.Hidden;

        StopTick();

        if (sigHideCompleted != null) {
            sigHideCompleted(this);
        }
    }
}
