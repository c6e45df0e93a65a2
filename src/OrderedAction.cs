using System;
using System.Collections.Generic;

/// <summary>
/// A signal whose handlers run in ascending orderIndex; handlers with the same index run in the
/// order they were added.
/// </summary>
public class OrderedAction
{
	private List<KeyValuePair<int, Action>> _handlers = new List<KeyValuePair<int, Action>>();

	public void Add(Action handler, int orderIndex = 0)
	{
		int ix = _handlers.FindLastIndex(x => x.Key <= orderIndex) + 1;
		_handlers.Insert(ix, new KeyValuePair<int, Action>(orderIndex, handler));
	}
	// ------------------------------------------------------
	public void Invoke()
	{
		// Handlers added while invoking run from the next call.
		foreach (var handler in _handlers.ToArray())
		{
			handler.Value();
		}
	}
}

public class OrderedAction<T>
{
	private List<KeyValuePair<int, Action<T>>> _handlers = new List<KeyValuePair<int, Action<T>>>();

	public void Add(Action<T> handler, int orderIndex = 0)
	{
		int ix = _handlers.FindLastIndex(x => x.Key <= orderIndex) + 1;
		_handlers.Insert(ix, new KeyValuePair<int, Action<T>>(orderIndex, handler));
	}
	// ------------------------------------------------------
	public void Invoke(T arg)
	{
		foreach (var handler in _handlers.ToArray())
		{
			handler.Value(arg);
		}
	}
}

/// <summary>
/// Order indices for OrderedAction; a higher value runs later.
/// </summary>
public static class OrderedActionGroup
{
	public const int MEDIUM = 50;
}

public static class Priority
{
	// Later than the numbered handlers, so a town rebuilt on reset sees the buildings already reset.
	public const int HIGH = 100;
}
