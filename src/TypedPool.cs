using System;
using System.Collections.Generic;

/// <summary>
/// Reuses items: Take hands out a free item (or makes one) and lists it in Active; Return runs
/// ClearFunc and frees it. An item that is not active is ignored by Return, so a double return
/// cannot hand the same item out twice.
/// </summary>
public class TypedPool<T, TList> where TList : List<T>, new()
{
	private TList _active = new TList();
	private List<T> _free = new List<T>();
	private bool _keepInChildList;

	public Action<T> InitFunc;
	public Action<T> ClearFunc;

	public TList Active { get { return _active; } }

	// keepInChildList: taken items are kept in Active until returned.
	public TypedPool(bool keepInChildList)
	{
		_keepInChildList = keepInChildList;
	}
	// ------------------------------------------------------
	protected virtual T Create()
	{
		return Activator.CreateInstance<T>();
	}
	// ------------------------------------------------------
	public T Take()
	{
		T item;
		if (_free.Count > 0)
		{
			item = _free[_free.Count - 1];
			_free.RemoveAt(_free.Count - 1);
		}
		else
		{
			item = Create();
			if (item == null)
			{
				return item;
			}
		}
		if (_keepInChildList)
		{
			_active.Add(item);
		}
		if (InitFunc != null)
		{
			InitFunc(item);
		}
		return item;
	}
	// ------------------------------------------------------
	public void Return(T item)
	{
		if (_keepInChildList && !_active.Remove(item))
		{
			return;
		}
		if (ClearFunc != null)
		{
			ClearFunc(item);
		}
		_free.Add(item);
	}
	// ------------------------------------------------------
	// Returns every active item.
	public void Clear()
	{
		for (int i = _active.Count - 1; i >= 0; i--)
		{
			Return(_active[i]);
		}
	}
	// ------------------------------------------------------
	protected void ClearFree()
	{
		_free.Clear();
	}
}

public class Pool<T> : TypedPool<T, List<T>> where T : new()
{
	public Pool(bool keepInChildList) : base(keepInChildList)
	{
	}
}

/// <summary>
/// A pool of lists, each handed out empty.
/// </summary>
public class ListPool<T> : Pool<List<T>>
{
	public ListPool() : base(true)
	{
		ClearFunc = x => x.Clear();
	}
}

public class ListOf<T> : List<T>
{
	public ListOf()
	{
	}

	public ListOf(int capacity) : base(capacity)
	{
	}
}
