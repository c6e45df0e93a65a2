/*
 * Maps string ids to groups of GameObjects listed in the Inspector, so callers such as animation
 * events can switch a whole group on or off by id. Awake copies the list into a dictionary, so
 * lookups only work after Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationEventSystem : MonoBehaviour
{
    Dictionary<string, ObjectCollection> dictOfObjects = new Dictionary<string, ObjectCollection>();

    public List<ObjectCollection> objectsList = new List<ObjectCollection>();

    [System.Serializable]
    public class ObjectCollection
    {
        public string id;
        public List<GameObject> listOfGameObjects;
    }

    private void Awake()
    {
        for (int i = 0; i < objectsList.Count; i++)
        {
            // Dictionary.Add throws when two entries share an id, so every id in objectsList must
            // be unique.
            dictOfObjects.Add(objectsList[i].id, objectsList[i]);
        }
    }

    public void DisableObjects(string id)
    {
        ActivateDeactivateObjects(id, false);
    }

    public void EnableObjects(string id)
    {
        ActivateDeactivateObjects(id, true);
    }

    void ActivateDeactivateObjects(string id, bool activate)
    {
        // An unknown id does nothing instead of throwing.
        if (!HadKey(id))
        {
            return;
        }

        ObjectCollection collection = dictOfObjects[id];
        List<GameObject> objList = collection.listOfGameObjects;

        for (int i = 0; i < objList.Count; i++)
        {
            objList[i].SetActive(activate);
        }
    }

    private bool HadKey(string key)
    {
        return dictOfObjects.ContainsKey(key);
    }
}
