// Stand-in for the engine's scene and player loop (the engine is not rebuilt): it keeps the scene's
// objects and sends the MonoBehaviour messages in Unity's order (Awake when first active, OnEnable,
// OnDisable, Start before the first Update, FixedUpdate, Update, LateUpdate, OnDestroy), catching
// and logging a message's exception as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// ------------------------------------------------------
		internal static void AddRoot(GameObject go)
		{
			if (!go._isAsset && !s_roots.Contains(go))
			{
				s_roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			s_roots.Remove(go);
		}

		internal static int RootIndex(GameObject go)
		{
			return s_roots.IndexOf(go);
		}

		internal static List<GameObject> Roots()
		{
			return new List<GameObject>(s_roots);
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			foreach (var root in Roots())
			{
				foreach (var go in Subtree(root))
				{
					yield return go;
				}
			}
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			var list = new List<GameObject>();
			AddSubtree(root.transform, list);
			return list;
		}

		static void AddSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (var child in t._children)
			{
				AddSubtree(child, list);
			}
		}

		internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
		{
			foreach (var go in AllObjects())
			{
				if (!includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (var c in go._components.ToArray())
				{
					if (!c._destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		// ------------------------------------------------------
		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Add(mb);
				Sync(mb);
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
		}

		internal static void ActivationChanged(GameObject go)
		{
			foreach (var o in Subtree(go))
			{
				foreach (var c in o._components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb._destroyed)
					{
						Sync(mb);
					}
					else if (c is Animator animator && !o.activeInHierarchy)
					{
						animator.Rebind();
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb)
			{
				Sync(mb);
			}
		}

		// Sends what a behaviour is owed after its object's activation or its enabled flag changed.
		static void Sync(MonoBehaviour mb)
		{
			var go = mb.gameObject;
			if (go.activeInHierarchy && !mb._awoken)
			{
				mb._awoken = true;
				SendMessageTo(mb, "Awake");
			}
			bool enable = mb.enabled && go.activeInHierarchy && !mb._destroyed;
			if (enable && !mb._enableSent)
			{
				mb._enableSent = true;
				SendMessageTo(mb, "OnEnable");
			}
			else if (!enable && mb._enableSent)
			{
				mb._enableSent = false;
				SendMessageTo(mb, "OnDisable");
			}
			if (!go.activeInHierarchy)
			{
				Coroutines.StopAll(mb);
			}
		}

		// ------------------------------------------------------
		internal static void RunStarts()
		{
			foreach (var mb in s_behaviours.ToArray())
			{
				if (!mb._started && !mb._destroyed && mb._awoken && mb.isActiveAndEnabled)
				{
					mb._started = true;
					SendMessageTo(mb, "Start");
				}
			}
		}

		internal static void Broadcast(string message, object arg = null)
		{
			foreach (var mb in s_behaviours.ToArray())
			{
				if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
				{
					SendMessageTo(mb, message, arg);
				}
			}
		}

		internal static void SendToComponents(GameObject go, string message)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (var c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb && mb._awoken)
				{
					SendMessageTo(mb, message);
				}
			}
		}

		// ------------------------------------------------------
		static MethodInfo FindMethod(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			if (!s_methods.TryGetValue(key, out var method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length <= 1)
						{
							method = m;
							break;
						}
					}
				}
				s_methods[key] = method;
			}
			return method;
		}

		/// <summary>Calls a method by name, private ones too; false when the object has none.</summary>
		internal static bool SendMessageTo(object target, string name, object arg = null)
		{
			var method = FindMethod(target.GetType(), name);
			if (method == null)
			{
				return false;
			}
			try
			{
				method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static object CallByName(object target, string name, object arg)
		{
			var method = FindMethod(target.GetType(), name);
			if (method == null)
			{
				Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " which does not exist.");
				return null;
			}
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// ------------------------------------------------------
		internal static void QueueDestroy(Object obj, float delay)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void ProcessDestroys()
		{
			foreach (var entry in s_destroyQueue.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					s_destroyQueue.Remove(entry);
					if (!Object.IsDead(entry.Key))
					{
						DestroyNow(entry.Key);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				var all = Subtree(go);
				foreach (var o in all)
				{
					foreach (var c in o._components.ToArray())
					{
						if (c is MonoBehaviour mb)
						{
							DestroyBehaviour(mb);
						}
						c._destroyed = true;
					}
				}
				foreach (var o in all)
				{
					o._destroyed = true;
				}
				var parent = go.transform._parent;
				if (parent != null)
				{
					parent._children.Remove(go.transform);
				}
				s_roots.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
					return;
				}
				if (c is MonoBehaviour mb)
				{
					DestroyBehaviour(mb);
				}
				c._destroyed = true;
				c.gameObject._components.Remove(c);
			}
			else
			{
				obj._destroyed = true;
			}
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb._enableSent)
			{
				mb._enableSent = false;
				SendMessageTo(mb, "OnDisable");
			}
			if (mb._awoken)
			{
				SendMessageTo(mb, "OnDestroy");
			}
			Coroutines.StopAll(mb);
			Invokes.Cancel(mb);
			s_behaviours.Remove(mb);
		}
	}
}
