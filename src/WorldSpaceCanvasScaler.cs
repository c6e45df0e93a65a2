/*
 * Resizes its RectTransform every frame, in edit mode too, from the screen aspect times
 * aspectTweak: Free scales width by the aspect and height by its inverse, FixedWidth holds width
 * at scale, and FixedHeight holds height at scale.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class WorldSpaceCanvasScaler : MonoBehaviour
{
	public enum ScaleType
	{
		Free,
		FixedWidth,
		FixedHeight,
	}

	public ScaleType scaleType;
	public float scale = 1;
	public float aspectTweak = 1;

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();

		// At 1920 by 1080 with tweak 1 the aspect is about 1.778, so FixedHeight with scale 10
		// gives a width of 17.78 and a height of 10.
		float aspect = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height * aspectTweak;
		float width = 0;
		float height = 0;

		if (scaleType == ScaleType.Free)
		{
			width = aspect * scale;
			height = (1.0f / aspect * scale);
		}
		else if (scaleType == ScaleType.FixedWidth)
		{
			width = scale;
			height = (1.0f / aspect * scale);
		}
		else if (scaleType == ScaleType.FixedHeight)
		{
			width = aspect * scale;
			height = scale;
		}

		rectTransform.sizeDelta = new Vector2(width, height);
	}
}
