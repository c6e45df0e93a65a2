// Stand-in for UnityEngine.Animator, Animation, AnimationState and AnimationClip (the engine is not
// rebuilt): nothing is drawn. An Animator plays the clips the scene gives it: a clip starts when its
// conditions on the bool parameters come to hold, and when it has run its length it sends its event
// to the object's components by method name; the engine resets it when its object is deactivated.
// An Animation keeps the clips it was given and the settings of their states.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly List<Animator> s_animators = new List<Animator>();

		[SerializeField] List<Clip> _clips = new List<Clip>();
		readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
		AnimatorStateInfo _state;
		bool _bound;
		Clip _current;
		float _time;
		bool _ended;

		// A clip of the scene's controller: the parameters it waits on ("Show", or "!Show" for false),
		// its length and the method its event calls at its end (none when null).
		[Serializable]
		internal sealed class Clip
		{
			public string[] conditions;
			public float length;
			public string eventName;
		}

		public Animator()
		{
			s_animators.Add(this);
		}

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
			if (!isActiveAndEnabled)
			{
				return;
			}
			if (!_bound)
			{
				// At rest in the clip that the default parameters (all false) select.
				_bound = true;
				_current = _clips.Find(c => Array.TrueForAll(c.conditions, x => x.StartsWith("!")));
				_ended = true;
			}
			var clip = _clips.Find(c => Array.TrueForAll(c.conditions, x => Get<bool>(x.TrimStart('!')) != x.StartsWith("!")));
			if (clip != null && clip != _current)
			{
				_current = clip;
				_time = 0f;
				_ended = false;
			}
			if (_current == null || _ended)
			{
				return;
			}
			_time += deltaTime * speed;
			if (_time >= _current.length)
			{
				_ended = true;
				if (_current.eventName != null)
				{
					Lifecycle.SendToComponents(gameObject, _current.eventName);
				}
			}
		}

		internal void AddClip(float length, string eventName, string[] conditions)
		{
			_clips.Add(new Clip { conditions = conditions, length = length, eventName = eventName });
		}

		// As the engine does when the object is deactivated: the parameters and the clip start again.
		internal void Rebind()
		{
			_parameters.Clear();
			_bound = false;
		}

		// Each frame, after Update, on scaled time.
		internal static void UpdateAll(float deltaTime)
		{
			s_animators.RemoveAll(a => a._destroyed);
			foreach (var animator in s_animators.ToArray())
			{
				animator.Update(deltaTime);
			}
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
