/*
 * Counts a duration down to zero on the app-wide tick. Start hooks Tick onto AppManager.sigTick
 * and loads the full duration, each tick subtracts the frame delta, and reaching zero unhooks the
 * timer and raises sigFinished. Cancel unhooks without touching the remaining time, and a later
 * Start begins again from the full duration.
 */
using System;
using UnityEngine;


[System.Serializable]
public class EasyTimer
{
    private float _timeRemaining;
    [SerializeField]
    private float _duration;
    private bool _started;

    public Action sigTimeRemainingChanged;
    public Action sigStarted;
    public Action sigFinished;

    public EasyTimer(float duration)
    {
        _timeRemaining = 0;
        _duration = duration;
        _started = false;

        sigTimeRemainingChanged = null;
        sigStarted = null;
        sigFinished = null;
    }

    public float Duration
    {
        get { return _duration; }
        set { _duration = value; }
    }

    public bool IsStarted
    {
        get { return _started; }
    }

    public void Start()
    {
        SetStarted(true);
        SetTimeRemaining(_duration);
    }

    public void Cancel()
    {
        SetStarted(false);
    }

    private void Tick(float deltaTime)
    {
        if (_timeRemaining > 0)
        {
            // Clamped at zero so an overshooting frame ends exactly on zero, which the equality
            // test below relies on. For example, 0.5 left with a 0.8 delta gives 0, not -0.3.
            var timeRemaining = Mathf.Max(0, _timeRemaining - deltaTime);
            SetTimeRemaining(timeRemaining);

            // sigTimeRemainingChanged has already fired inside SetTimeRemaining, so listeners see
            // the zero before sigFinished.
            if (_timeRemaining == 0)
            {
                SetStarted(false);
                if (sigFinished != null) sigFinished.Invoke();
            }
        }
    }

    private void SetStarted(bool started)
    {
        // Guarding on a change keeps Tick subscribed at most once, so calling Start while running
        // only resets the time.
        if (_started != started)
        {
            if (_started)
            {
                AppManager.sigTick -= Tick;
            }

            _started = started;

            if (_started)
            {
                AppManager.sigTick += Tick;
            }
        }
    }

    private void SetTimeRemaining(float timeRemaining)
    {
        if (_timeRemaining != timeRemaining)
        {
            _timeRemaining = timeRemaining;

            if (sigTimeRemainingChanged != null) sigTimeRemainingChanged.Invoke();
        }
    }
}
