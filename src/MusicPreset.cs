/*
 * MusicPreset is an asset holding a playback type, a start time and an ordered clip list.
 * MusicPresetInstance is the runtime cursor into one preset, tracking the current clip index and
 * how far into that clip playback is. MusicManager advances the cursor every frame. When a clip
 * runs out, the instance either wraps its clock to loop or moves to another clip and asks
 * MusicManager to play it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class MusicPreset : ScriptableObject
{
    [SerializeField] MusicPlaybackType _playbackType;  
    [SerializeField] float _playbackTime; // time to begin playing
    [SerializeField] List<AudioClip> _clips = new List<AudioClip>();

    public MusicPlaybackType PlaybackType { get { return _playbackType; } }
    public List<AudioClip> Clips { get { return _clips; } }
    public float PlaybackTime { get { return _playbackTime; } }
}

[Serializable]
public class MusicPresetInstance
{
    [SerializeField] MusicPreset _preset;
    [SerializeField] float _playbackTime;
    [SerializeField] int _clipIndex;

    public MusicPreset Preset { get { return _preset; } }
    public float PlaybackTime { get { return _playbackTime; } }
    public int ClipIndex { get { return _clipIndex; } }

    public void SetPreset(MusicPreset preset)
    {
        _preset = preset;
        _clipIndex = 0;
        _playbackTime = 0.0f;
    }

    public AudioClip GetCurrentClip()
    {
        AudioClip clip = null;

        // An index past the end, including any index into an empty list, yields null, which turns
        // Update into a no-op.
        if (_clipIndex < _preset.Clips.Count) {
            clip = _preset.Clips[_clipIndex];
        }

        return clip;
    }

    public void Update(float timeDelta)
    {

        AudioClip clip = GetCurrentClip();

        if (clip == null) {
            return;
        }

        bool clipCompleted = false;
        _playbackTime += timeDelta;

        if (_playbackTime >= clip.length) {
            clipCompleted = true;
        }

        if (!clipCompleted) {
            return;
        }
        
        bool loopCut = false;

        if (Preset.PlaybackType == MusicPlaybackType.SingleClip && _preset.Clips.Count == 1) {
            loopCut = true;
        }
        else if (Preset.PlaybackType == MusicPlaybackType.RandomClip) {
            // The offset lies in 1..Count-1 because the integer Range excludes its upper bound, so
            // with several clips the next one always differs: with 3 clips at index 2, an offset
            // of 1 or 2 gives index 0 or 1.
            _clipIndex = (_clipIndex + UnityEngine.Random.Range(1, _preset.Clips.Count)) % _preset.Clips.Count;
            _playbackTime = 0.0f;
            MusicManager.PlayPreset(_preset);
        }
        else if (Preset.PlaybackType == MusicPlaybackType.IntroThenLoop) {

            // This is invoked when the intro is finished playing
            if (_clipIndex == 0) {
                // The intro is clip 0, and moving to clip 1 with the clock reset makes
                // MusicManager switch the source to the loop clip from its start.
                ++_clipIndex;
                _playbackTime = 0.0f;
                MusicManager.PlayPreset(_preset);
            }
            else {
                // We've hit the end of the the loop, so cut back to the start of the loop
                loopCut = true;
            }
        }

        // time has cycled through at least one time, so we're looping
        if (loopCut) {
            // Subtracting whole clip lengths keeps the overshoot, so a 30 s clip at 30.4 s wraps
            // to 0.4 s, in step with the looping AudioSource.
            while (_playbackTime >= clip.length) {
                _playbackTime -= clip.length;
            }
        }
    }
}
