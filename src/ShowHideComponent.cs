/*
 * Shows or hides an object over time by animating one transform property between a hidden value
 * and a shown value. Show and Hide move into the Showing and Hiding states, and the component
 * subscribes to AppManager ticks only while in one of them. Each tick advances a timer, maps it
 * through the matching curve and applies the result. When the timer runs out, the state settles in
 * Shown or Hidden, and hiding also deactivates the object. The immediate variants go through the
 * same steps and complete them at once, and every state change is reported through
 * sigStateChanged.
 */
using System;
using UnityEngine;

public class ShowHideComponent : MonoBehaviour
{
    [SerializeField]
    private float _showingDuration = 0.2f;

    [SerializeField]
    private float _hidingDuration = 0.2f;

    [SerializeField]
    private AnimationCurve _showingAnimCurve = new AnimationCurve
    (
        new Keyframe(0.0f, 0.0f),
        new Keyframe(1.0f, 1.0f)
    );

    [SerializeField]
    private AnimationCurve _hidingAnimCurve = new AnimationCurve
    (
        new Keyframe(0.0f, 1.0f),
        new Keyframe(1.0f, 0.0f)
    );

    [SerializeField]
    private ShowHideAnimProperty _animProperty;

    [SerializeField]
    private Vector2 _shownPropertyValue = Vector2.one;

    [SerializeField]
    private Vector2 _hiddenPropertyValue = Vector2.zero;

    [SerializeField]
    private bool _enableTest;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _testValue;

    /// <summary>
    /// Starts as Shown, so a first Show call does nothing until the object has been hidden.
    /// </summary>
    private ShowHideState _state = ShowHideState.Shown;
    private bool _tickEnabled;
    private float _timer;

    public Action<ShowHideComponent, ShowHideState> sigStateChanged;

    public bool IsShownOrShowing
    {
        get { return this._state == ShowHideState.Showing || this._state == ShowHideState.Shown; }
    }

    public bool IsHidingOrHidden
    {
        get { return this._state == ShowHideState.Hiding || this._state == ShowHideState.Hidden; }
    }

    public bool IsHidden
    {
        get { return this._state == ShowHideState.Hidden; }
    }

    protected virtual void SetTickEnabled(bool tickEnabled)
    {
        // Acts only on an actual change and unsubscribes before subscribing, so Tick is never
        // attached twice.
        if (this._tickEnabled != tickEnabled)
        {
            if (this._tickEnabled)
            {
                AppManager.sigTick -= Tick;
            }

            this._tickEnabled = tickEnabled;

            if (this._tickEnabled)
            {
                AppManager.sigTick += Tick;
            }
        }
    }

    private void OnDestroy()
    {
        // Detaches from the app tick so it stops calling into a destroyed object.
        this.SetTickEnabled(false);
    }

    void Tick(float deltaTime)
    {
        var duration = 0.0f;
        if (this._state == ShowHideState.Showing)
        {
            duration = this._showingDuration;
        }
        else if (this._state == ShowHideState.Hiding)
        {
            duration = this._hidingDuration;
        }
        else
        {
            // Shown or Hidden by an immediate call during this tick: nothing to animate.
            return;
        }

        // Once the timer reaches the duration nothing more happens; a zero duration enters
        // this block once and completes at full progress.
        if (this._timer < duration || duration <= 0.0f)
        {
            // For example, a duration of 0.2 at 0.05 per tick gives progress 0.25, 0.5, 0.75 and
            // 1, and completes on the fourth tick.
            this._timer = Mathf.Clamp(this._timer + deltaTime, 0.0f, duration);

            var progress = 1.0f;

            if (duration > 0.0f)
            {
                progress = this._timer / duration;
            }

            this.ApplyProgress(progress);

            if (this._timer >= duration)
            {
                if (this._state == ShowHideState.Showing)
                {
                    this.OnShowCompleted();
                }
                else if (this._state == ShowHideState.Hiding)
                {
                    this.OnHideCompleted();
                }
            }
        }
    }

    private void ApplyProgress(float progress)
    {
        // Tick reaches this only while Showing or Hiding, the only states that pick a curve.
        AnimationCurve animCurve = null;

        if (this._state == ShowHideState.Showing)
        {
            animCurve = this._showingAnimCurve;
        }
        else if (this._state == ShowHideState.Hiding)
        {
            animCurve = this._hidingAnimCurve;
        }

        var alpha = animCurve.Evaluate(progress);
        this.SetValue(alpha);
    }

    void SetValue(float value)
    {
        // The lerp is unclamped, so curves that overshoot 0 or 1 push the property past the hidden
        // or shown value.
        Vector2 propertyValue = Vector2.LerpUnclamped(this._hiddenPropertyValue, this._shownPropertyValue, value);
        // The cast needs the object to have a RectTransform, even in Scale mode, which doesn't use
        // it.
        var rectTransform = (RectTransform)this.transform;

        if (this._animProperty == ShowHideAnimProperty.Scale)
        {
            // Only x and y come from the property value; the z scale is kept.
            var scale = base.transform.localScale;
            scale.x = propertyValue.x;
            scale.y = propertyValue.y;
            base.transform.localScale = scale;
        }
        else if(this._animProperty == ShowHideAnimProperty.Pivot)
        {
            var pivot = rectTransform.pivot;
            pivot.x = propertyValue.x;
            pivot.y = propertyValue.y;
            rectTransform.pivot = pivot;
        }
        else if(this._animProperty == ShowHideAnimProperty.Position)
        {
            var pos = rectTransform.anchoredPosition;
            pos.x = propertyValue.x;
            pos.y = propertyValue.y;
            rectTransform.anchoredPosition = pos;
        }
        else if(this._animProperty == ShowHideAnimProperty.AnchorX)
        {
            var anchorMin = rectTransform.anchorMin;
            var anchorMax = rectTransform.anchorMax;
            // In the anchor modes, the value's x feeds anchorMin and its y feeds anchorMax on one
            // axis, so (0,1) stretches the object across its parent.
            anchorMin.x = propertyValue.x;
            anchorMax.x = propertyValue.y;
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
        }
        else if(this._animProperty == ShowHideAnimProperty.AnchorY)
        {
            var anchorMin = rectTransform.anchorMin;
            var anchorMax = rectTransform.anchorMax;
            anchorMin.y = propertyValue.x;
            anchorMax.y = propertyValue.y;
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
        }
    }

    protected virtual void SetState(ShowHideState state)
    {
        if(this._state != state)
        {
            this._state = state;
            // The timer resets on every state change, so reversing an animation partway restarts
            // the new one from its beginning.
            this._timer = 0.0f;

            this.SetTickEnabled(this._state == ShowHideState.Showing || this._state == ShowHideState.Hiding);

            if(this.sigStateChanged != null)
            {
                this.sigStateChanged(this, this._state);
            }
        }
    }

    public virtual void Show()
    {
        if(this._state == ShowHideState.Showing || this._state == ShowHideState.Shown)
        {
            return;
        }

        // Activates the object first, because completing a hide deactivated it. Since the
        // animation starts at value 0, a Show that interrupts hiding jumps to the hidden value
        // first.
        base.gameObject.SetActive(true);
        this.SetValue(0.0f);
        this.SetState(ShowHideState.Showing);
    }

    public virtual void Hide()
    {
        if(this._state == ShowHideState.Hiding || this._state == ShowHideState.Hidden)
        {
            return;
        }

        // Starts from the fully shown value, so a Hide that interrupts showing snaps to shown
        // first.
        this.SetValue(1.0f);
        this.SetState(ShowHideState.Hiding);
    }

    public void ShowImmediately()
    {
        if(this._state != ShowHideState.Shown)
        {
            // Show returns early when already Showing. In every case the value is then forced to
            // shown and completion runs, so any starting state other than Shown ends in Shown.
            this.Show();
            this.SetValue(1.0f);
            this.OnShowCompleted();
        }
    }

    public void HideImmediately()
    {
        if(this._state != ShowHideState.Hidden)
        {
            // Follows the same steps in reverse and ends in Hidden with the object deactivated.
            this.Hide();
            this.SetValue(0.0f);
            this.OnHideCompleted();
        }
    }

    void OnShowCompleted()
    {
        if(this._state != ShowHideState.Showing)
        {
            Debug.LogError("ShowHideComponent.OnShowCompleted called when not showing!", this);
            return;
        }

        this.SetState(ShowHideState.Shown);
    }

    void OnHideCompleted()
    {
        if(this._state != ShowHideState.Hiding)
        {
            Debug.LogError("ShowHideComponent.OnHideCompleted called when not hiding!", this);
            return;
        }

        // Deactivates before changing state, so sigStateChanged listeners already see the object
        // inactive.
        base.gameObject.SetActive(false);

        this.SetState(ShowHideState.Hidden);
    }
}
