using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of clones of one prefab. Take gives null while there is no prefab. Activating and
/// placing the clones is left to the callers (after Take, or in InitFunc and ClearFunc).
/// </summary>
public class PrefabPool<T> : TypedPool<T, List<T>> where T : Component
{
	private T _prefab;

	public T Prefab { get { return _prefab; } }

	public PrefabPool(T prefab) : base(true)
	{
		_prefab = prefab;
	}
	// ------------------------------------------------------
	protected override T Create()
	{
		return _prefab != null ? UnityEngine.Object.Instantiate(_prefab) : null;
	}
	// ------------------------------------------------------
	// Free clones of an earlier prefab are dropped, so Take only hands out clones of this one.
	public void SetPrefab(T prefab)
	{
		if (_prefab != prefab)
		{
			_prefab = prefab;
			ClearFree();
		}
	}
}

/// <summary>
/// One PrefabPool per prefab, with all taken instances listed together in Active.
/// </summary>
public class MultiPrefabPool<T> where T : Component
{
	private Dictionary<T, PrefabPool<T>> _pools = new Dictionary<T, PrefabPool<T>>();
	private Dictionary<T, T> _prefabs = new Dictionary<T, T>();
	private List<T> _active = new List<T>();

	public Action<T> ClearFunc;

	public List<T> Active { get { return _active; } }
	// ------------------------------------------------------
	public T Take(T prefab)
	{
		PrefabPool<T> pool = GetPrefabPool(prefab);
		if (pool == null)
		{
			pool = new PrefabPool<T>(prefab);
			pool.ClearFunc = x => { if (ClearFunc != null) ClearFunc(x); };
			_pools[prefab] = pool;
		}
		T instance = pool.Take();
		if (instance != null)
		{
			_prefabs[instance] = prefab;
			_active.Add(instance);
		}
		return instance;
	}
	// ------------------------------------------------------
	// An instance that is not active is ignored.
	public void Return(T instance)
	{
		if (!_active.Remove(instance))
		{
			return;
		}
		_pools[_prefabs[instance]].Return(instance);
	}
	// ------------------------------------------------------
	public void Clear()
	{
		for (int i = _active.Count - 1; i >= 0; i--)
		{
			Return(_active[i]);
		}
	}
	// ------------------------------------------------------
	public T GetPrefab(T instance)
	{
		T prefab;
		return _prefabs.TryGetValue(instance, out prefab) ? prefab : null;
	}
	// ------------------------------------------------------
	public PrefabPool<T> GetPrefabPool(T prefab)
	{
		PrefabPool<T> pool;
		return prefab != null && _pools.TryGetValue(prefab, out pool) ? pool : null;
	}
}
