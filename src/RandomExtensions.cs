/*
 * Float and range helpers for System.Random: NextMinusOnePlusOne maps [0,1) onto [-1,1), and the
 * float NextRange lerps from min to max, while the int overload excludes max, as Random.Next does.
 */
using System;
using UnityEngine;

public static class RandomExtensions
{
    public static float NextFloat(this System.Random rand)
    {
        return (float) rand.NextDouble();
    }

    public static float NextMinusOnePlusOne(this System.Random rand)
    {
        return  ((float)rand.NextDouble() - 0.5f) * 2.0f;
    }

    public static float NextRange(this System.Random rand, float min, float max)
    {
        return Mathf.Lerp(min, max, (float) rand.NextDouble());
    }

    public static int NextRange(this System.Random rand, int min, int max)
    {
        return rand.Next(min, max);
    }
}
