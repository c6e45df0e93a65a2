/*
 * Displays one Upgrade in a list row. It binds to the upgrade, listens to its sigLevelChanged so
 * the row redraws on every level change, and fills whichever optional labels, slider, icon and
 * state objects are assigned. Buying goes through IncrementLevel, which passes the cost
 * decrementer's comparison value on as the price.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeListItem : MonoBehaviour, IListItem 
{
	Upgrade _upgrade;

	[SerializeField] MarkupText _nameLabel;
	[SerializeField] MarkupText _descriptionLabel;
	[SerializeField] StatDecrementer _costStatDecrementer;
	[SerializeField] Slider _progressSlider;
	[SerializeField] MarkupText _levelLabel;
	[SerializeField] MarkupText _valueLabel;
	[SerializeField] GameObject _activeObject;
	[SerializeField] GameObject _completedObject;
	[SerializeField] Image _icon;

	public void SetUpgrade(Upgrade upgrade)
	{
		// Re-binding the same upgrade returns early, which also stops the handler from being
		// subscribed twice.
		if(_upgrade == upgrade) return;

		// The old upgrade's handler is removed before the swap, so a pooled row does not keep
		// refreshing for an upgrade it no longer shows.
		if(_upgrade != null) _upgrade.sigLevelChanged -= OnLevelChanged;

		_upgrade = upgrade;

		if(_upgrade != null) _upgrade.sigLevelChanged += OnLevelChanged;

		Refresh();
	}

	public void Clear()
	{
		SetUpgrade(null);
	}

	public void Refresh()
	{
		if(_upgrade == null) return;

		if(_nameLabel != null) _nameLabel.SetLocalizedId(_upgrade.Id);

		if(_descriptionLabel != null) _descriptionLabel.SetText(_upgrade.GetDescription());

		// The cost decrementer is configured only when the cost stat id resolves to a Stat.
		Stat stat = StatsManager.Instance.GetStatById(_upgrade.CostStat);

		if(stat != null)
		{
			float currentCost = _upgrade.GetCurrentCost();

			if(_costStatDecrementer != null)
			{
				_costStatDecrementer.SetStat(_upgrade.CostStat, StatScope.Lifetime);
				// The comparison value set here is the current cost, which IncrementLevel later
				// passes as the price.
				_costStatDecrementer.SetComparisonValue(currentCost);
			}
		}

		if(_progressSlider != null)
		{
			float progress = (float)_upgrade.Level / (float)_upgrade.Levels;
			_progressSlider.value = progress;
		}

		if(_levelLabel != null)
		{
			// Level 3 shows as "x3".
			_levelLabel.Text = "x" + _upgrade.Level;
		}

		if(_valueLabel != null)
		{
			// Totals are scaled by the level, so bump 2 and scale 0.05 at level 4 pass 8 and 0.2,
			// each shown with a sign.
			float bump = _upgrade.Bump * _upgrade.Level;
			float scale = _upgrade.Scale * _upgrade.Level;

			string valueStr = _upgrade.GetDisplayValue(scale, bump, "UNIT_NULL", true);

			_valueLabel.Text = valueStr;
		}

        if(_activeObject != null)
        {
            _activeObject.SetActive(!_upgrade.Completed);
        }

		if(_completedObject != null)
		{
			_completedObject.SetActive(_upgrade.Completed);
		}

		if(_icon != null)
		{
			_icon.sprite = _upgrade.Icon;
		}
	}

	void OnLevelChanged(Upgrade upgrade)
	{
		Refresh();
	}

	public void IncrementLevel()
	{
		if(_upgrade == null) return;

		_upgrade.IncrementLevel(_costStatDecrementer.ComparisonValue);
	}
}
