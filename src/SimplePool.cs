using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools GameObjects per prefab: Spawn reuses a despawned clone (or instantiates one), places and
/// activates it; Despawn deactivates a clone for reuse and destroys an object that is no clone.
/// </summary>
public static class SimplePool
{
	private static Dictionary<GameObject, Stack<GameObject>> _free = new Dictionary<GameObject, Stack<GameObject>>();
	private static Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();
	// ------------------------------------------------------
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		Stack<GameObject> free;
		if (!_free.TryGetValue(prefab, out free))
		{
			free = new Stack<GameObject>();
			_free[prefab] = free;
		}
		GameObject go = null;
		// A clone destroyed while despawned is forgotten.
		while (go == null && free.Count > 0)
		{
			go = free.Pop();
		}
		if (go == null)
		{
			go = Object.Instantiate(prefab, position, rotation);
			_prefabOf[go] = prefab;
		}
		else
		{
			go.transform.position = position;
			go.transform.rotation = rotation;
		}
		go.SetActive(true);
		return go;
	}

	public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		return Spawn(prefab.gameObject, position, rotation).GetComponent<T>();
	}
	// ------------------------------------------------------
	public static void Despawn(GameObject go)
	{
		GameObject prefab;
		if (!_prefabOf.TryGetValue(go, out prefab))
		{
			Debug.LogWarning("SimplePool.Despawn: " + go.name + " was not spawned from a pool; destroying it.");
			Object.Destroy(go);
			return;
		}
		go.SetActive(false);
		var free = _free[prefab];
		if (!free.Contains(go))
		{
			free.Push(go);
		}
	}

	public static void Despawn<T>(T item) where T : Component
	{
		Despawn(item.gameObject);
	}
	// ------------------------------------------------------
	public static bool IsPoolMember(GameObject go)
	{
		return _prefabOf.ContainsKey(go);
	}
	// ------------------------------------------------------
	// Makes count clones ahead of use, all despawned.
	public static void Preload(GameObject prefab, int count)
	{
		var clones = new List<GameObject>();
		for (int i = 0; i < count; i++)
		{
			clones.Add(Spawn(prefab, Vector3.zero, Quaternion.identity));
		}
		for (int i = 0; i < clones.Count; i++)
		{
			Despawn(clones[i]);
		}
	}
}
