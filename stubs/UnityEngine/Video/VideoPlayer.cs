// Stand-in for UnityEngine.Video (the engine is not rebuilt): nothing is shown; a player keeps its
// clip, its time and whether it plays. A clip here has no frames, so its length is 0.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		[SerializeField] VideoClip _clip;

		public VideoClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public double time { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Pause()
		{
			isPlaying = false;
		}
	}

	public sealed class VideoClip : Object
	{
		VideoClip()
		{
		}

		public double length
		{
			get { return 0.0; }
		}
	}
}
