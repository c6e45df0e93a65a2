/// <summary>
/// How a music preset moves through its clips.
/// </summary>
public enum MusicPlaybackType {
	SingleClip,
	RandomClip,
	IntroThenLoop
}
