/*
 * Loads task definitions from a CSV asset into a lookup by id and hands out pooled TaskInstance
 * objects for them. Init must run before CreateTaskInstance, because Init builds the pool.
 * CreateTaskInstance sets the task at the given difficulty. It can also show an alert with the
 * task text, which hides on completion.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class TaskManager : Singleton<TaskManager>
{
	public TextAsset 						csvTasks;
	
	public AlertManager						alertManager;
	public AlertPrefab						defaultAlertPrefab;

	private Pool<TaskInstance>				_tasksInstancesPool;
	private Dictionary<string, Task>		_taskLookup = new Dictionary<string, Task>();

	// PUBLIC ///////////////////////////////////////////////////////
	
	public bool Init()
	{
		bool success = false;

		_tasksInstancesPool = new Pool<TaskInstance>(true);
		_tasksInstancesPool.ClearFunc = (TaskInstance taskInstance) => {taskInstance.Clear();};


		if(csvTasks != null)
		{
			success = true;

			var dataList = new List<Dictionary<string,string>>(); 
			ParseCSV.parse(csvTasks.text, dataList);

			for(int i=0; i<dataList.Count; i++)
			{
				Task task = new Task();
				// A task that fails InitFromDictionary is skipped and makes Init return false, but
				// the other rows still load. A repeated id replaces the earlier task.
				if(!task.InitFromDictionary(dataList[i]))
				{
					success = false;
					continue;
				}
				
				_taskLookup[task.Id] = task;
			}
		}
		
		
		return success;
	}
	
	public TaskInstance CreateTaskInstance(string taskId, float difficulty, bool showAlert)
	{
		if(!_taskLookup.ContainsKey(taskId))
		{
			Debug.LogError("No task found for id=" + taskId);
			return null;
		}
		
		Task task = _taskLookup[taskId];
		
		TaskInstance taskInstance = _tasksInstancesPool.Take();
		bool completedOnSet = false;
		// Subscribed before SetTask so that completion raised inside SetTask is seen. The alert
		// does not exist yet at that point, so the flag is used to hide it afterwards.
		taskInstance.sigOnTaskComplete += (item) => { completedOnSet = true; };
		taskInstance.SetTask(task, difficulty);

		if(showAlert)
		{
			AlertPrefab alertPrefab = defaultAlertPrefab;
			if(alertManager != null && alertPrefab != null)
			{
				AlertPrefab alert = alertManager.CreateAlert<AlertPrefab>(alertPrefab, taskInstance.LocalizedText, "", null, 0f);
				taskInstance.sigOnTaskComplete += (item) => { alert.Hide(); };
				if(completedOnSet)
				{
					alert.Hide();
				}
			}
		}
		
		return taskInstance;
	}

	public void DestroyTaskInstance(TaskInstance taskInstance)
	{
		_tasksInstancesPool.Return(taskInstance);
	}
}
