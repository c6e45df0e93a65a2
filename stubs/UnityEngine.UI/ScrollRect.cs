// Stand-in for UnityEngine.UI.ScrollRect (the engine is not rebuilt): it keeps its content, axes and
// velocity, a drag moves the content, and the normalized position is read from and written to the
// content's place in the viewport. No inertia or elasticity: the velocity stays as stopped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] RectTransform _content = null;
		[SerializeField] RectTransform _viewport = null;
		[SerializeField] bool _horizontal = true;
		[SerializeField] bool _vertical = true;
		Vector2 _velocity;

		public RectTransform content
		{
			get { return _content; }
		}

		public bool horizontal
		{
			get { return _horizontal; }
			set { _horizontal = value; }
		}

		public bool vertical
		{
			get { return _vertical; }
			set { _vertical = value; }
		}

		public Vector2 velocity
		{
			get { return _velocity; }
		}

		public void StopMovement()
		{
			_velocity = Vector2.zero;
		}

		// ------------------------------------------------------
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (_content == null || !IsActive())
			{
				return;
			}
			var d = eventData.delta;
			_content.anchoredPosition += new Vector2(_horizontal ? d.x : 0f, _vertical ? d.y : 0f);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}

		// ------------------------------------------------------
		/// <summary>0 when the content's bottom edge is at the viewport's bottom, 1 at its top.</summary>
		public float verticalNormalizedPosition
		{
			get { return GetNormalized(1); }
			set { SetNormalized(1, value); }
		}

		RectTransform ViewRect
		{
			get { return _viewport != null ? _viewport : (RectTransform)transform; }
		}

		// The content's lower edge and its size along an axis, in the viewport's space.
		void ContentSpan(int axis, out float min, out float size)
		{
			var r = _content.rect;
			float scale = ((Vector2)_content.localScale)[axis];
			min = ((Vector2)ViewRect.InverseTransformPoint(_content.position))[axis] + r.min[axis] * scale;
			size = r.size[axis] * scale;
		}

		float GetNormalized(int axis)
		{
			if (_content == null)
			{
				return 0f;
			}
			ContentSpan(axis, out float min, out float size);
			var view = ViewRect.rect;
			float hidden = size - view.size[axis];
			if (hidden <= 0f)
			{
				return view.min[axis] > min ? 1f : 0f;
			}
			return (view.min[axis] - min) / hidden;
		}

		void SetNormalized(int axis, float value)
		{
			if (_content == null)
			{
				return;
			}
			ContentSpan(axis, out float min, out float size);
			var view = ViewRect.rect;
			float target = view.min[axis] - value * (size - view.size[axis]);
			var p = _content.anchoredPosition;
			p[axis] += target - min;
			_content.anchoredPosition = p;
		}
	}
}
