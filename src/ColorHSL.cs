/*
 * Converts colours both ways between RGB and HSL through implicit casts, so either type can be
 * assigned where the other is expected; alpha passes through unchanged.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation, lightness and alpha, all 0..1; converts to and from Color.
/// </summary>
public struct ColorHSL
{
	public float h;
	public float s;
	public float l;
	public float a;

	public ColorHSL(float h, float s, float l, float a) {
		this.h = h;
		this.s = s;
		this.l = l;
		this.a = a;
	}

	public static implicit operator Color(ColorHSL hsl) {
		if(hsl.s <= 0f) {
			return new Color(hsl.l, hsl.l, hsl.l, hsl.a);
		}

		// q and p bound the channel values; for l 0.25 and s 0.5, q is 0.375 and p is 0.125.
		var q = (hsl.l < 0.5f) ? hsl.l * (1f + hsl.s) : hsl.l + hsl.s - hsl.l * hsl.s;
		var p = 2f * hsl.l - q;

		return new Color(HueToChannel(p, q, hsl.h + 1f / 3f), HueToChannel(p, q, hsl.h), HueToChannel(p, q, hsl.h - 1f / 3f), hsl.a);
	}

	public static implicit operator ColorHSL(Color c) {
		var max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		var min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		var l = (max + min) * 0.5f;
		var d = max - min;

		if(d <= 0f) {
			return new ColorHSL(0f, 0f, l, c.a);
		}

		var s = (l > 0.5f) ? d / (2f - max - min) : d / (max + min);

		float h;
		if(max == c.r) {
			// Adding 6 lifts a negative red-sector hue into 0..6, so -1 becomes 5 before the
			// division by 6.
			h = (c.g - c.b) / d + ((c.g < c.b) ? 6f : 0f);
		}
		else if(max == c.g) {
			h = (c.b - c.r) / d + 2f;
		}
		else {
			h = (c.r - c.g) / d + 4f;
		}

		return new ColorHSL(h / 6f, s, l, c.a);
	}

	static float HueToChannel(float p, float q, float t) {
		// Wraps the shifted hue into 0..1, so -0.2 becomes 0.8.
		t = Mathf.Repeat(t, 1f);

		if(t < 1f / 6f) {
			return p + (q - p) * 6f * t;
		}
		if(t < 0.5f) {
			return q;
		}
		if(t < 2f / 3f) {
			return p + (q - p) * (2f / 3f - t) * 6f;
		}
		return p;
	}
}
