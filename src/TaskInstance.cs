/*
 * Runs one task against live stats. SetTask creates a StatInstance for each task parameter through
 * StatsManager, listens to its changes and computes a target for each parameter from the
 * difficulty. Every stat change rechecks each parameter's comparison and raises sigOnTaskUpdated.
 * The first time all comparisons pass, it latches IsTaskComplete and raises sigOnTaskComplete.
 * Clear returns the stat instances to StatsManager and drops all listeners, and the localized text
 * fills placeholders with the target, current and remaining values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class TaskInstance
{
	[SerializeField] private Task		 _task;
	[SerializeField] private double		 _difficulty;

	/// <summary>
	/// Index-aligned with the task's Parameters and with _targetValues; CheckTaskCompletion pairs
	/// them by position.
	/// </summary>
	[SerializeField] private List<StatInstance>		_statInstances = new List<StatInstance>();
	[SerializeField] private List<double>			_targetValues = new List<double>();

	[SerializeField] private bool		 _isTaskComplete;

	public Action<TaskInstance> sigOnTaskUpdated;
	public Action<TaskInstance> sigOnTaskComplete;

	public TaskInstance()
	{
	}

	/// PROPERTIES ///////////////////////////////////////////////////////

	public Task Task { get { return _task; } }
	public double Difficulty { get{ return _difficulty; } set{ SetDifficulty(value); } }
	public string LocalizedText { get{ return GetLocalizedText(); } }
	public bool IsTaskComplete { get { return _isTaskComplete; } }

	// PUBLIC ///////////////////////////////////////////////////////

	public void Clear()
	{
		// Unsubscribing before destroying stops a destroyed stat instance from calling back into
		// this object.
		for(int i=_statInstances.Count-1; i>=0; i--)
		{
			StatInstance statInstance = _statInstances[i];		
			statInstance.sigOnChanged -= OnStatChanged;
			SingletonBehaviour<StatsManager>.Instance.DestroyStatInstance(statInstance);			
		}
		_statInstances.Clear();

		_task = null;

		sigOnTaskUpdated = null;
		sigOnTaskComplete = null;

		_isTaskComplete = false;
	}

	public void Reset()
	{
		for(int i=_statInstances.Count-1; i>=0; i--)
		{
			StatInstance statInstance = _statInstances[i];	
			statInstance.Reset();
		}
		_isTaskComplete = false;		
	}

	public void SetTask(Task task, double difficulty)
	{
		// Reset only resets the stat instances already held, and SetTask appends new ones after
		// them. An instance should therefore be cleared before it is given another task.
		Reset();
		
		_task = task;
		_difficulty = difficulty;

		// Targets are computed before any stat instance exists, because they depend only on the
		// task and the difficulty.
		UpdateTargetValues();

		if(_task != null)
		{
			for(int i=0; i<_task.Parameters.Count; i++)
			{
				string statId = _task.Parameters[i].StatId;

				StatInstance statInstance = SingletonBehaviour<StatsManager>.Instance.CreateStatInstance(statId);

				statInstance.sigOnChanged += OnStatChanged;

				_statInstances.Add(statInstance);
			}

			// Checking here means a task whose stats already meet the criteria completes during
			// SetTask. TaskManager relies on this to hide its alert.
			CheckTaskCompletion();
		}
	}

	private void UpdateTargetValues()
	{
		_targetValues.Clear();
		if(_task != null)
		{
			for(int i=0; i<_task.Parameters.Count; i++)
			{
				Task.Parameter p = _task.Parameters[i];
				// Linear interpolation. Min 10, Max 50 and difficulty 0.33 give 10 + 40 * 0.33 =
				// 23.2, and an integer unit truncates that to 23.
				double targetValue = (p.Min + (p.Max - p.Min) * _difficulty);
				Stat stat = SingletonBehaviour<StatsManager>.Instance.GetStatById(p.StatId);
				StatUnit statUnit = SingletonBehaviour<StatsManager>.Instance.GetUnit(stat.UnitId);
				if(statUnit.UnitType == StatUnit.Type.Integer)
				{
					targetValue = (int)targetValue;
				}

				_targetValues.Add(targetValue);
			}
		}		
	}	

	public void SetDifficulty(double difficulty)
	{
		// An exactly equal value skips the recompute. Completion is not rechecked here, so new
		// targets take effect on the next stat change.
		if(_difficulty != difficulty)
		{
			_difficulty = difficulty;	
			UpdateTargetValues();		
		}
	}
		     
	private string GetLocalizedText()
	{
		if(_task == null)
		{
			return "NULL";
		}

		StringBuilder sb = new StringBuilder();

		sb.Append(LocalizationManager.Localize(_task.Id));

		for(int i=0; i<_statInstances.Count; i++)
		{
			StatInstance statInstance = _statInstances[i];
			double targetValue = GetTargetValue(i);
			double stateValue = statInstance.Value;
            
			// The value is clamped to the range 0 to target for display, so remaining never shows
			// negative. With target 20 and value 25, it shows 20 and remaining 0.
			if (stateValue < 0) stateValue = 0;
			if (stateValue > targetValue) stateValue = targetValue;
            
			string targetStr = StatsManager.FormatUnitValue(statInstance.Stat.UnitId,targetValue);
			string valueStr = StatsManager.FormatStatValue(statInstance.StatId, stateValue);
			
			double remaining = targetValue - stateValue;
			string remainingStr = StatsManager.FormatUnitValue(statInstance.Stat.UnitId, remaining);

			// Placeholders are one-based: the first parameter uses {1.Target}, {1.Value} and
			// {1.Remaining}.
			sb.Replace("{" + (i+1) + ".Target}", targetStr);
			sb.Replace("{" + (i+1) + ".Value}", valueStr);
			sb.Replace("{" + (i+1) + ".Remaining}", remainingStr);
		}

		return sb.ToString();
	}
    
	private void OnStatChanged(StatInstance statInstance, double value)
	{
		// Once complete, further changes are ignored and no update event fires.
		if(!_isTaskComplete)
		{
			CheckTaskCompletion();
			if(sigOnTaskUpdated != null)
			{
				sigOnTaskUpdated(this);
			}
		}
	}

	public double GetTargetValue(int paramIx)
	{
		double targetValue = 0;
		// An index past the computed targets yields 0 instead of throwing.
		if(paramIx < _targetValues.Count)
		{
			targetValue = _targetValues[paramIx];
		}
		return targetValue;
	}

    private void CheckTaskCompletion()
    {
        bool complete = true;
		for(int i=0; i<_statInstances.Count; i++)
		{
			StatInstance statInstance = _statInstances[i];
			Task.Parameter parameter = _task.Parameters[i];

			double value = statInstance.Value;
			double target = GetTargetValue(i);
			
			// A criteria value that no case matches counts as a pass.
			bool pass = true;
			switch(parameter.Criteria)
			{
				case Task.Parameter.CriteriaType.Equals:
				{
					pass = (value == target);
					break;
				}

				case Task.Parameter.CriteriaType.LessThan:
				{
					pass = (value < target);					
					break;
				}

				case Task.Parameter.CriteriaType.LessThanOrEquals:
				{
					pass = (value <= target);					
					break;
				}

				case Task.Parameter.CriteriaType.GreaterThan:
				{
					pass = (value > target);					
					break;
				}

				case Task.Parameter.CriteriaType.GreaterThanOrEquals:
				{
					pass = (value >= target);					
					break;
				}
			}
			
			// Every parameter must pass. With no parameters, the task counts as complete straight
			// away.
			complete &= pass;
		}

		if(!_isTaskComplete && complete)
		{
			_isTaskComplete = true;
			if(sigOnTaskComplete != null)
			{
				sigOnTaskComplete(this);
			}
		}			
	}
}
