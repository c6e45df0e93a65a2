/*
 * Plays looping background music through one AudioSource and sets its loudness through a mixer
 * parameter. Presets are tracked as pooled MusicPresetInstance objects, so returning to a preset
 * reuses its instance and resumes from its recorded time. Each frame the current instance advances
 * its own clock and may call PlayPreset again to swap clips. The enabled flag is mirrored into a
 * stored preference, and toggles or pause changes recompute the mixer level.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : SingletonBehaviour<MusicManager>
{
    [SerializeField] AudioMixer _musicMixer = null;
    [SerializeField] AudioSource _musicAudioSource = null;
    [SerializeField] Pool<MusicPresetInstance> _presetInstancePool = null;

    MusicPresetInstance _presetInstance;

    [SerializeField] float _musicVolume = 1.0f;
    [SerializeField] bool _musicEnabled = true;
    [SerializeField] PrefBool _musicEnabledPref = "MUSIC_ENABLED";

    public Action<bool>  sigMusicEnabled;

    public bool MusicEnabled {
        get { return _musicEnabled; }
        set { EnableMusic(value); }
    }
    
    void Start()
    {
        _presetInstancePool = new Pool<MusicPresetInstance>(true);

        _musicEnabledPref.SetDefaultValue(true);
        _musicEnabledPref.AddChangedCallback(OnPrefsChanged, true);

        AppManager.sigPauseChanged += OnPauseChanged;
        AppManager.sigTransientPauseChanged += OnPauseChanged;

        if (_musicAudioSource != null) {
            // Looping lets the source keep playing past a clip's end, while MusicPresetInstance
            // decides whether to wrap its own clock or switch clips.
            _musicAudioSource.loop = true;
        }
    }

    void OnPauseChanged(bool paused)
    {
        RefreshMixerAttributes();
    }

    void Update()
    {
        if (_presetInstance != null) {
            // Unscaled time keeps the instance's clock in step with the audio even when
            // Time.timeScale is changed.
            _presetInstance.Update(Time.unscaledDeltaTime);
        }
    }

    void OnPrefsChanged(string key)
    {
        if (key == _musicEnabledPref.Id) {
            EnableMusic(_musicEnabledPref.Value);
        }
    }

    void EnableMusic(bool enable)
    {
        // The equality guard avoids repeated work and signals, and if writing the preference
        // raises OnPrefsChanged, the nested call finds the value unchanged and returns.
        if (_musicEnabled != enable) {

            _musicEnabled = enable;
            _musicEnabledPref.Value = _musicEnabled;

            RefreshMixerAttributes();

            if (sigMusicEnabled != null) {
                sigMusicEnabled(_musicEnabled);
            }
        }
    }

    void RefreshMixerAttributes()
    {
        float t = _musicEnabled ? _musicVolume : 0.0f;

        if (AppManager.Instance.Paused || AppManager.Instance.TransientPaused) {
            t = 0.0f;
        }

        // Volume maps linearly onto decibels between -80 and 0, so a volume of 0.5 gives -40 dB,
        // and disabled music or a paused app forces -80.
        float dB = Mathf.LerpUnclamped(-80.0f, 0.0f, t);

        _musicMixer.SetFloat("MusicVolume", dB);
    }

    MusicPresetInstance FindPresetInstance(MusicPreset preset)
    {
        MusicPresetInstance instance = null;

        for (int i = 0; i < _presetInstancePool.Active.Count; i++) {
            if (_presetInstancePool.Active[i].Preset == preset) {
                instance = _presetInstancePool.Active[i];
                break;
            }
        }

        return instance;
    }

    public static void PlayPreset(MusicPreset preset)
    {
        if (SingletonBehaviour<MusicManager>._instance != null) {
            SingletonBehaviour<MusicManager>._instance.PlayPresetInternal(preset);
        }
    }

    void PlayPresetInternal(MusicPreset preset)
    {
        MusicPresetInstance instance = FindPresetInstance(preset);
        if (instance == null) {
            // A preset not already active gets a fresh pool instance, which SetPreset rewinds to
            // its first clip at time zero, while a reused instance seeks to its stored time below.
            instance = _presetInstancePool.Take();
            instance.SetPreset(preset);
        }

        _musicAudioSource.clip = instance.GetCurrentClip();
        _musicAudioSource.time = instance.PlaybackTime;

        if (!_musicAudioSource.isPlaying) {
            _musicAudioSource.Play();
        }

        _presetInstance = instance;
    }
}
