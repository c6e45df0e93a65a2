// Stand-in for UnityEngine.Events (the engine is not rebuilt): UnityEvents with the scene's
// persistent calls (a target and a method name, copied and re-pointed by Instantiate as serialized
// data) and runtime listeners (not serialized: a clone starts with none).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	internal class PersistentCall
	{
		[SerializeField] internal Object _target;
		[SerializeField] internal string _methodName;
		// A fixed argument the scene gives the call, as text; empty: the event's own arguments.
		[SerializeField] internal string _argument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> _persistentCalls = new List<PersistentCall>();
		List<Delegate> _listeners = new List<Delegate>();

		internal void AddPersistentCall(Object target, string methodName, string argument)
		{
			_persistentCalls.Add(new PersistentCall { _target = target, _methodName = methodName, _argument = argument });
		}

		// The persistent calls run first, each a public method of its target called by name with as
		// many of the event's arguments as it takes.
		protected void InvokePersistent(params object[] args)
		{
			foreach (var call in _persistentCalls.ToArray())
			{
				if (call._target == null)
				{
					continue;
				}
				var method = call._target.GetType().GetMethod(call._methodName, BindingFlags.Instance | BindingFlags.Public);
				var parameters = method.GetParameters();
				var values = new object[parameters.Length];
				Array.Copy(args, values, Math.Min(args.Length, values.Length));
				if (!string.IsNullOrEmpty(call._argument))
				{
					var type = parameters[0].ParameterType;
					values[0] = type.IsEnum ? Enum.Parse(type, call._argument) : Convert.ChangeType(call._argument, type, System.Globalization.CultureInfo.InvariantCulture);
				}
				try
				{
					method.Invoke(call._target, values);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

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
			return index >= 0 && index < _persistentCalls.Count ? _persistentCalls[index]._target : null;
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
			InvokePersistent();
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
			InvokePersistent(arg0);
			foreach (UnityAction<T0> call in Calls())
			{
				call(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			InvokePersistent(arg0, arg1, arg2);
			foreach (UnityAction<T0, T1, T2> call in Calls())
			{
				call(arg0, arg1, arg2);
			}
		}
	}
}
