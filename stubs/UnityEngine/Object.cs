// Stand-in for UnityEngine.Object (the engine is not rebuilt): identity, names, Unity's "== null
// after Destroy" rule, Destroy at the end of the frame, Instantiate and the object queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		readonly int _instanceId = ++s_nextId;
		string _name = "";
		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return _instanceId;
		}

		public override int GetHashCode()
		{
			return _instanceId;
		}

		public override bool Equals(object other)
		{
			if (other is Object o)
			{
				return this == o;
			}
			return other == null && IsDead(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsDead(Object o)
		{
			return ReferenceEquals(o, null) || o._destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aDead = IsDead(a);
			bool bDead = IsDead(b);
			if (aDead || bDead)
			{
				return aDead && bDead;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsDead(o);
		}

		// ------------------------------------------------------
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsDead(obj))
			{
				Lifecycle.QueueDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsDead(obj))
			{
				Lifecycle.DestroyNow(obj);
			}
		}

		/// <summary>
		/// The body is empty in this stub, so nothing is marked. Unity keeps the target's root
		/// object alive when a new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		// ------------------------------------------------------
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, worldPositionStays, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, Tuple.Create(position, rotation));
		}

		// ------------------------------------------------------
		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in Lifecycle.SceneObjects(type, false))
			{
				return o;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var result = new List<T>();
			foreach (var o in Lifecycle.SceneObjects(typeof(T), false))
			{
				result.Add((T)o);
			}
			return result.ToArray();
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class ScriptableObject : Object
	{
	}
}
