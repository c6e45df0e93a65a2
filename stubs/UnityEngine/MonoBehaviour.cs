// Stand-in for UnityEngine.Behaviour, MonoBehaviour, coroutines and the yield instructions (the
// engine is not rebuilt): enabled state, coroutines resumed by the frame loop, Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					Lifecycle.EnabledChanged(this);
				}
			}
		}

		internal void SetEnabledSilently(bool value)
		{
			_enabled = value;
		}

		public bool isActiveAndEnabled
		{
			get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; }
		}
	}

	// ------------------------------------------------------
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;
		internal bool _enableSent;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			// A null routine is pushed and reaches Step, where MoveNext throws a
			// NullReferenceException. Step logs it and finishes the coroutine, and a Coroutine
			// that is already Done is returned. Unity's StartCoroutine instead throws
			// NullReferenceException to the caller.
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (IEnumerator)Lifecycle.CallByName(this, methodName, value);
			// On an inactive object this returns null without logging anything, and CallByName has
			// already run the named method by then. The IEnumerator overload above logs an error
			// in this case, as Unity does.
			return gameObject.activeInHierarchy ? Coroutines.Start(this, routine, methodName) : null;
		}

		public void StopCoroutine(Coroutine routine)
		{
			Coroutines.Stop(this, c => c == routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutines.Stop(this, c => c.Routine == routine);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, c => c.MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.Stop(this, c => true);
		}

		// ------------------------------------------------------
		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time);
		}
	}

	// ------------------------------------------------------
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal string MethodName;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal object Waiting;
		internal float WaitUntilTime;
		internal bool Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;

		public WaitUntil(Func<bool> predicate)
		{
			_predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !_predicate(); }
		}
	}

	// ------------------------------------------------------
	// Runs coroutines: a step runs at once when started, then each one resumes at the point of the
	// frame that its yield asks for. A yielded IEnumerator runs nested; a yielded Coroutine is awaited.
	internal static class Coroutines
	{
		internal enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
			c.Stack.Push(routine);
			s_running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var c in s_running.ToArray())
			{
				if (c.Owner == (object)owner && match(c))
				{
					Finish(c);
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		static void Finish(Coroutine c)
		{
			c.Done = true;
			s_running.Remove(c);
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			var w = c.Waiting;
			switch (w)
			{
				case null:
					return phase == Phase.Update;
				case WaitForFixedUpdate _:
					return phase == Phase.Fixed;
				case WaitForEndOfFrame _:
					return phase == Phase.EndOfFrame;
				case WaitForSeconds _:
					return phase == Phase.Update && Time.time >= c.WaitUntilTime;
				case Coroutine other:
					return phase == Phase.Update && other.Done;
				default:
					return phase == Phase.Update;
			}
		}

		internal static void Resume(Phase phase)
		{
			foreach (var c in s_running.ToArray())
			{
				if (!c.Done && Ready(c, phase))
				{
					Step(c);
				}
			}
		}

		// Advances a coroutine until it yields something to wait for, or ends.
		static void Step(Coroutine c)
		{
			while (!c.Done)
			{
				if (Object.IsDead(c.Owner))
				{
					Finish(c);
					return;
				}
				var top = c.Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (!more)
				{
					c.Stack.Pop();
					if (c.Stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested)
				{
					c.Stack.Push(nested);
					continue;
				}
				c.Waiting = y;
				if (y is WaitForSeconds wait)
				{
					c.WaitUntilTime = Time.time + wait.Seconds;
				}
				return;
			}
		}
	}

	// ------------------------------------------------------
	// Invoke by method name (private methods too), on scaled game time.
	internal static class Invokes
	{
		class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
		}

		static readonly List<Entry> s_entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float delay)
		{
			s_entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + delay });
		}

		internal static void Cancel(MonoBehaviour owner)
		{
			s_entries.RemoveAll(e => e.Owner == (object)owner);
		}

		internal static void Run()
		{
			foreach (var e in s_entries.ToArray())
			{
				if (!s_entries.Contains(e) || e.Time > UnityEngine.Time.time)
				{
					continue;
				}
				s_entries.Remove(e);
				if (!Object.IsDead(e.Owner))
				{
					Lifecycle.CallByName(e.Owner, e.Method, null);
				}
			}
		}
	}
}
