// Stand-in for UnityEngine.EventSystems.ExecuteEvents and the handler interfaces (the engine is not
// rebuilt): Execute calls the handler on each active and enabled component of the target object.
using System;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	// ------------------------------------------------------
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>
		/// A pointer handler given data that is not PointerEventData throws InvalidCastException
		/// here, where Unity's ValidateEventData throws ArgumentException; Execute logs either one
		/// and still counts the component as handled.
		/// </summary>
		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
		public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
		public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);

		/// <summary>True when some component of the target handled the event.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			bool handled = false;
			foreach (var handler in target.GetComponents<T>())
			{
				if (handler is Behaviour b && !b.isActiveAndEnabled)
				{
					continue;
				}
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				handled = true;
			}
			return handled;
		}
	}
}
