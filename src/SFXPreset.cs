/*
 * Asset describing one sound effect: a single clip or a list to pick from at random, a start
 * delay, a volume scale, and the category SFXManager uses to choose an instance prefab.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class SFXPreset : ScriptableObject
{
	[SerializeField] AudioClip clip;
	[SerializeField] List<AudioClip> clips;

	[SerializeField] float _delay = 0;

	public float volumeScale = 1;
	public SFX type = SFX.UI;

	public AudioClip Clip { get { return clip; } }
	public List<AudioClip> Clips { get { return clips; } }
	public float Delay { get { return _delay; } }

	public AudioClip NextClip
	{
		get
		{
			// The single clip wins, and the list is used only when it is null. Random.Range on
			// ints excludes its maximum, so 3 clips give an index of 0 to 2. Null is returned when
			// neither is set.
			var nextClip = clip;
			if (nextClip == null && clips.Count > 0)
			{
				int index = Random.Range(0, clips.Count);
				nextClip = clips[index];
			}
			return (nextClip);
		}
	}
}
