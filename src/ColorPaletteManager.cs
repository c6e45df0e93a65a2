/*
 * Holds the inspector-configured palettes, loads each one in the app main-load step and resolves
 * palettes and colours by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorPaletteManager : SingletonBehaviour<ColorPaletteManager>
{
	[SerializeField] private List<ColorPalette> _palettes = new List<ColorPalette>();

	protected override void Awake()
	{
		base.Awake();

		AppManager.sigAppMainLoad.Add(MainLoad, 0);
	}

	private void MainLoad()
	{
		for (int i = 0; i < _palettes.Count; i++)
		{
			if (_palettes[i] != null)
			{
				_palettes[i].LoadColorItems();
			}
		}
	}

	/// <summary>
	/// Logs an error and returns null when no palette has the id.
	/// </summary>
	public ColorPalette FindPalette(string paletteId)
	{
		ColorPalette palette = _palettes.Find(x => x.Id == paletteId);

		if (palette == null)
		{
			Debug.LogErrorFormat("Unable to find color palette for id={0}", paletteId);
		}

		return palette;
	}

	/// <summary>
	/// Unlike FindPalette, this is silent: an unknown palette or colour gives white.
	/// </summary>
	public Color FindColor(string paletteId, string colorId)
	{
		Color color = Color.white;
		ColorPalette palette = _palettes.Find(x => x.Id == paletteId);
		if (palette != null)
		{
			color = palette.FindColor(colorId);
		}

		return color;
	}
}
