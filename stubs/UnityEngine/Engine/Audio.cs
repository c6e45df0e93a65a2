// Stand-in for UnityEngine.AudioClip and AudioSource (the engine is not rebuilt): nothing is heard;
// a source keeps its settings, and a sound it plays ends once its clip's length has passed (audio
// runs on unscaled time, as in the engine).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip()
		{
		}

		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = lengthSamples / (float)frequency };
		}
	}

	// ------------------------------------------------------
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip _clip;
		[SerializeField] float _volume = 1f;
		[SerializeField] float _pitch = 1f;
		[SerializeField] bool _loop;
		[SerializeField] float _minDistance = 1f;
		[SerializeField] float _maxDistance = 500f;
		bool _playing;
		float _position;
		float _since;

		public AudioClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return _pitch; }
			set { _pitch = value; }
		}

		public bool loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public float minDistance
		{
			get { return _minDistance; }
			set { _minDistance = value; }
		}

		public float maxDistance
		{
			get { return _maxDistance; }
			set { _maxDistance = value; }
		}

		// ------------------------------------------------------
		// The playback position in the clip, in seconds.
		public float time
		{
			get
			{
				float t = _position;
				if (isPlaying)
				{
					t += Mathf.Max(0f, Time.unscaledTime - _since) * Mathf.Abs(_pitch);
					t = _clip.length > 0f ? t % _clip.length : 0f;
				}
				return t;
			}
			set
			{
				_position = value;
				_since = Time.unscaledTime;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (_playing && (_clip == null || !_loop && _position + (Time.unscaledTime - _since) * Mathf.Abs(_pitch) >= _clip.length))
				{
					_playing = false;
					_position = 0f;
				}
				return _playing;
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			Debug.Log("AudioSource " + name + ": play " + (_clip != null ? _clip.name : "nothing"));
			_playing = _clip != null;
			_since = Time.unscaledTime + delay;
		}

		public void Stop()
		{
			_playing = false;
			_position = 0f;
		}
	}
}
