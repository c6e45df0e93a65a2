/*
 * Wraps one AudioSource to play a single clip from an SFXPreset, without looping, at the preset's
 * volume and after its optional delay. While playing, it listens to AppManager ticks. Once the
 * source has stopped on its own, it calls Stop, which raises sigFinished with this instance.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SFXInstance : MonoBehaviour
{
    AudioSource _audioSource = null;
    SFXPreset _preset = null;

    bool _isPlaying = false;

    public Action<SFXInstance> sigFinished;

    public bool isPlaying { get { return _isPlaying; } }

    void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
    }

    public void SetPreset(SFXPreset preset)
    {
        if (_preset != preset) {
            _preset = preset;
        }
    }

    public void Play()
    {
        // NextClip is read on every Play, so each playback asks the preset for its clip again.
        _audioSource.clip = _preset.NextClip;

        _audioSource.loop = false;
        _audioSource.volume = _preset.volumeScale;

        if (_preset.Delay > 0.0f) {
            _audioSource.PlayDelayed(_preset.Delay);
        }
        else {
            _audioSource.Play();
        }

        SetPlaying(true);
    }

    public void Stop()
    {
        if (_isPlaying) {
            SetPlaying(false);
            _audioSource.Stop();

            if (sigFinished != null) {
                sigFinished(this);
            }
        }
    }

    void SetPlaying(bool isPlaying)
    {
        // Changing the subscription only on a real state change keeps the tick handler registered
        // at most once.
        if (_isPlaying != isPlaying) {

            if (_isPlaying) {
                AppManager.sigTick -= Tick;
            }

            _isPlaying = isPlaying;

            if (_isPlaying) {
                AppManager.sigTick += Tick;
            }
        }
    }

    void Tick(float deltatTime)
    {
        if (_isPlaying && !_audioSource.isPlaying) {
            Stop();
        }
    }
}
