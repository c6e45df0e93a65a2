using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the upgrades read from the CSV in file order, applies the bought levels to values by
/// target, re-raises each upgrade's level signals, and saves the levels.
/// </summary>
public class UpgradeManager : SingletonBehaviour<UpgradeManager>
{
	[SerializeField] TextAsset _csvUpgrades;

	List<Upgrade> _upgrades = new List<Upgrade>();

	public static Action<Upgrade> sigUpgradeLevelChanged;
	public static Action<Upgrade, float> sigUpgradeLevelIncremented;
	public static Action<Upgrade> sigUpgradeCompleted;

	public List<Upgrade> Upgrades { get { return _upgrades; } }

	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// Loaded with the buildings, before anything prices a building or a brew.
		AppManager.sigAppMainLoad.Add(LoadUpgrades, 1);
		PersistenceManager.sigSaveState += SaveState;
		// Levels are back before the upgrade screen (1) reads its tier progress.
		PersistenceManager.sigRestoreState.Add(RestoreState, 0);
		PersistenceManager.sigResetState.Add(ResetState, 0);
	}

	// ------------------------------------------------------
	void LoadUpgrades()
	{
		if (_csvUpgrades == null)
		{
			Debug.LogError("UpgradeManager.LoadUpgrades - No upgrades csv specified!");
			return;
		}

		List<Dictionary<string, string>> rows = CSVTools.ParseCSV(_csvUpgrades.text, null);
		for (int i = 0; i < rows.Count; ++i)
		{
			Upgrade upgrade = new Upgrade(rows[i]);
			upgrade.sigLevelChanged += OnLevelChanged;
			upgrade.sigLevelIncremented += OnLevelIncremented;
			_upgrades.Add(upgrade);
		}
	}

	// ------------------------------------------------------
	void SaveState(PersistedState persistedState)
	{
		for (int i = 0; i < _upgrades.Count; ++i)
		{
			persistedState.SetInt("UPGRADE_" + _upgrades[i].Id, _upgrades[i].Level);
		}
	}

	void RestoreState(PersistedState persistedState)
	{
		// Upgrades with no saved level start again at 0.
		for (int i = 0; i < _upgrades.Count; ++i)
		{
			_upgrades[i].SetLevel(persistedState.GetInt("UPGRADE_" + _upgrades[i].Id, 0));
		}
	}

	void ResetState()
	{
		for (int i = 0; i < _upgrades.Count; ++i)
		{
			_upgrades[i].SetLevel(0);
		}
	}

	// ------------------------------------------------------
	/// <summary>
	/// Runs the value through every upgrade of the target in turn; with nothing bought it comes
	/// back unchanged.
	/// </summary>
	public double ApplyUpgrades(UpgradeTarget target, double value)
	{
		for (int i = 0; i < _upgrades.Count; ++i)
		{
			if (_upgrades[i].Target == target)
			{
				value = _upgrades[i].Apply(value);
			}
		}

		return value;
	}

	// ------------------------------------------------------
	void OnLevelChanged(Upgrade upgrade)
	{
		if (sigUpgradeLevelChanged != null) sigUpgradeLevelChanged(upgrade);
	}

	/// <summary>
	/// Only a bought level can complete an upgrade, so a restore does not count completions again.
	/// </summary>
	void OnLevelIncremented(Upgrade upgrade, float price)
	{
		if (sigUpgradeLevelIncremented != null) sigUpgradeLevelIncremented(upgrade, price);

		if (upgrade.Completed && sigUpgradeCompleted != null) sigUpgradeCompleted(upgrade);
	}
}
