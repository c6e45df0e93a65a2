// Stand-in for UnityEngine.AnimationCurve and Keyframe (the engine is not rebuilt): cubic Hermite segments between keys, end values held outside.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}
	}

	// ------------------------------------------------------
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] _keys = new Keyframe[0];

		public AnimationCurve() : this(new Keyframe[0])
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set
			{
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
			}
		}

		public float Evaluate(float t)
		{
			int n = _keys.Length;
			if (n == 0)
			{
				return 0f;
			}
			// Outside the keys this stub always holds the end values. Unity can also loop or
			// ping-pong there, depending on the curve's wrap modes.
			if (t <= _keys[0].time)
			{
				return _keys[0].value;
			}
			if (t >= _keys[n - 1].time)
			{
				return _keys[n - 1].value;
			}
			int i = 1;
			while (_keys[i].time < t)
			{
				i++;
			}
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
		}
	}
}
