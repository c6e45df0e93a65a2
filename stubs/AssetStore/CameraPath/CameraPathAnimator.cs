// Stand-in for the Camera Path asset's CameraPathAnimator (flies a camera along a path, not rebuilt):
// nothing moves; Play plays for the animation's time, then isPlaying turns false.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
	public float animationTime = 10f;
	float _elapsed;

	public bool isPlaying { get; private set; }

	public void Play()
	{
		isPlaying = true;
		_elapsed = 0f;
	}

	void Update()
	{
		if (isPlaying && (_elapsed += Time.deltaTime) >= animationTime)
		{
			isPlaying = false;
		}
	}
}
