/*
 * A UI screen that moves through Hidden, Showing, Shown and Hiding states and tells listeners when
 * each show or hide starts and ends. Show and Hide set the state, play sounds and raise sigShow or
 * sigHide. They then either drive the Animator's Show bool or finish at once when there is no
 * Animator. With an Animator, OnShowCompleted and OnHideCompleted must be called from outside to
 * finish. Awake registers the screen in Transient under its id, and finishing a hide deactivates
 * the GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Screen : MonoBehaviour
{
    [SerializeField]
    private string _id;
    [SerializeField]
    private SFXPreset _sfxShow;
    [SerializeField]
    private SFXPreset _sfxHide;

    private Animator _animator;
    [SerializeField]
    private ScreenCategory _category;
    private ScreenState _state;
    private ScreenTransition _transition;
    protected RectTransform _rectTransform;
    private SFXInstance _sfxInstance;

    public Action<Screen, ScreenTransition> sigShow;
    public Action<Screen, ScreenTransition> sigShowCompleted;
    public Action<Screen, ScreenTransition> sigHide;
    public Action<Screen, ScreenTransition> sigHideCompleted;

    private List<int> _showAnimatorStates = new List<int>();
    private List<int> _hideAnimatorStates = new List<int>();

    public string Id
    {
        get { return _id; }
    }

    public Animator Animator
    {
        get { return _animator; }
    }

    public ScreenCategory Category
    {
        get { return _category; }
    }

    public bool IsShowing
    {
        get { return _state == ScreenState.Showing; }
    }

    public bool IsShown
    {
        get { return _state == ScreenState.Shown; }
    }


    public bool IsHiding
    {
        get { return _state == ScreenState.Hiding; }
    }

    public bool IsHidden
    {
        get { return _state == ScreenState.Hidden; }
    }

    public RectTransform RectTransform
    {
        get { return _rectTransform; }
    }

    private void InitComponents()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }
    }

    protected virtual void Awake()
    {
        InitComponents();
        _showAnimatorStates.Add(Animator.StringToHash("Show"));
        _hideAnimatorStates.Add(Animator.StringToHash("Hide"));
        // Registered under _id so ScreenAction can find this screen by string when it has no
        // direct reference.
        Transient.SetObject(_id, this);
    }

    [SerializeField]
    private bool _startHidden = true;

    private void Start()
    {
        if (_startHidden)
        {
            SetScreenVisible(false);
            _startHidden = false;
        }
    }

    public void SetScreenVisible(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    public void SetParentKeepLocalPosition(Transform parent)
    {
        transform.SetParent(parent, false);
    }

    private void SetState(ScreenState state)
    {
        if (_state != state)
        {
            _state = state;
        }
    }
    
    public void Show(ScreenTransition transition)
    {
        if (IsShowing || IsShown)
        {
            return;
        }
        
        SetScreenVisible(true);
        // Zero offsets make the rect's edges sit exactly on its anchors.
        _rectTransform.offsetMin = Vector2.zero;
        _rectTransform.offsetMax = Vector2.zero;
        
        SetState(ScreenState.Showing);
        
        if (transition == ScreenTransition.Push)
        {
            PlaySFX(_sfxShow);
        }
        
        _transition = transition;
        
        sigShow.CallIfExists(this, transition);
        
        // A sigShow listener may already have hidden the screen; starting the animation then would
        // undo that hide.
        if (IsHidden || IsHiding)
        {
            return;
        }
        
        if (_animator != null)
        {
            _animator.SetBool("Show", true);
            // Updating with zero delta applies the new parameter in this frame instead of waiting
            // for the next Animator update.
            _animator.Update(0.0f);
        }
        else
        {
            OnShowCompleted();
        }
    }

    public void Hide(ScreenTransition transition)
    {
        // A screen still animating in is finished and hidden at once; HideImmediately leaves it
        // Hidden, so the check below returns.
        if (IsShowing)
        {
            OnShowCompleted();
            HideImmediately(transition);
        }

        if (IsHiding || IsHidden)
        {
            return;
        }

        SetState(ScreenState.Hiding);
        
        if (transition == ScreenTransition.Pop)
        {
            if (_sfxInstance != null)
            {
                // Stops a show sound that may still be playing before the hide sound starts.
                _sfxInstance.Stop();
            }

            PlaySFX(_sfxHide);
        }

        _transition = transition;
        
        sigHide.CallIfExists(this, transition);
        
        if (_animator != null)
        {
            _animator.SetBool("Show", false);
        }
        else
        {
            OnHideCompleted();
        }
    }

    public void HideImmediately(ScreenTransition transition)
    {
        // Skips the Hiding state and the animation; sigHide and then sigHideCompleted still fire
        // in order.
        _transition = transition;

        sigHide.CallIfExists(this, transition);

        OnHideCompleted();
    }
    
    public void OnShowCompleted()
    {
        if (!IsShowing)
        {
            return;
        }
        
        SetState(ScreenState.Shown);

        sigShowCompleted.CallIfExists(this, _transition);
    }

    public void OnHideCompleted()
    {
        // Ignores a second completion, such as a late call after HideImmediately has already
        // hidden the screen.
        if (IsHidden)
        {
            return;
        }

        SetState(ScreenState.Hidden);
        
        sigHideCompleted.CallIfExists(this, _transition);
        
        SetScreenVisible(false);
    }

    private void PlaySFX(SFXPreset sfxPreset)
    {
        SFXInstance sfxInstance = SFXManager.PlaySFX(sfxPreset);
        SetSFXInstance(sfxInstance);
    }

    private void SetSFXInstance(SFXInstance sfxInstance)
    {
        // Moves the sigFinished subscription to the new instance, so only the current sound can
        // clear the reference.
        if (_sfxInstance != sfxInstance)
        {
            if (_sfxInstance != null)
            {
                _sfxInstance.sigFinished -= OnSFXInstanceFinished;
            }

            _sfxInstance = sfxInstance;

            if (_sfxInstance != null)
            {
                _sfxInstance.sigFinished += OnSFXInstanceFinished;
            }
        }
    }

    private void OnSFXInstanceFinished(SFXInstance sfxInstance)
    {
        // Dropping the finished sound keeps Hide from stopping an instance that is already done.
        SetSFXInstance(null);
    }

    public void AddToHeirarchy(Transform parent)
    {
		RectTransformExtensions.FitToParent(_rectTransform, parent);
		// As first sibling it is drawn beneath its siblings in the UI.
		transform.SetAsFirstSibling();
		gameObject.SetActive(true);
    }
}
