/*
 * A single building row. It shows the name, the stat value after upgrades are applied, the icon
 * and an optional mesh, plus a cost control and a dependency text for buildings that are not
 * current. The building comes either from the owning list through SetBuilding or from a Transient
 * entry that is watched while the row is enabled. While a building is set, the row listens for
 * global upgrade-level changes and redraws when an upgrade targets its building type.
 * PurchaseBuilding only raises sigBuildingPurchased; the listener does the actual purchase.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class BuildingListItem : MonoBehaviour, IListItem 
{
	/// <summary>
	/// When set, the row follows the Transient object stored under this id instead of waiting for
	/// SetBuilding.
	/// </summary>
	[SerializeField] private string _transientId;
	[SerializeField] private MarkupText _nameLabel;
	[SerializeField] private MarkupText _statsLabel;
	/// <summary>
	/// An optional unit that takes the place of the building type's own ValueUnit in the stats
	/// label.
	/// </summary>
	[SerializeField] private string _statUnit;
	[SerializeField] private StatDecrementer _costStatDecrementer;
	[SerializeField] private GameObject _isCurrentObject;
	[SerializeField] private MarkupText _dependenciesLabel;
	[SerializeField] private Image _icon;
	[SerializeField] private MeshFilter _meshFilter;
	[SerializeField] private string _statLabelUnitStyle = "UpgradeStat_Unit";
	[SerializeField] private string _statLabelValueStyle = "UpgradeStat_Value";

	/// <summary>
	/// Raised with the building and the cost held by the cost control; BuildingList subscribes to
	/// it.
	/// </summary>
	public Action<Building, float> sigBuildingPurchased;

	private Building _building;
	private BuildingTypeInfo _buildingTypeInfo;
	private bool _isCurrent;

	public Image Icon { get { return _icon; } }

	private void OnEnable()
	{
		if(!string.IsNullOrEmpty(_transientId))
		{
			Transient.AddChangedCallback(_transientId, OnTransientChanged);
			// Called once right away so the row picks up a value that was stored before it was
			// enabled.
			OnTransientChanged(_transientId);
		}
	}

	private void OnDisable()
	{
		if(!string.IsNullOrEmpty(_transientId))
		{
			Transient.RemoveChangedCallback(_transientId, OnTransientChanged);
		}
	}

	private void OnTransientChanged(string id)
	{
		// Only object-typed entries are read, and the stored id is used rather than the callback
		// argument.
		if(Transient.GetType(_transientId) == TransientType.Object)
		{
			Building building = null;
			building = Transient.GetObject<Building>(_transientId);
			SetBuilding(building);
		}
	}

	public void SetBuilding(Building building)
	{
		if(_building != building)
		{
			if(_building != null)
			{
				// The upgrade subscription exists only while a building is set, so a row that goes
				// from null to a building, or back, adds or removes it exactly once.
				UpgradeManager.sigUpgradeLevelChanged -= OnUpgradeLevelChanged;
			}

			// Type info is reset first so a null building leaves no stale info behind for
			// OnUpgradeLevelChanged.
			_buildingTypeInfo = null;
			_building = building;

			if(_building != null)
			{
				_buildingTypeInfo = BuildingManager.Instance.GetBuildingTypeInfo(_building.Type);
				UpgradeManager.sigUpgradeLevelChanged += OnUpgradeLevelChanged;
			}

			Refresh();
		}
	}

	public void SetIsCurrent(bool isCurrent)
	{
		if(_isCurrent != isCurrent)
		{
			_isCurrent = isCurrent;
			Refresh();
		}
	}

	private void OnUpgradeLevelChanged(Upgrade upgrade)
	{
		if(_buildingTypeInfo == null)
		{
			return;
		}

		if(_buildingTypeInfo.UpgradeTarget == upgrade.Target)
		{
			Refresh();
		}
	}

	public void Clear()
	{
		SetBuilding(null);
	}

	public void Refresh()
	{
		if(_meshFilter != null)
		{
			// The mesh is taken from the first MeshFilter in the building prefab; with no
			// building, prefab or filter, the mesh is cleared.
			GameObject prefab = _building != null ? _building.Prefab : null;
			MeshFilter prefabMeshFilter = prefab != null ? prefab.GetComponentInChildren<MeshFilter>() : null;
			Mesh mesh = prefabMeshFilter != null ? prefabMeshFilter.sharedMesh : null;
			_meshFilter.mesh = mesh;
		}

		if(_building == null)
		{
			return;
		}

		// Both guards leave the labels as they were, so a cleared row keeps its last text.
		if(_buildingTypeInfo == null)
		{
			return;
		}

		if(_nameLabel != null)
		{
			string displayNameLabel = LocalizationManager.Localize(_building.Id);
			_nameLabel.SetText(displayNameLabel);
		}

		if(_statsLabel != null)
		{
			double value = _building.Value;

			// The base value goes through every upgrade for this type's target, so the label shows
			// the boosted stat.
			value = UpgradeManager.Instance.ApplyUpgrades(_buildingTypeInfo.UpgradeTarget, value);

			string statUnit = _buildingTypeInfo.ValueUnit;
			if(!string.IsNullOrEmpty(_statUnit))
			{
				statUnit = _statUnit;
			}

			string statValue = StatsManager.Instance.FormatUnitValueWithStyles(
				statUnit, value,
				_statLabelUnitStyle,
				_statLabelValueStyle);
			
			_statsLabel.SetText(statValue);
		}

		if(_icon != null)
		{
			_icon.sprite = _building.Icon;
		}

		float cost = _building.GetCurrentCost();

		if(_costStatDecrementer != null)
		{
			// Cost controls appear only on rows that are not current.
			_costStatDecrementer.gameObject.SetActive(!_isCurrent);

			if(!_isCurrent)
			{
				_costStatDecrementer.SetStat("STAT_CASH", StatScope.Lifetime);
				_costStatDecrementer.SetComparisonValue(cost);

				bool hasDependencies = BuildingManager.Instance.HasDependencies(_building);
				// When HasDependencies is true the text is blank and the cost control stays
				// usable; when it is false the text from GetDependencyText is shown and
				// ForceDisabled blocks the purchase.
				string dependencyText = hasDependencies ? string.Empty
					: BuildingManager.Instance.GetDependencyText(_building);

				if(_dependenciesLabel != null)
				{
					_dependenciesLabel.SetText(dependencyText);
				}

				_costStatDecrementer.ForceDisabled = !hasDependencies;
			}
		}

		if(_isCurrentObject != null)
		{
			_isCurrentObject.SetActive(_isCurrent);
		}
	}

	public void PurchaseBuilding()
	{
		if(sigBuildingPurchased != null)
		{
			// The price sent is the comparison value that Refresh set to GetCurrentCost for rows
			// that are not current.
			sigBuildingPurchased(_building, _costStatDecrementer.ComparisonValue);
		}
	}
}
