/*
 * Shows a stat's formatted value in the MarkupText on the same object. Update compares the public
 * stat field each frame. When it changes, it moves the sigOnChanged subscription to the new
 * StatInstance and redraws, so the id can be changed at runtime.
 */
using UnityEngine;

[RequireComponent(typeof(MarkupText))]
public class StatText : MonoBehaviour
{
	public string stat;
	/// <summary>
	/// Last applied id. A difference from stat triggers the resubscribe in Update.
	/// </summary>
	string _stat;

	MarkupText _markupText;
	StatInstance _statInstance;

	private void Awake()
	{
		InitComponents();
	}

	void InitComponents()
	{
		if (_markupText == null) _markupText = GetComponent<MarkupText>();
	}

	private void OnDestroy()
	{
		if (_statInstance != null)
		{
			_statInstance.sigOnChanged -= UpdateLabel;
			_statInstance = null;
		}
	}

	private void OnEnable()
	{
		// Runs the id check on enable so the label is correct before the first frame.
		Update();
		if (_statInstance != null)
		{
			UpdateLabel(_statInstance, _statInstance.Value);
		}
	}

	private void Update()
	{
		if (_stat != stat)
		{
			if (_statInstance != null)
			{
				_statInstance.sigOnChanged -= UpdateLabel;
			}

			_stat = stat;
			if (!string.IsNullOrEmpty(_stat))
			{
				_statInstance = StatsManager.Instance.GetStatInstanceById(stat);
				if (_statInstance != null)
				{
					_statInstance.sigOnChanged += UpdateLabel;
					UpdateLabel(_statInstance, _statInstance.Value);
				}
				else
				{
					Debug.LogError("No stat " + stat + " for label " + name);
				}
			}
			else
			{
				_statInstance = null;
			}
		}
	}

	void UpdateLabel(StatInstance statInstance, double value)
	{
		if (_statInstance == null)
		{
			return;
		}

		if (_markupText != null)
		{
			// An unset Min stat shows empty text rather than formatting the 0 that Value reports
			// while unset.
			if (statInstance.HasBeenSet || statInstance.StatType != Stat.Type.Min)
			{
				_markupText.SetText(StatsManager.FormatStatValue(statInstance.StatId, value));
			}
			else
			{
				_markupText.SetText(string.Empty);
			}
		}
	}
}
