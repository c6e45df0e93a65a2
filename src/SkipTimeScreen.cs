using System;
using UnityEngine;

/// <summary>
/// Offers to skip a running countdown, read from the transient the caller names: all of it for
/// gold caps (one cap a started minute, taken by the caps button's StatDecrementer) or a set part
/// of it for a watched rewarded video. The skipped time goes back to the caller.
/// </summary>
public class SkipTimeScreen : SingletonBehaviour<SkipTimeScreen>
{
	[SerializeField] MarkupText _titleLabel;
	[SerializeField] MarkupText _timeRemainingLabel;
	[SerializeField] StatDecrementer _capsDecrementer;
	[SerializeField] float _videoAdSkipTime = 600f;

	Screen _screen;
	string _countdownTransientId;
	Action<float, SkipTimeMethod> _onSkip;
	float _timeRemaining;

	public Screen Screen { get { return _screen; } }

	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		_screen = GetComponent<Screen>();
		if (_screen != null)
		{
			_screen.sigHide += OnScreenHide;
		}
	}

	public void ShowWithCountdown(string titleMarkup, string countdownTransientId, Action<float, SkipTimeMethod> onSkip)
	{
		if (_titleLabel != null) _titleLabel.SetText(titleMarkup);

		SetCountdownTransientId(countdownTransientId);
		_onSkip = onSkip;

		ScreenManager.Instance.Push(_screen);
	}

	void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		// A screen pushed on top, such as the video ad, keeps the offer open.
		if (transition == ScreenTransition.Pop)
		{
			SetCountdownTransientId(null);
			_onSkip = null;
		}
	}

	// ------------------------------------------------------
	void SetCountdownTransientId(string id)
	{
		if (_countdownTransientId == id) return;

		if (!string.IsNullOrEmpty(_countdownTransientId))
		{
			Transient.RemoveChangedCallback(_countdownTransientId, OnCountdownChanged);
		}

		_countdownTransientId = id;

		if (!string.IsNullOrEmpty(_countdownTransientId))
		{
			Transient.AddChangedCallback(_countdownTransientId, OnCountdownChanged);
			OnCountdownChanged(_countdownTransientId);
		}
	}

	/// <summary>
	/// Research publishes its countdown as a float, shipments as a double.
	/// </summary>
	void OnCountdownChanged(string id)
	{
		_timeRemaining = Transient.GetType(id) == TransientType.Float ? Transient.GetFloat(id) : (float)Transient.GetDouble(id);

		if (_timeRemainingLabel != null)
		{
			_timeRemainingLabel.SetText(StatsManager.FormatUnitValue("UNIT_RACETIME", _timeRemaining));
		}

		if (_capsDecrementer != null)
		{
			_capsDecrementer.ComparisonValue = Mathf.Ceil(_timeRemaining / 60f);
		}
	}

	// ------------------------------------------------------
	public void SkipWithCaps()
	{
		Skip(_timeRemaining, SkipTimeMethod.Caps);
	}

	public void SkipWithVideoAd()
	{
		Skip(Mathf.Min(_videoAdSkipTime, _timeRemaining), SkipTimeMethod.VideoAd);
	}

	void Skip(float deltaTime, SkipTimeMethod method)
	{
		// Popping drops the callback, so it is kept aside first.
		Action<float, SkipTimeMethod> onSkip = _onSkip;

		ScreenManager.Instance.Pop(_screen);

		if (onSkip != null) onSkip(deltaTime, method);
	}
}
