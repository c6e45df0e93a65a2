/*
 * Holds one row of the building-slots CSV: the type's id, its slot count, its value unit, the
 * upgrade target that scales its value, whether a slot may stay empty, and the types it depends
 * on. All fields are parsed once in the constructor and exposed through getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingTypeInfo
{
	[SerializeField]
	private string _id;
	[SerializeField]
	private BuildingType _type;
	[SerializeField]
	private int _slotsCount;
	[SerializeField]
	private string _valueUnit;
	[SerializeField]
	private UpgradeTarget _upgradeTarget;
	[SerializeField]
	private bool _canBeEmpty;
	[SerializeField]
	private List<BuildingType> _dependencies = new List<BuildingType>();

	public BuildingTypeInfo(Dictionary<string, string> row)
	{
		_id = row["id"];
		// The id must be spelled exactly as a BuildingType name, or Enum.Parse throws; the same
		// rule holds for upgrade_target.
		_type = (BuildingType)Enum.Parse(typeof(BuildingType), _id);
		_slotsCount = int.Parse(row["slots_count"]);
		// Only the exact string "yes" allows the type to be empty; any other value, including
		// "Yes", means false.
		_canBeEmpty = row["can_be_empty"] == "yes";
		_valueUnit = row["value_unit"];
		_upgradeTarget = (UpgradeTarget)Enum.Parse(typeof(UpgradeTarget), row["upgrade_target"]);

		// Just need to take the first dependency
		string dependencies = row["dependencies"];
		if (!string.IsNullOrEmpty(dependencies))
		{
			string[] split = row["dependencies"].Split(',');
			for(int i = 0; i < split.Length; i++)
			{
				BuildingType buildingType = (BuildingType)Enum.Parse(typeof(BuildingType), split[0]);
				_dependencies.Add(buildingType);
			}
		}
	}

	public string Id {get{return _id;}}
	public BuildingType Type {get{return _type;}}
	public int SlotsCount {get{return _slotsCount;}}
	public string ValueUnit {get{return _valueUnit;}}
	public UpgradeTarget UpgradeTarget {get{return _upgradeTarget;}}
	public bool CanBeEmpty {get{return _canBeEmpty;}}
	public List<BuildingType> Dependencies {get{return _dependencies;}}
}
