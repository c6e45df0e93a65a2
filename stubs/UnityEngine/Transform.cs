// Stand-in for UnityEngine.Transform and RectTransform (the engine is not rebuilt): the hierarchy,
// sibling order, and local/world positions, rotations and scales with real vector maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal virtual void CopyValues(Transform other)
		{
			_localPosition = other._localPosition;
			_localRotation = other._localRotation;
			_localScale = other._localScale;
		}

		// ------------------------------------------------------
		public virtual Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(localPosition, _localRotation, _localScale);
				return _parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			var q = _localRotation * Vector3.Scale(_localScale, p) + localPosition;
			return _parent == null ? q : _parent.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = _parent == null ? p : _parent.InverseTransformPoint(p);
			q = Quaternion.Inverse(_localRotation) * (q - localPosition);
			return new Vector3(Divide(q.x, _localScale.x), Divide(q.y, _localScale.y), Divide(q.z, _localScale.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return TransformPoint(vector) - TransformPoint(Vector3.zero);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = _localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}

		// ------------------------------------------------------
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(_children).GetEnumerator();
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
			{
				return;
			}
			var go = gameObject;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;

			if (_parent != null)
			{
				_parent._children.Remove(this);
			}
			else
			{
				Lifecycle.RemoveRoot(go);
			}
			_parent = parent;
			if (_parent != null)
			{
				_parent._children.Add(this);
			}
			else
			{
				Lifecycle.AddRoot(go);
			}

			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				var ps = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
			}
			Lifecycle.ActivationChanged(go);
			Lifecycle.SendToComponents(go, "OnTransformParentChanged");
		}

		public int GetSiblingIndex()
		{
			return _parent == null ? Lifecycle.RootIndex(gameObject) : _parent._children.IndexOf(this);
		}

		/// <summary>
		/// A root object keeps its place in this stub, since the call returns at once; in Unity,
		/// SetSiblingIndex also reorders root objects within their scene.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (_parent == null)
			{
				return;
			}
			_parent._children.Remove(this);
			_parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		/// <summary>A child by name, or a descendant by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				t = t._children.Find(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}

	// ------------------------------------------------------
	public sealed class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100f, 100f);
		Vector2 _anchoredPosition;
		float _z;

		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		internal override void CopyValues(Transform other)
		{
			base.CopyValues(other);
			if (other is RectTransform rt)
			{
				_anchorMin = rt._anchorMin;
				_anchorMax = rt._anchorMax;
				_pivot = rt._pivot;
				_sizeDelta = rt._sizeDelta;
				_anchoredPosition = rt._anchoredPosition;
				_z = rt._z;
			}
			else
			{
				localPosition = other.localPosition;
			}
		}

		Rect ParentRect
		{
			get { return _parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); }
		}

		// The point in the parent's space that the anchored position is measured from.
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				var min = pr.min + Vector2.Scale(pr.size, _anchorMin);
				var max = pr.min + Vector2.Scale(pr.size, _anchorMax);
				return min + Vector2.Scale(max - min, _pivot);
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				var p = AnchorReference + _anchoredPosition;
				return new Vector3(p.x, p.y, _z);
			}
			set
			{
				_anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
				_z = value.z;
			}
		}

		public Rect rect
		{
			get
			{
				var pr = ParentRect;
				var size = Vector2.Scale(pr.size, _anchorMax - _anchorMin) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 anchorMin
		{
			get { return _anchorMin; }
			set { Change(() => _anchorMin = value); }
		}

		public Vector2 anchorMax
		{
			get { return _anchorMax; }
			set { Change(() => _anchorMax = value); }
		}

		public Vector2 pivot
		{
			get { return _pivot; }
			set { Change(() => _pivot = value); }
		}

		public Vector2 sizeDelta
		{
			get { return _sizeDelta; }
			set { Change(() => _sizeDelta = value); }
		}

		public Vector2 anchoredPosition
		{
			get { return _anchoredPosition; }
			set { Change(() => _anchoredPosition = value); }
		}

		public Vector2 offsetMin
		{
			get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
			set
			{
				var offset = value - offsetMin;
				Change(() =>
				{
					_sizeDelta -= offset;
					_anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
				});
			}
		}

		public Vector2 offsetMax
		{
			get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
			set
			{
				var offset = value - offsetMax;
				Change(() =>
				{
					_sizeDelta += offset;
					_anchoredPosition += Vector2.Scale(offset, _pivot);
				});
			}
		}

		void Change(System.Action change)
		{
			var before = rect;
			change();
			if (rect.size != before.size)
			{
				DimensionsChanged(this);
			}
		}

		static void DimensionsChanged(RectTransform rt)
		{
			Lifecycle.SendToComponents(rt.gameObject, "OnRectTransformDimensionsChange");
			foreach (var child in rt._children)
			{
				if (child is RectTransform crt && crt._anchorMin != crt._anchorMax)
				{
					DimensionsChanged(crt);
				}
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var pr = ParentRect;
			if (axis == Axis.Horizontal)
			{
				sizeDelta = new Vector2(size - pr.width * (_anchorMax.x - _anchorMin.x), _sizeDelta.y);
			}
			else
			{
				sizeDelta = new Vector2(_sizeDelta.x, size - pr.height * (_anchorMax.y - _anchorMin.y));
			}
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin, 0f);
			corners[1] = new Vector3(r.xMin, r.yMax, 0f);
			corners[2] = new Vector3(r.xMax, r.yMax, 0f);
			corners[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++)
			{
				corners[i] = TransformPoint(corners[i]);
			}
		}
	}
}
