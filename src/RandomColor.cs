/*
 * An asset that produces random colours: Generate picks one entry of colorExtents at random and
 * interpolates between its min and max. RGB entries blend with a single random factor, so all
 * channels move together. HSL entries draw hue, saturation, lightness and alpha separately.
 */
using UnityEngine;

public class RandomColor : ScriptableObject
{
    [System.Serializable]
    public struct ColorMinMax
    {
        public Color min;
        public Color max;
        public bool hsl;
    }

    public ColorMinMax[] colorExtents;

    public Color Generate()
    {
        Color min;
        Color max;
        bool isHSL = false;

        // An empty array falls back to a grey somewhere between black and white.
        if (colorExtents.Length == 0)
        {
            min = Color.black;
            max = Color.white;
        }
        else
        {
            int index = Random.Range(0, colorExtents.Length);

            isHSL = colorExtents[index].hsl;
            min = colorExtents[index].min;
            max = colorExtents[index].max;
        }

        if (isHSL)
        {
            return GenerateHSL(min, max);
        }

        return GenerateRGB(min, max);
    }

    private Color GenerateRGB(Color min, Color max)
    {
        return Color.Lerp(min, max, Random.value);
    }

    /// <summary>
    /// The Color arguments convert to ColorHSL implicitly.
    /// </summary>
    private Color GenerateHSL(ColorHSL min, ColorHSL max)
    {
        float h = Mathf.Lerp(min.h, max.h, Random.value);
        float s = Mathf.Lerp(min.s, max.s, Random.value);
        float l = Mathf.Lerp(min.l, max.l, Random.value);
        float a = Mathf.Lerp(min.a, max.a, Random.value);

        return new ColorHSL(h, s, l, a);
    }
}
