/*
 * A grid of color swatches built from a named palette or, without one, from an HSL grid. It
 * forwards a swatch's selection through its own sigColorSelected. In the HSL grid the last two
 * rows are grays and the others are hues, with lightness rising from left to right across each
 * row.
 */
using UnityEngine;
using System;

public class ColorList : BaseList<ColorListItem> 
{
	public Action<Color> sigColorSelected;

	[SerializeField] private int _rows = 10;
	[SerializeField] private int _cols = 10;
	[SerializeField] private float _sat = 0.8f;
	[SerializeField] private float _minLum = 0.1f;
	[SerializeField] private float _maxLum = 0.9f;
	[SerializeField] private string _paletteId;

	public override ColorListItem SpawnItem(ColorListItem prefab)
	{
		ColorListItem item = base.SpawnItem(prefab);
		// Each spawned swatch is wired to forward its selection, and DespawnItem removes that
		// hookup.
		item.sigColorSelected += OnColorSelected_Callback;
		return item;
	}

	public override void DespawnItem(ColorListItem item)
	{
		item.sigColorSelected -= OnColorSelected_Callback;
		base.DespawnItem(item);
	}

	private void OnColorSelected_Callback(Color color)
	{
		if(sigColorSelected != null)
		{
			sigColorSelected(color);
		}
	}

	public override void RefreshList()
	{
		if(_listContent == null)
		{
			return;
		}

		Clear();

		if(!string.IsNullOrEmpty(_paletteId))
		{
			// A palette id takes priority; an id that matches no palette leaves the list empty.
			BuildFromPalette(_paletteId);
		}
		else
		{
			BuildFromHSV();
		}
	}

	private void BuildFromPalette(string paletteId)
	{
		ColorPalette colorPalette = ColorPaletteManager.Instance.FindPalette(paletteId);

		if(colorPalette == null)
		{
			return;
		}

		for(int i = 0; i < colorPalette.Items.Count; i++)
		{
			Color itemColor = colorPalette.Items[i].Color;
			ColorListItem colorItem = SpawnItem();
			colorItem.SetColor(itemColor);
		}
	}

	private void BuildFromHSV()
	{
		for(int row = 0; row < _rows; row++)
		{
			for(int col = 0; col < _cols; col++)
			{
				float sat = _sat;
				float minLum = _minLum;
				float maxLum = _maxLum;

				// The last two rows are grays, so with 10 rows rows 0 to 7 hold hues and rows 8
				// and 9 hold grays.
				int grayscaleIx = _rows - 2;

				if(row >= grayscaleIx)
				{
					sat = 0.0f;
					// The first gray row spans lightness 0 to 0.5 and the second spans 0.5 to 1,
					// since saturation is zero there.
					minLum = 0.5f * (row - grayscaleIx);
					maxLum = 0.5f * (row - grayscaleIx) + 0.5f;
				}

				// The column picks lightness between the bounds; with 10 columns and bounds 0.1
				// and 0.9, column 0 gives 0.1 and column 9 gives 0.9.
				float lum = (float)col / (float)(_cols - 1);
				lum = Mathf.Lerp(minLum, maxLum, lum);

				float hue = (float)row / (float)(grayscaleIx - 1);
				// Hue ends at (g-1)/g rather than 1, so the last hue row does not repeat red; with
				// g = 8, rows 0 to 7 get hues 0, 0.125 and so on up to 0.875.
				hue = Mathf.Lerp(0.0f, (float)(grayscaleIx - 1) / (float)grayscaleIx, hue);

				Color color = new ColorHSL(hue, sat, lum, 1.0f);

				ColorListItem colorItem = SpawnItem();
				colorItem.SetColor(color);
			}
		}
	}
}
