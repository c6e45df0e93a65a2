// Stand-in for the engine's Instantiate and its field serialization rules (the engine is not
// rebuilt): a clone gets the serialized fields of the original, [Serializable] values copied
// deeply, and references to objects inside the cloned hierarchy re-pointed to their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

		// ------------------------------------------------------
		// The fields the engine serializes: public or [SerializeField], not static, const,
		// readonly or [NonSerialized], of a type the engine can serialize.
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			if (!s_fields.TryGetValue(type, out var list))
			{
				list = new List<FieldInfo>();
				var chain = new List<Type>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					chain.Insert(0, t);
				}
				foreach (var t in chain)
				{
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType, 0))
						{
							list.Add(f);
						}
					}
				}
				s_fields[type] = list;
			}
			return list;
		}

		internal static bool IsSerializable(Type t, int depth)
		{
			if (depth > 1)
			{
				return false;
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(t.GetGenericArguments()[0], depth + 1);
			}
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
				&& t.Assembly != typeof(object).Assembly && !t.IsGenericTypeDefinition;
		}

		internal static bool IsPlainSerializable(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t)
				&& !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(t, true);
			}
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// ------------------------------------------------------
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
		{
			if (Object.IsDead(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				var copy = (Object)NewInstance(original.GetType());
				// Here every instance field below Object is copied as is, serialized or not, and
				// nested values are shared rather than copied. Unity clones such an object through
				// serialization, so its non-serialized fields keep their constructor values.
				for (var t = original.GetType(); t != typeof(Object); t = t.BaseType)
				{
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						f.SetValue(copy, f.GetValue(original));
					}
				}
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			var root = CloneObject(sourceGo, map);
			root.name = sourceGo.name + "(Clone)";
			foreach (var pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}

			var rt = root.transform;
			if (parent != null)
			{
				rt.SetParent(parent, worldPositionStays);
			}
			if (placement != null)
			{
				rt.position = placement.Item1;
				rt.rotation = placement.Item2;
			}
			foreach (var value in map.Values)
			{
				if (value is MonoBehaviour mb)
				{
					Lifecycle.Register(mb);
				}
			}
			root._activeSelf = sourceGo._activeSelf;
			Lifecycle.ActivationChanged(root);
			return map[original];
		}

		// Builds the copy of an object and its children, still inactive, with the transforms placed.
		static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			go._activeSelf = false;
			go.layer = source.layer;
			map[source] = go;
			foreach (var c in source._components)
			{
				if (c._destroyed)
				{
					continue;
				}
				if (c is Transform st)
				{
					var t = (Transform)Activator.CreateInstance(st.GetType(), true);
					t._gameObject = go;
					go._components[0] = t;
					go._transform = t;
					t.CopyValues(st);
					map[st] = t;
					continue;
				}
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy._gameObject = go;
				if (c is Behaviour b)
				{
					((Behaviour)copy).SetEnabledSilently(b.enabled);
				}
				go._components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in source._transform._children)
			{
				var childCopy = CloneObject(child._gameObject, map);
				childCopy._activeSelf = child._gameObject._activeSelf;
				Lifecycle.RemoveRoot(childCopy);
				childCopy._transform._parent = go._transform;
				go._transform._children.Add(childCopy._transform);
			}
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(source.GetType()))
			{
				f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
			}
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (value is Object o)
			{
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			}
			if (depth > 10)
			{
				return value;
			}
			// Here a null string, array or List stays null, while Unity's serializer gives the
			// clone an empty one.
			if (value == null)
			{
				return IsPlainSerializable(type) && !typeof(Object).IsAssignableFrom(type) && depth < 10 ? NewInstance(type) : null;
			}
			var vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || value is string)
			{
				return value;
			}
			if (value is Array array)
			{
				var elem = vt.GetElementType();
				var copy = Array.CreateInstance(elem, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), elem, map, depth + 1), i);
				}
				return copy;
			}
			if (value is IList list && vt.IsGenericType)
			{
				var elem = vt.GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(vt);
				foreach (var item in list)
				{
					copy.Add(CopyValue(item, elem, map, depth + 1));
				}
				return copy;
			}
			var result = NewInstance(vt);
			foreach (var f in SerializedFields(vt))
			{
				f.SetValue(result, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			}
			return result;
		}
	}
}
