// Stand-in for UnityEngine.UI's layout parts (the engine is not rebuilt): the settings are kept; no
// layout pass runs, so the layout groups place nothing themselves.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController
	{
	}

	public abstract class LayoutGroup : UIBehaviour, ILayoutController
	{
		protected DrivenRectTransformTracker m_Tracker;

		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 _cellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 _spacing;

		public Vector2 cellSize
		{
			get { return _cellSize; }
			set { _cellSize = value; }
		}

		public Vector2 spacing
		{
			get { return _spacing; }
			set { _spacing = value; }
		}

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float _minHeight = -1f;

		public float minHeight
		{
			get { return _minHeight; }
			set { _minHeight = value; }
		}
	}

	/// <summary>
	/// Both calls do nothing here, while Unity's LayoutRebuilder queues a layout rebuild or runs it
	/// at once.
	/// </summary>
	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}
