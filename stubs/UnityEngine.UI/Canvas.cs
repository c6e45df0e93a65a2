// Stand-in for UnityEngine's UI core types (Canvas, CanvasGroup, UIVertex, RectTransformUtility ...;
// the engine is not rebuilt): they keep what is set on them; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		[SerializeField] RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] float _planeDistance = 100f;
		[SerializeField] Camera _worldCamera = null;

		public RenderMode renderMode
		{
			get { return _renderMode; }
		}

		public float planeDistance
		{
			get { return _planeDistance; }
		}

		public Camera worldCamera
		{
			get { return _worldCamera; }
		}

		public static void ForceUpdateCanvases()
		{
		}
	}

	// ------------------------------------------------------
	// Its interactable flag is honoured by the Selectables below it.
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float _alpha = 1f;
		[SerializeField] bool _interactable = true;
		[SerializeField] bool _blocksRaycasts = true;

		public float alpha
		{
			get { return _alpha; }
			set { _alpha = Mathf.Clamp01(value); }
		}

		public bool interactable
		{
			get { return _interactable; }
			set { _interactable = value; }
		}

		public bool blocksRaycasts
		{
			get { return _blocksRaycasts; }
			set { _blocksRaycasts = value; }
		}
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	// ------------------------------------------------------
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0;

		public static readonly UIVertex simpleVert = new UIVertex
		{
			normal = new Vector3(0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255)
		};
	}

	[Flags]
	public enum DrivenTransformProperties
	{
		AnchoredPosition = 1,
		Anchors = 2,
		SizeDeltaX = 4,
		SizeDeltaY = 8,
		SizeDelta = SizeDeltaX | SizeDeltaY,
		Pivot = 16
	}

	// Marks properties as driven in the editor's inspector only; nothing to do at run time.
	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
		{
		}

		public void Clear()
		{
		}
	}

	// ------------------------------------------------------
	public static class RectTransformUtility
	{
		/// <summary>Whether the screen point's ray meets the rect's plane inside the rect; with no
		/// camera (an overlay canvas) screen points are world points.</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			var origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
			var direction = Vector3.forward;
			if (cam != null)
			{
				var ray = cam.ScreenPointToRay(screenPoint);
				origin = ray.origin;
				direction = ray.direction;
			}
			var normal = rect.rotation * Vector3.forward;
			float facing = Vector3.Dot(direction, normal);
			if (facing == 0f)
			{
				return false;
			}
			var hit = origin + direction * (Vector3.Dot(rect.position - origin, normal) / facing);
			return rect.rect.Contains(rect.InverseTransformPoint(hit));
		}
	}
}
