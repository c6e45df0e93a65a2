/*
 * A UI row for one building slot that mirrors a BuildingInstance. It listens to the instance's
 * change signal and redraws the nested BuildingListItem, the empty and occupied slot controls, the
 * title and upgrade labels and the badge counting purchasable upgrades. It can open the upgrade
 * screen, or move the slot straight to the next building in its type and play the purchase
 * ceremony. When flagged standalone, it binds itself to slot 0 of its building type once the app
 * signals that it is ready.
 */
using UnityEngine;

public class BuildingInstanceListItem : MonoBehaviour, IListItem
{
	/// <summary>
	/// When true, Awake waits for the app-ready signal and then binds this row to slot 0 of
	/// _buildingType, so no list has to call SetBuildingInstance.
	/// </summary>
	[SerializeField] private bool _initStandalone = false;
	[SerializeField] private BuildingType _buildingType;
	[SerializeField] protected BuildingListItem _buildingListItem;
	[SerializeField] private GameObject _emptySlotControls;
	[SerializeField] private GameObject _notEmptySlotControls;
	[SerializeField] private MarkupText _titleLabel;
	[SerializeField] private MarkupText _upgradeLabel;
	[SerializeField] private GameObject _upgradesAvailableObject;
	[SerializeField] private MarkupText _upgradesAvailableLabel;

	protected BuildingInstance _buildingInstance;

	public BuildingInstance BuildingInstance { get { return _buildingInstance; } }

	private void Awake()
	{
		if(_initStandalone)
		{
			AppManager.sigAppMainReady += Init;
		}
	}

	private void OnDestroy()
	{
		// Removing a handler that was never added is harmless for a C# event, so this runs even
		// when _initStandalone is false.
		AppManager.sigAppMainReady -= Init;
	}

	protected virtual void OnEnable()
	{
		Refresh();
	}

	private void Init()
	{
		BuildingInstance buildingInstance = BuildingManager.Instance.GetBuildingInstance(_buildingType, 0);
		SetBuildingInstance(buildingInstance);
	}

	public virtual void SetBuildingInstance(BuildingInstance buildingInstance)
	{
		// Reassigning the same instance is a no-op, which keeps the change handler from being
		// added twice.
		if(_buildingInstance != buildingInstance)
		{
			if(_buildingInstance != null)
			{
				// The change subscription moves from the old instance to the new one, so only the
				// bound instance can trigger Refresh.
				_buildingInstance.sigBuildingChanged -= OnBuildingChanged;
			}
			_buildingInstance = buildingInstance;
			if(_buildingInstance != null)
			{
				_buildingInstance.sigBuildingChanged += OnBuildingChanged;
			}
			Refresh();
		}
	}

	public virtual void Clear()
	{
		SetBuildingInstance(null);
	}

	private void OnBuildingChanged(BuildingInstance instance, Building building)
	{
		Refresh();
	}

	public virtual void Refresh()
	{
		// A bound instance with no building counts as an empty slot, the same as having no
		// instance.
		Building building = _buildingInstance != null ? _buildingInstance.Building : null;
		bool isBuildingEmpty = building == null;

		if(_buildingListItem != null)
		{
			_buildingListItem.SetBuilding(building);
			_buildingListItem.gameObject.SetActive(!isBuildingEmpty);
		}
		
		if(_emptySlotControls != null)
		{
			_emptySlotControls.SetActive(isBuildingEmpty);
		}
		if(_notEmptySlotControls != null)
		{
			_notEmptySlotControls.SetActive(!isBuildingEmpty);
		}

		// Slot visibility is already set for the empty case; the labels and badge below need an
		// instance, though an instance whose Building is null still gets them.
		if(_buildingInstance == null)
		{
			return;
		}

		string buildingLabel = LocalizationManager.Localize(_buildingInstance.BuildingType.ToString());
		if(_titleLabel != null)
		{
			_titleLabel.SetText(buildingLabel);
		}
		if(_upgradeLabel != null)
		{
			string upgradeLabel = LocalizationManager.LocalizeFormat("MENU_BUILDING_UPGRADES", buildingLabel);
			_upgradeLabel.SetText(upgradeLabel);
		}

		int upgradePurchasableCount = _buildingInstance.GetUpgradesPurchasableCount();
		if(_upgradesAvailableObject != null)
		{
			// The badge object appears only for a count above zero, while its label is written
			// even when the count is 0.
			_upgradesAvailableObject.SetActive(upgradePurchasableCount > 0);
		}
		if(_upgradesAvailableLabel != null)
		{
			_upgradesAvailableLabel.SetText(upgradePurchasableCount.ToString());
		}
	}

	public void ShowBuildingUpgradeScreen()
	{
		if(_buildingInstance != null)
		{
			BuildingUpgradeScreen.Instance.Show(_buildingInstance);
		}
	}

	public void UpgradeToNextBuilding()
	{
		if(_buildingInstance != null)
		{
			// The old building is captured before SetBuilding replaces it, so the ceremony can
			// animate from the old value to the new one.
			Building prevBuilding = _buildingInstance.Building;
			Building nextBuilding = BuildingManager.Instance.GetBuilding(
				_buildingInstance.BuildingType,
				_buildingInstance.BuildingIndex + 1);
			if(nextBuilding != null)
			{
				_buildingInstance.SetBuilding(nextBuilding);
				BuildingPurchasedScreen.Instance.ShowCeremonyScreen(prevBuilding, nextBuilding);
			}
		}
	}
}
