// Stand-in for UnityEngine.Animator, Animation, AnimationState and AnimationClip (the engine is not
// rebuilt): nothing is animated; an Animator keeps its parameters and the state it was told to play,
// an Animation keeps the clips it was given and the settings of their states.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
		AnimatorStateInfo _state;

		public float speed { get; set; } = 1f;

		// The CRC-32 of the name, as the engine hashes state and parameter names.
		public static int StringToHash(string name)
		{
			var bytes = Encoding.UTF8.GetBytes(name);
			return (int)Png.Crc32(bytes, 0, bytes.Length);
		}

		T Get<T>(string name)
		{
			return _parameters.TryGetValue(StringToHash(name), out var v) && v is T t ? t : default(T);
		}

		// ------------------------------------------------------
		public void SetBool(string name, bool value) { _parameters[StringToHash(name)] = value; }

		// ------------------------------------------------------
		public void Update(float deltaTime)
		{
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_state.fullPathHash = stateNameHash;
			if (!float.IsNegativeInfinity(normalizedTime))
			{
				_state.normalizedTime = normalizedTime;
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return _state;
		}
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	// ------------------------------------------------------
	public sealed class Animation : Behaviour
	{
		[SerializeField] List<AnimationClip> _clips = new List<AnimationClip>();
		[SerializeField] List<string> _names = new List<string>();
		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

		public void AddClip(AnimationClip clip, string newName)
		{
			_clips.Add(clip);
			_names.Add(newName);
		}

		// The state of the clip of that name, or null when there is no such clip.
		public AnimationState this[string name]
		{
			get
			{
				if (!_states.TryGetValue(name, out var state))
				{
					int i = _names.IndexOf(name);
					if (i < 0)
					{
						return null;
					}
					state = new AnimationState(_clips[i]);
					_states[name] = state;
				}
				return state;
			}
		}

		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null)
			{
				return false;
			}
			state.time = 0f;
			state.enabled = true;
			return true;
		}
	}

	public sealed class AnimationState
	{
		readonly AnimationClip _clip;

		internal AnimationState(AnimationClip clip)
		{
			_clip = clip;
		}

		public bool enabled { get; set; }
		public float weight { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float time { get; set; }

		public float length
		{
			get { return _clip != null ? _clip.length : 0f; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public static implicit operator bool(AnimationState state)
		{
			return state != null;
		}
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	// A clip made here holds no curves, so it is empty: its length is 0.
	public sealed class AnimationClip : Object
	{
		public float length
		{
			get { return 0f; }
		}
	}
}
