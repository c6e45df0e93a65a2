// Stand-in for UnityEngine.GameObject and Component (the engine is not rebuilt): components,
// activation with the lifecycle messages it sends, component queries, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		// A prefab or other asset: it keeps its state but is not in the scene and gets no messages.
		internal bool _isAsset;

		/// <summary>
		/// Any int is stored here, unlike Unity, which refuses a layer outside 0 to 31 and logs an
		/// error.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, Type.EmptyTypes)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			Lifecycle.AddRoot(this);
			foreach (var t in components)
			{
				AddComponent(t);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || _isAsset || _destroyed)
				{
					return false;
				}
				var parent = _transform._parent;
				return parent == null || parent._gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			_activeSelf = value;
			Lifecycle.ActivationChanged(this);
		}

		/// <summary>
		/// Unity also adds a collider that matches the primitive's shape, but this stub adds only a
		/// MeshFilter and a MeshRenderer.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			return go;
		}

		// ------------------------------------------------------
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}

			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(_transform))
				{
					return _transform;
				}
				// A RectTransform takes the plain Transform's place.
				var old = _transform;
				var rt = (Transform)Activator.CreateInstance(type, true);
				rt._gameObject = this;
				rt._parent = old._parent;
				if (rt._parent != null)
				{
					rt._parent._children[rt._parent._children.IndexOf(old)] = rt;
				}
				rt._children.AddRange(old._children);
				foreach (var child in rt._children)
				{
					child._parent = rt;
				}
				_components[0] = rt;
				_transform = rt;
				rt.CopyValues(old);
				return rt;
			}

			var component = (Component)Activator.CreateInstance(type, true);
			component._gameObject = this;
			_components.Add(component);
			Lifecycle.ComponentAdded(component);
			return component;
		}

		// ------------------------------------------------------
		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components)
			{
				if (!c._destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (var c in _components)
			{
				if (!c._destroyed && c is T t)
				{
					results.Add(t);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(this, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(this, includeInactive, list, false);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(this, includeInactive, results, false);
		}

		static bool CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results, bool firstOnly)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return false;
			}
			foreach (var c in go._components)
			{
				if (!c._destroyed && c is T t)
				{
					results.Add(t);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			foreach (var child in go._transform._children)
			{
				if (CollectInChildren(child._gameObject, includeInactive, results, firstOnly))
				{
					return true;
				}
			}
			return false;
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentInParent<T>(false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (var t = _transform; t != null; t = t._parent)
			{
				if (includeInactive || t._gameObject.activeInHierarchy)
				{
					var c = t._gameObject.GetComponent<T>();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default(T);
		}

		// ------------------------------------------------------
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (var c in _components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb._destroyed)
					{
						received |= Lifecycle.SendMessageTo(mb, methodName, value);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// ------------------------------------------------------
		/// <summary>An active object by name, or by a path of names separated by '/'.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (var root in Lifecycle.Roots())
			{
				if (!root.activeInHierarchy)
				{
					continue;
				}
				if (parts.Length > 1)
				{
					if (root.name == parts[0])
					{
						var t = root._transform.Find(string.Join("/", parts, 1, parts.Length - 1));
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
					continue;
				}
				var found = FindActiveByName(root._transform, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		static GameObject FindActiveByName(Transform t, string name)
		{
			if (!t._gameObject.activeInHierarchy)
			{
				return null;
			}
			if (t._gameObject.name == name)
			{
				return t._gameObject;
			}
			foreach (var child in t._children)
			{
				var found = FindActiveByName(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Only Sphere is declared here, while Unity's enum also has Capsule, Cylinder, Cube, Plane and
	/// Quad.
	/// </summary>
	public enum PrimitiveType
	{
		Sphere = 0
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	// ------------------------------------------------------
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject
		{
			get { return _gameObject; }
		}

		public Transform transform
		{
			get { return _gameObject != null ? _gameObject._transform : null; }
		}

		public override string name
		{
			get { return _gameObject != null ? _gameObject.name : base.name; }
			set
			{
				if (_gameObject != null)
				{
					_gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { _gameObject.GetComponents(results); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { _gameObject.GetComponentsInChildren(results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { _gameObject.GetComponentsInChildren(includeInactive, results); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
	}
}
