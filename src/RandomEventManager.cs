/*
 * Builds RandomEvent objects from a CSV on app main load and ticks each of them from the app tick.
 * Each row's type column names the RandomEvent subclass, which is created through its constructor
 * that takes the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomEventManager : SingletonBehaviour<RandomEventManager>
{
    [SerializeField]
    private TextAsset _csvRandomEvents;

    [SerializeField]
    private List<RandomEvent> _randomEvents = new List<RandomEvent>();

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainLoad.Add(MainLoad, 10); //? priority after TownController registers drone events
        AppManager.sigTick += Tick;
    }

    private void MainLoad()
    {
        LoadRandomEvents();
    }


    private void LoadRandomEvents()
    {
        if (_csvRandomEvents == null)
        {
            Debug.LogError("RandomEventManager.LoadRandomEvents - No RandomEvents csv file!");
            return;
        }

        List< Dictionary<string, string>> rows = ParseCSV.parse(_csvRandomEvents.text);

        for (int i = 0; i < rows.Count; i++)
        {
            string type = rows[i]["type"];
            // Type.GetType with a bare name, such as "RandomEvent_Drone", searches the calling
            // assembly and the core library; rows whose type cannot be resolved are skipped
            // without a log.
            Type randomEventType = Type.GetType(type);
            if(randomEventType != null)
            {
                try
                {
                    RandomEvent randomEventInstance = (RandomEvent)Activator.CreateInstance(randomEventType, new object[] { rows[i] });
                    if (randomEventInstance != null)
                    {
                        _randomEvents.Add(randomEventInstance);
                    }
                }
                catch(Exception e)
                {
                    // Failures inside the constructor, such as a bad spawn_chance, arrive here
                    // wrapped by Activator, and only that row is lost.
                    Debug.LogError("RandomEventManager.LoadRandomEvents " + e.ToString());
                }

            }
        } 
    }

    private void Tick(float deltaTime)
    {
        for(int i = 0; i < _randomEvents.Count; i++)
        {
            _randomEvents[i].Tick(deltaTime);
        }
    }
}
