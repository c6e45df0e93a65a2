/*
 * Captures a camera or the screen into a texture, saves textures as PNG files, and rescales an
 * image file in place with bilinear sampling. Before it hands the texture on, a capture restores
 * the camera target and the active render texture it changed.
 */
using System;
using System.IO;
using UnityEngine;

public static class ScreenshotHelper
{
	/// <summary>
	/// Renders camera into a width by height texture and hands it to callback. Without a camera
	/// the screen is read.
	/// </summary>
	public static void TakeScreenShot(Camera camera, int width, int height, Action<Texture2D> callback)
	{
		var renderTexture = new RenderTexture(width, height, 24);
		var prevActive = RenderTexture.active;
		if (camera != null)
		{
			var prevTarget = camera.targetTexture;
			camera.targetTexture = renderTexture;
			camera.Render();
			// The camera's own target is put back at once; only the temporary texture stays active
			// for reading.
			camera.targetTexture = prevTarget;
			RenderTexture.active = renderTexture;
		}
		else
		{
			// With no active render texture, ReadPixels reads the screen.
			RenderTexture.active = null;
		}
		var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		texture.Apply();
		// The earlier active texture is restored before the temporary one is destroyed.
		RenderTexture.active = prevActive;
		UnityEngine.Object.Destroy(renderTexture);
		callback(texture);
	}
	// ------------------------------------------------------
	public static void SaveTextureToPNG(Texture2D texture, string path)
	{
		if (texture == null)
		{
			Debug.LogError("ScreenshotHelper.SaveTextureToPNG: no texture to save to " + path);
			return;
		}
		File.WriteAllBytes(path, texture.EncodeToPNG());
	}
	// ------------------------------------------------------
	/// <summary>
	/// Rescales the image file at path to width by height (bilinear) and writes it back as PNG.
	/// </summary>
	public static void ResizeImageFile(string path, int width, int height)
	{
		var source = new Texture2D(2, 2);
		if (!File.Exists(path) || !source.LoadImage(File.ReadAllBytes(path)))
		{
			Debug.LogError("ScreenshotHelper.ResizeImageFile: cannot read " + path);
			return;
		}
		Color[] src = source.GetPixels();
		int sw = source.width;
		int sh = source.height;
		var dst = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			float fy = Mathf.Clamp((y + 0.5f) * sh / height - 0.5f, 0, sh - 1);
			int y0 = (int)fy;
			// On the last row y1 equals y0, so sampling never reads past the edge.
			int y1 = Mathf.Min(y0 + 1, sh - 1);
			for (int x = 0; x < width; x++)
			{
				// Maps pixel centres to source coordinates, clamped to the edges; scaling width 4
				// to 2, destination x 0 reads source x 0.5.
				float fx = Mathf.Clamp((x + 0.5f) * sw / width - 0.5f, 0, sw - 1);
				int x0 = (int)fx;
				int x1 = Mathf.Min(x0 + 1, sw - 1);
				Color bottom = Color.Lerp(src[y0 * sw + x0], src[y0 * sw + x1], fx - x0);
				Color top = Color.Lerp(src[y1 * sw + x0], src[y1 * sw + x1], fx - x0);
				dst[y * width + x] = Color.Lerp(bottom, top, fy - y0);
			}
		}
		var resized = new Texture2D(width, height);
		resized.SetPixels(dst);
		resized.Apply();
		File.WriteAllBytes(path, resized.EncodeToPNG());
	}
}
