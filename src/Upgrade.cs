/*
 * Wraps one upgrade that is built from a string-keyed table row, parsed with invariant culture,
 * and that holds its own current level. Cost grows geometrically with level, and the effect
 * applied to a value grows linearly with level. Every level change raises sigLevelChanged.
 * IncrementLevel also updates a stat and then raises sigLevelIncremented with the price it was
 * given.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

[System.Serializable]
public class Upgrade 
{
	string _id;
	int _levels;
	int _tier;
	float _cost;
	float _costScale;
	string _costStat;
	float _bump;
	float _scale;
	string _bumpUnit;
	Sprite _icon;
	UpgradeTarget _target;

	[SerializeField]
	int _level;

	public System.Action<Upgrade> sigLevelChanged;
	public System.Action<Upgrade, float> sigLevelIncremented;

	public Upgrade(Dictionary<string, string> row)
	{
		_id = row["id"];
		_levels = int.Parse(row["levels"], CultureInfo.InvariantCulture);
		_tier = int.Parse(row["tier"], CultureInfo.InvariantCulture);
		_bump = float.Parse(row["bump"], CultureInfo.InvariantCulture);
		// The percent column is turned into a fraction, so "25" is stored as 0.25.
		_scale = float.Parse(row["percent"], CultureInfo.InvariantCulture) / 100f;
		_cost = float.Parse(row["cost"], CultureInfo.InvariantCulture);
		_costScale = float.Parse(row["cost_scale"], CultureInfo.InvariantCulture);
		_costStat = row["cost_stat"];
		_bumpUnit = row["bump_unit"];
		
		string iconPath = row["icon"];
		_icon = SpriteManager.FindSprite(iconPath, true);

		// Enum.Parse matches the member name case-sensitively and throws if the target text names
		// no member of UpgradeTarget.
		_target = (UpgradeTarget)System.Enum.Parse(typeof(UpgradeTarget), row["target"]);
	}

	public string Id { get { return _id; } }
	public int Levels { get { return _levels; } }
	public int Tier { get { return _tier; } }
	public float Cost { get { return _cost; } }
	public float CostScale { get { return _costScale; } }
	public string CostStat { get { return _costStat; } }
	public float Bump { get { return _bump; } }
	public float Scale { get { return _scale; } }
	public string BumpUnit { get { return _bumpUnit; } }
	public Sprite Icon { get { return _icon; } }
	public UpgradeTarget Target { get { return _target; } }

	public int Level { get { return _level; } }
	/// <summary>
	/// Uses &gt;= so a level above the cap still counts as complete; an upgrade with zero levels is
	/// complete at level 0.
	/// </summary>
	public bool Completed { get { return _level >= _levels; } }

	public string GetDescription()
	{
		string str = GetDisplayValue(_scale, _bump, _bumpUnit, false);

		return LocalizationManager.LocalizeFormat(_id + "_DESC", str);
	}

	public float GetCurrentCost()
	{
		return GetCostForLevel(_level);
	}

	/// <summary>
	/// Multiplies the base cost by the scale once per level: cost 10, scale 1.5, level 2 gives 10 ×
	/// 1.5 × 1.5 = 22.5. Level 0 or below returns the base cost.
	/// </summary>
	public float GetCostForLevel(int level)
	{
		float cost = _cost;

		for(int i = 1; i <= level; ++i)
		{
			cost *= _costScale;
		}

		return cost;
	}

	public double GetCurrentValue()
	{
		// Applying to 1 gives the total multiplier plus the total bump at the current level.
		return Apply(1);
	}

	/// <summary>
	/// The percent part comes first and the bump part follows with its own unit; a zero part is
	/// left out, so both zero gives an empty string. The formatter always gets the magnitude, and
	/// the sign is prepended only when useSigns is set.
	/// </summary>
	public string GetDisplayValue(float scale, float bump, string bumpUnit, bool useSigns)
	{
		string str = string.Empty;

		if(scale != 0)
		{
			if(useSigns) str += scale > 0 ? "+" : "-";

			str += StatsManager.FormatUnitValue("UNIT_PERCENT", Mathf.Abs(scale));
		}

		if(bump != 0)
		{
			if(useSigns) str += bump > 0 ? "+" : "-";

			str += StatsManager.FormatUnitValue(bumpUnit, Mathf.Abs(bump));
		}

		return str;
	}

	public void SetLevel(int level)
	{
		// Setting the same level returns early, so listeners are not notified.
		if(_level == level) return;

		_level = level;

		if(sigLevelChanged != null) sigLevelChanged(this);
	}

	public void IncrementLevel(float price)
	{
		// At the cap nothing happens: the level, the stat and both signals are left untouched.
		if(_level >= _levels) return;
	
		SetLevel(_level + 1);

		StatsManager.UpdateStat("STAT_PIGGY_BANK", 1);

		if(sigLevelIncremented != null) sigLevelIncremented(this, price);
	}

    public double Apply(double value)
    {
        // For value 100, scale 0.1, bump 5 and level 3: 100 × (1 + 0.3) + 5 × 3 = 145.
        return (value * (1f + (_scale * _level))) + (_bump * _level);
    }
}
