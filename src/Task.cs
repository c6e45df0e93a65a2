/*
 * Defines a task as an id plus a list of stat conditions read from one CSV row. InitFromDictionary
 * reads numbered column groups, Param1, Param2 and so on. Each group names a stat, a min and max
 * range and a comparison, and the stat is checked through StatsManager. TaskInstance later turns
 * the range into a target value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Task
{
	[Serializable]
	public class Parameter
	{
		public enum CriteriaType
		{
			LessThan, LessThanOrEquals, Equals, GreaterThan, GreaterThanOrEquals
		}

		[SerializeField] private string 		_statId;
		[SerializeField] private float			_min;
		[SerializeField] private float			_max;
		[SerializeField] private CriteriaType	_criteria;		

		public Parameter(string statId, float min, float max, CriteriaType criteria)
		{
			_statId = statId;
			_min = min;
			_max = max;
			_criteria = criteria;
		}

		public string StatId { get { return _statId; } }
		public float Min { get { return _min; } }
		public float Max { get { return _max; } }
		public CriteriaType Criteria { get { return _criteria; } }
	}

	[SerializeField] private string 				_id;
	[SerializeField] private  List<Parameter> 		_parameters = new List<Parameter>();
	
	public string Id{ get { return _id; } }
	public List<Parameter> Parameters{ get { return _parameters; } }

	public bool InitFromDictionary(Dictionary<string, string> dict)
	{
		bool success = true;

		_id = dict["Id"];
		// Reading stops at the first missing or empty ParamNStat column. With Param1 and Param3
		// set and Param2 empty, only Param1 is read.
		for(int i=0; dict.ContainsKey("Param" + (i+1) + "Stat") && dict["Param" + (i+1) + "Stat"].Length > 0; i++)
		{
			string statId = dict["Param" + (i+1) + "Stat"];	
			Stat stat = SingletonBehaviour<StatsManager>.Instance.GetStatById(statId);
			if(stat == null)
			{
				Debug.LogError("Task " + _id + " is referencing missing stat " + statId);
				success = false;
				// A missing stat stops reading and makes the method return false. Parameters added
				// before it are kept.
				break;
			}

			float min = float.Parse(dict["Param" + (i+1) + "Min"], System.Globalization.CultureInfo.InvariantCulture);
			float max = float.Parse(dict["Param" + (i+1) + "Max"], System.Globalization.CultureInfo.InvariantCulture);
			Parameter.CriteriaType criteria = (Parameter.CriteriaType)Enum.Parse(typeof(Parameter.CriteriaType), dict["Param" + (i+1) + "Criteria"]);

			Parameter p = new Parameter(statId, min, max, criteria);
			_parameters.Add(p);
		}

		return success;
	}
}
