// Stand-in for UnityEngine.Random (the engine is not rebuilt): one shared seedable generator; float ranges include both ends, int ranges exclude the maximum.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _rng = new System.Random();

		public static void InitState(int seed)
		{
			_rng = new System.Random(seed);
		}

		// 0..1, both ends included.
		public static float value => _rng.Next(0, 16777217) / 16777216f;

		public static float Range(float min, float max) => min + (max - min) * value;

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			return min < max ? (int)(min + (long)(_rng.NextDouble() * ((long)max - min))) : (int)(min - (long)(_rng.NextDouble() * ((long)min - max)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}
	}
}
