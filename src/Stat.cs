/*
 * Serializable definition of a stat: its id, the id of the unit that formats it, and how updates
 * combine with its stored value.
 */
using System;
using UnityEngine;

[Serializable]
public class Stat
{
	/// <summary>
	/// Decides how StatInstance.Update merges a new value and which default an unset instance
	/// starts from.
	/// </summary>
	public enum Type
	{
		Incremental = 0,
		Min = 1,
		Max = 2,
		Value = 3,
	}

	[SerializeField] string _id;
	[SerializeField] string _unitId;
	[SerializeField] Type _statType;

	public Stat(string id, string unitId, Type statType)
	{
		_id = id;
		_unitId = unitId;
		_statType = statType;
	}

	public string Id { get { return _id; } }
	public string UnitId { get { return _unitId; } }
	public Type StatType { get { return _statType; } }
}
