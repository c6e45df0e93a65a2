/*
 * The upgrade picker screen. Show fills the title, binds the BuildingList to the chosen instance,
 * pushes the screen and remembers the building the instance had at that moment. While it is
 * enabled it listens for BuildingManager purchases; on each purchase it pops itself and starts the
 * ceremony from the remembered building to the purchased one. It also records in Transient whether
 * the building mesh should be displayed, which is true only for vehicles.
 */
using UnityEngine;

public class BuildingUpgradeScreen : SingletonBehaviour<BuildingUpgradeScreen> 
{
	[SerializeField] private MarkupText _titleLabel;
	[SerializeField] private BuildingList _buildingList;

	private Screen _screen;
	private Building _prevBuilding;

	protected override void Awake()
	{
		base.Awake();

		InitComponents();
	}

	private void OnEnable()
	{
		BuildingManager.sigBuildingPurchased += OnBuildingPurchased;
	}

	private void OnDisable()
	{
		BuildingManager.sigBuildingPurchased -= OnBuildingPurchased;
	}

	private void InitComponents()
	{
		if(_screen == null)
		{
			_screen = GetComponent<Screen>();
		}
	}

	public void Show(BuildingInstance buildingInstance)
	{
		if(_titleLabel != null)
		{
			string buildingLabel = LocalizationManager.Localize(buildingInstance.BuildingType.ToString());
			string upgradeLabel = LocalizationManager.LocalizeFormat("MENU_BUILDING_UPGRADES", buildingLabel);
			_titleLabel.SetText(upgradeLabel);
		}

		if(_buildingList != null)
		{
			_buildingList.SetBuildingInstance(buildingInstance);
		}

		if(_screen != null)
		{
			ScreenManager.Instance.Push(_screen);
		}

		// Saved so the ceremony can start from the building held before any purchase made on this
		// screen.
		_prevBuilding = buildingInstance.Building;

		bool displayMesh = buildingInstance.BuildingType == BuildingType.BLD_VEHICLE;
		// The flag is true only for BLD_VEHICLE, so other building types show no mesh.
		Transient.SetBool("BUILDING_UPGRADE_DISPLAY_MESH", displayMesh);
	}

	private void OnBuildingPurchased(BuildingInstance buildingInstance, Building building, float price, bool defaultBuilding)
	{
		ShowCeremonyScreen(_prevBuilding, building);
	}

	private void ShowCeremonyScreen(Building prevBuilding, Building newBuilding)
	{
		// This screen is popped before the ceremony is pushed, so the ceremony takes its place on
		// the stack.
		ScreenManager.Instance.Pop();

		BuildingPurchasedScreen.Instance.ShowCeremonyScreen(prevBuilding, newBuilding);
	}
}
