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
		/// <summary>0 when the content's bottom edge is at the viewport's bottom, 1 when its top edge
		/// is at the viewport's top.</summary>
		public float verticalNormalizedPosition
		{
			get
			{
				if (_content == null)
				{
					return 0f;
				}
				ContentSpan(out float bottom, out float height, out Rect view);
				float hidden = height - view.height;
				if (hidden <= 0f)
				{
					return view.yMin > bottom ? 1f : 0f;
				}
				return (view.yMin - bottom) / hidden;
			}
			set
			{
				if (_content == null)
				{
					return;
				}
				ContentSpan(out float bottom, out float height, out Rect view);
				float target = view.yMin - value * (height - view.height);
				_content.anchoredPosition += new Vector2(0f, target - bottom);
			}
		}

		// The content's bottom edge and height in the viewport's space, and the viewport's rect.
		void ContentSpan(out float bottom, out float height, out Rect view)
		{
			var viewRect = _viewport != null ? _viewport : (RectTransform)transform;
			float scale = _content.localScale.y;
			bottom = viewRect.InverseTransformPoint(_content.position).y + _content.rect.yMin * scale;
			height = _content.rect.height * scale;
			view = viewRect.rect;
		}
	}
}
