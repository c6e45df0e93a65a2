/*
 * Tracks the current upgrade tier, saves it through PersistenceManager and publishes tier data to
 * Transient: the tier number, the unlock message, the seller building for the tier, an
 * availability flag and a progress value. It also points the UpgradeList at that tier. Progress is
 * the average completion of the tier's upgrades and is recomputed whenever an upgrade in the
 * current tier changes level. The tier moves forward only through IncrementCurrentTier.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeScreen : MonoBehaviour 
{
	[SerializeField] UpgradeList _upgradeList;

	int _currentTier = 0;

	string _currentTierTransientId = "UPGRADE_TIER";

	/// <summary>
	/// Assigned from a string through an implicit conversion; writing Value publishes progress
	/// under this id.
	/// </summary>
	TransientFloat _tierProgressTransient = "UPGRADE_TIER_PROGRESS";

	/// <summary>
	/// Reused across UpdateTierProgress calls and cleared at the start of each one.
	/// </summary>
	List<Upgrade> _upgradesScratch = new List<Upgrade>();

	void Awake()
	{
		UpgradeManager.sigUpgradeLevelChanged += OnUpgradeLevelChanged;

		AppManager.sigAppMainReady += Init;

		PersistenceManager.sigSaveState += SaveState;
		PersistenceManager.sigRestoreState.Add(RestoreState, 1);
		PersistenceManager.sigResetState.Add(ResetState, 1);
	}

	void Init()
	{
		UpdateTierProgress();

		// A tier restored earlier is kept; only a tier still at 0 is set to 1.
		if(_currentTier == 0)
		{
			SetCurrentTier(1);
		}
	}

	void SaveState(PersistedState persistedState)
	{
		persistedState.SetInt("UPGRADE_TIER", _currentTier);
	}

	void RestoreState(PersistedState persistedState)
	{
		// Defaults to tier 1 when nothing was saved.
		int tier = persistedState.GetInt("UPGRADE_TIER", 1);

		SetCurrentTier(tier);
	}

	void ResetState()
	{
		SetCurrentTier(1);

		// Besides going back to tier 1, reset deletes the stored key.
		PrefsManager.DeleteKey("UPGRADE_TIER");
	}

	void SetCurrentTier(int tier)
	{
		// An unchanged tier republishes nothing and does not refresh the list.
		if(_currentTier != tier)
		{
			_currentTier = tier;

			Transient.SetInt(_currentTierTransientId, _currentTier);

			string tierMessage = LocalizationManager.LocalizeFormat("MENU_COMPLETE_TIER_X_TO_UNLOCK", _currentTier);

			Transient.SetString("UPGRADE_TIER_MESSAGE", tierMessage);

			// A null building for this tier clears PUB_UPGRADE_AVAILABLE.
			Building tierBuilding = BuildingManager.Instance.GetBuilding(BuildingType.BLD_SELLER, _currentTier);		

			Transient.SetObject("UPGRADE_TIER_BUILDING", tierBuilding);

			Transient.SetBool("PUB_UPGRADE_AVAILABLE", tierBuilding != null);

			if(_upgradeList != null) _upgradeList.SetTier(_currentTier);

			UpdateTierProgress();
		}
	}

	public void IncrementCurrentTier()
	{
		// The slot-0 seller is switched to the building looked up with the tier that is still
		// current, before the tier moves on. The ceremony screen appears only when both the
		// instance and the building exist; the tier advances in every case.
		BuildingInstance buildingInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_SELLER, 0);

		if(buildingInstance != null)
		{
			Building oldBuilding = buildingInstance.Building;

			Building newBuilding = BuildingManager.Instance.GetBuilding(BuildingType.BLD_SELLER, _currentTier);

			if(newBuilding != null)
			{
				buildingInstance.SetBuilding(newBuilding);

				BuildingPurchasedScreen.Instance.ShowCeremonyScreen(oldBuilding, newBuilding);
			}
		}

		SetCurrentTier(_currentTier + 1);
	}

	void OnUpgradeLevelChanged(Upgrade upgrade)
	{
		if(upgrade.Tier == _currentTier)
		{
			UpdateTierProgress();
		}
	}

	void UpdateTierProgress()
	{
		float progress = 0;

		_upgradesScratch.Clear();

		var upgrades = UpgradeManager.Instance.Upgrades;

		for(int i = 0; i < upgrades.Count; ++i)
		{
			if(upgrades[i].Tier == _currentTier)
			{
				_upgradesScratch.Add(upgrades[i]);
			}
		}

		if(_upgradesScratch.Count > 0)
		{
			for(int i = 0; i < _upgradesScratch.Count; ++i)
			{
				Upgrade upgrade = _upgradesScratch[i];

				// The cast avoids integer division. With two upgrades at 2/4 and 5/5, progress is
				// (0.5 + 1) / 2 = 0.75. A tier with no upgrades reports 0.
				progress += (float)upgrade.Level / upgrade.Levels;
			}

			progress /= _upgradesScratch.Count;
		}

		_tierProgressTransient.Value = progress;
	}
}
