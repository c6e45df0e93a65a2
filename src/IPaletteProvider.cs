/*
 * Palette sources each produce a width by height array of colours.
 */
using UnityEngine;

public interface IPaletteProvider
{
	Color[] GenerateColors(int width, int height);
}
