/*
 * Serializable ranges that map a fraction in [0,1] onto min to max and draw random values from
 * Unity's generator or a given System.Random.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public struct MinMaxFloat
{
	public float min;

	public float max;
	
	public MinMaxFloat(float min, float max)
	{
		this.min = min;
		this.max = max;
	}

	public float Lerp(float t)
	{
		return Mathf.Lerp(min, max, t);
	}
	
	public float Random
	{
		get { return Lerp(UnityEngine.Random.value); }
	}

	public float NextRandom(System.Random random)
	{
		return Lerp(random.NextFloat());
		
	}
}

[Serializable]
public struct MinMaxInt
{
	public int min;

	public int max;
	
	public MinMaxInt(int min, int max)
	{
		this.min = min;
		this.max = max;
	}

	public int Lerp(float t)
	{
		// Truncates toward zero, so min 2, max 5, t 0.5 gives 2 + (int)1.5 = 3; max is reached
		// only when t is 1.
		return min + (int)((max - min) * t); 
	}
	
	public int Random
	{
		get { return Lerp(UnityEngine.Random.value); }
	}
	
	public int NextRandom(System.Random random)
	{
		return Lerp(random.NextFloat());
		
	}
}
