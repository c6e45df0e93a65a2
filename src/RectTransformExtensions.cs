using UnityEngine;

public static class RectTransformExtensions
{
	/// <summary>
	/// Parents rt under parent and stretches it over the parent's whole rect.
	/// </summary>
	public static void FitToParent(this RectTransform rt, Transform parent)
	{
		rt.SetParent(parent, false);
		rt.localRotation = Quaternion.identity;
		rt.localScale = Vector3.one;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
	}
	// ------------------------------------------------------
	public static Vector3 GetWorldCenter(this RectTransform rt)
	{
		return rt.TransformPoint(rt.rect.center);
	}
}
