/*
 * Fills a palette colour array, optionally from a provider, and writes it into a point-filtered
 * texture of paletteWidth by paletteHeight pixels. OnEnable builds the colours, creates the
 * texture if none is assigned, then uploads them through UpdateTexure. Calling UpdateTexure again
 * re-uploads the array after colors changes.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class PaletteTexture : MonoBehaviour
{
    public Texture2D texture;
    public Color[] colors;
    public int paletteWidth;
    public int paletteHeight;

    public IPaletteProvider provider;

    void OnEnable()
    {
        if (provider != null)
        {
            var numColours = paletteWidth * paletteHeight;
            var generatedColours = provider.GenerateColors(paletteWidth, paletteHeight);
            colors = new Color[numColours];

            for (int i = 0; i < numColours; i++)
            {
                // A provider that returns fewer than width times height colours leaves the rest to
                // random opaque colours; e.g. a 4x2 palette with 5 generated colours gets 3 random
                // ones.
                if (i < generatedColours.Length)
                {
                    colors[i] = generatedColours[i];
                }
                else
                {
                    colors[i] = new Color(Random.value, Random.value, Random.value);
                }
            }
        }
        
        if (texture == null)
        {
            texture = new Texture2D(paletteWidth, paletteHeight, TextureFormat.ARGB32, false);
            // Point filtering keeps each palette cell a flat colour when sampled.
            texture.filterMode = FilterMode.Point;
        }

        UpdateTexure();
    }

    void Update()
    {
    }

    public void UpdateTexure()
    {
        if (texture != null && colors != null)
        {
            texture.SetPixels(colors);
            texture.Apply();
        }
    }
}
