// Stand-in for UnityEngine.Events (the engine is not rebuilt): UnityEvents with runtime listeners.
// The scene's persistent calls are not kept, so that list is empty.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners, not serialized: a clone made by Instantiate starts with none.
		List<Delegate> _listeners = new List<Delegate>();

		protected void AddCall(Delegate call)
		{
			if (call != null)
			{
				_listeners.Add(call);
			}
		}

		protected void RemoveCall(Delegate call)
		{
			_listeners.RemoveAll(d => d.Equals(call));
		}

		// A copy, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Calls()
		{
			return _listeners.ToArray();
		}

		public Object GetPersistentTarget(int index)
		{
			return null;
		}
	}

	// ------------------------------------------------------
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in Calls())
			{
				call();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Calls())
			{
				call(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			AddCall(call);
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (UnityAction<T0, T1, T2> call in Calls())
			{
				call(arg0, arg1, arg2);
			}
		}
	}
}
