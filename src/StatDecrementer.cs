/*
 * A clickable control that spends an amount of a stat in a given scope. It listens to the stat's
 * changes and marks its PushButton fake-disabled while the stat's value is below the comparison
 * value. It also renders the cost label from that value using the stat's unit. On click it either
 * reports insufficient funds, or takes the amount (or only tests it) and then fires onSuccess and
 * a static signal. The comparison value can follow a TransientFloat through its change callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class StatDecrementer : OnClickHandler
{
	[SerializeField] MarkupText _costLabel;
	[SerializeField] string _costLabelLocalizationId;
	[SerializeField] StatValue _stat;
	[SerializeField] StatScope _scope;

	[SerializeField] bool _useTransient = true;
	[SerializeField] TransientFloat _amountTransient;
	[SerializeField] float _comparisonValue;

	[SerializeField] bool _testOnly;

	PushButton _pushButton;
	bool _insufficientFunds;
	bool _forceDisabled;

	public UnityEvent onSuccess;
	public string analyticId;

	public static System.Action<string, StatInstance, Object, float> sigStatDecremented;
	public static System.Action<StatInstance, float> sigInsufficientFunds;

	public MarkupText CostLabel { get { return (_costLabel); } }
	public string CostLabelLocalizationId { get { return _costLabelLocalizationId; } set { SetCostLabelLocalizationId(value); } }
	public StatValue Stat { get { return (_stat); } }
	public float ComparisonValue { get { return (_comparisonValue); } set { SetComparisonValue(value); } }
	public bool ForceDisabled { get { return (_forceDisabled); } set { SetForceDisabled(value); } }

	protected override void Awake()
	{
		base.Awake();

		_pushButton = GetComponentInChildren<PushButton>();

		// Clearing the id first makes SetStat see a change even though the id is the same, so the
		// change callback does get registered.
		var id = _stat.Id;
		_stat.Id = null;
		SetStat(id, _scope);

		// Only subscribes when a transient is configured.
		if (!string.IsNullOrEmpty(_amountTransient.Id))
		{
			_amountTransient.AddChangedCallback(OnTransientChanged, true);
		}
	}

	private void OnEnable()
	{
		UpdateButton();
	}

	private void OnDestroy()
	{
		// Detaches from the stat instance so it stops calling into a destroyed object.
		if (!string.IsNullOrEmpty(_stat.Id))
		{
			_stat.RemoveChangedCallback(_scope, OnStatChanged);
		}
	}

	void OnStatChanged(StatInstance instance, double value)
	{
		UpdateButton();
	}

	void OnTransientChanged(string id)
	{
		SetComparisonValue(_amountTransient.Value);
	}

	public void SetStat(string id, StatScope scope)
	{
		// The same id and scope is a no-op, so the listener is never added twice.
		if (_stat.Id != id || _scope != scope)
		{
			if (!string.IsNullOrEmpty(_stat.Id))
			{
				_stat.RemoveChangedCallback(_scope, OnStatChanged);
			}

			// The implicit string conversion builds a new StatValue whose instance caches are
			// empty.
			_stat = id;
			_scope = scope;

			if (!string.IsNullOrEmpty(_stat.Id))
			{
				// Passing true runs OnStatChanged at once, which refreshes the button and the
				// label.
				_stat.AddChangedCallback(_scope, OnStatChanged, true);
			}
			UpdateButton();
		}
	}

	void SetCostLabelLocalizationId(string id)
	{
		if (_costLabelLocalizationId != id)
		{
			_costLabelLocalizationId = id;
			RefreshCostLabel();
		}
	}

	public void SetComparisonValue(float comparisonValue)
	{
		if (_comparisonValue != comparisonValue)
		{
			_comparisonValue = comparisonValue;
			UpdateButton();
		}
	}

	float GetComparisonValue()
	{
		float val = _comparisonValue;
		if (_useTransient)
		{
			val = _amountTransient.Value;
		}
		return (val);
	}

	void SetInsufficientFunds(bool insufficientFunds)
	{
		if (_insufficientFunds != insufficientFunds)
		{
			_insufficientFunds = insufficientFunds;

			if (_pushButton != null)
			{
				// While funds are short, clicks still reach OnClick, which raises
				// sigInsufficientFunds instead of spending.
				_pushButton.FakeDisabled = _insufficientFunds;
			}
		}
	}

	void UpdateButton()
	{
		if (string.IsNullOrEmpty(_stat.Id))
		{
			return;
		}
		var statInstance = _stat.GetStatInstance(_scope);
		if (statInstance == null)
		{
			Debug.LogErrorFormat("StatDecrementer - No stat found for {0} scope={1}", _stat.Id, _scope);
			return;
		}
		// Example: a value of 40 against 50 is insufficient, while exactly 50 is enough.
		SetInsufficientFunds(statInstance.Value < _comparisonValue);
		RefreshCostLabel();
	}

	void RefreshCostLabel(StatInstance instance)
	{
		if (_costLabel != null && instance != null && instance.Stat != null)
		{
			// Formats the amount in the stat's unit, then wraps it in the localized template when
			// one is set.
			string text = StatsManager.FormatUnitValue(instance.Stat.UnitId, _comparisonValue);
			if (!string.IsNullOrEmpty(_costLabelLocalizationId))
			{
				text = LocalizationManager.LocalizeFormat(_costLabelLocalizationId, text);
			}
			_costLabel.SetText(text);
		}
	}

	public void RefreshCostLabel()
	{
		var instance = _stat.GetStatInstance(_scope);
		RefreshCostLabel(instance);
	}

	void SetForceDisabled(bool forceDisabled)
	{
		if (_forceDisabled != forceDisabled)
		{
			_forceDisabled = forceDisabled;
			if (_button != null)
			{
				// A disabled button takes no press, and its PushButton draws it disabled.
				_button.interactable = !_forceDisabled;
			}
			UpdateButton();
		}
	}

	protected override void OnClick()
	{
		// Force-disabling blocks both the spend and the insufficient-funds signal.
		if (_forceDisabled)
		{
			return;
		}
		if (_insufficientFunds)
		{
			sigInsufficientFunds?.Invoke(_stat.GetStatInstance(_scope), _comparisonValue);
		}
		else if (_testOnly || _stat.TryTake(_scope, _comparisonValue))
		{
			// With _testOnly, success fires without taking anything from the stat.
			onSuccess.Invoke();
			// Passes the target of onSuccess's first persistent listener as the object the spend
			// applies to.
			sigStatDecremented?.Invoke(analyticId, _stat.GetStatInstance(_scope), onSuccess.GetPersistentTarget(0), _comparisonValue);
		}
	}
}
