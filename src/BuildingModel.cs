/*
 * Holds a building type, slot and indicator prefab set in the Inspector, and subscribes in Awake
 * to BuildingManager's static building-changed signal.
 */
using UnityEngine;

public class BuildingModel : MonoBehaviour 
{
	[SerializeField] private BuildingType _buildingType;
	[SerializeField] private int _buildingSlot;
	[SerializeField] private GameObject _indicatorPrefab;

	private void Awake()
	{
		BuildingManager.sigBuildingChanged += OnBuildingChanged;
	}
	
	private void OnBuildingChanged(BuildingInstance instance, Building building)
	{
	}
}
