// Stand-in for UnityEngine.EventSystems.EventSystem and its event data (the engine is not rebuilt):
// the current (enabled) event system and the selected object; no input module or raycasters, so a
// raycast hits nothing and presses come from the start's commands.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_enabled = new List<EventSystem>();

		GameObject _selected;

		public static EventSystem current
		{
			get { return s_enabled.Count > 0 ? s_enabled[0] : null; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_enabled.Add(this);
		}

		protected override void OnDisable()
		{
			s_enabled.Remove(this);
			base.OnDisable();
		}

		// ------------------------------------------------------
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == _selected)
			{
				return;
			}
			var data = pointer ?? new BaseEventData(this);
			ExecuteEvents.Execute(_selected, data, ExecuteEvents.deselectHandler);
			_selected = selected;
			ExecuteEvents.Execute(_selected, data, ExecuteEvents.selectHandler);
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
	}

	// ------------------------------------------------------
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerPress { get; set; }
		public bool dragging { get; set; }
	}

	public struct RaycastResult
	{
	}
}
