/*
 * Plays named sound presets through the attached AudioSource and fades them by shrinking or
 * restoring its maxDistance rather than its volume. Play picks a clip and pitch from a preset, and
 * presets that loop with reapplied settings are replayed by a coroutine after each clip ends. A
 * static zoom flag shared by all instances fades fadeOnZoom presets out when zoomed in and back in
 * when zoomed out, unless FadeOut was called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(AudioSource))]
public class SoundControl3D : MonoBehaviour {
    [Serializable]
    public class AudioState {
        public string id;
        public AudioClip[] audioClips;

        [Header ("~Pitch~")] public bool randomPitch;
        public Vector2 pitchLimits = new Vector2(1, 0);

        [Header ("~Other~")] public bool loop;
        public bool fadeOnZoom;
        
        [Header("~Special Loop Settings~")] public bool loopWithReappliedSettings;
        public Vector2 delayBetweenLoops = Vector2.zero;

        /// <summary>
        /// Starts a random clip at its pitch. Returns true when the caller must replay the preset,
        /// since looping is then turned off so each pass ends and draws a new clip and pitch.
        /// </summary>
        public bool PlayClip(AudioSource source) {
            source.clip = GetClip();
            source.pitch = GetPitch();
            source.loop = loop;

            if (loopWithReappliedSettings) {
                source.loop = false;
                source.Play();
                return true;
            }
            else {
                source.Play();
                return false;
            }
        }

        float GetPitch() {
            return (randomPitch) ? (UnityEngine.Random.Range(pitchLimits.x, pitchLimits.y)) : (1f);
        }
        AudioClip GetClip() {
            if (audioClips.Length == 0)
                return null;
            else if (audioClips.Length > 1)
                return audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
            else
                return audioClips[0];
        }
    }

    /// <summary>
    /// Units of maxDistance per second during fades; for example, going from 200 down to a
    /// minDistance of 1 takes about 3 seconds.
    /// </summary>
    const float _fadeSpeed = 65f;
    Dictionary<string, AudioState> _soundStateDictionary = new Dictionary<string, AudioState>();
    /// <summary>
    /// Id of the preset last played; it stays empty until Play succeeds, and lookups with it fail
    /// until then.
    /// </summary>
    string _currentAudioState = string.Empty;
    AudioSource _source;
    float start_max_distance;
    /// <summary>
    /// Set by FadeOut and cleared by FadeIn, so zooming out does not undo a manual fade-out.
    /// </summary>
    bool _fadedOutManually = false;

    public AudioState[] audioStates;

    public bool playOnAwake;
    public bool zoomedIn;

    /// <summary>
    /// Shared by all instances; Update copies it into the public zoomedIn field.
    /// </summary>
    static bool _zoomedIn = false;


    private void OnDrawGizmos() {
        if (_source == null)
            _source = GetComponent<AudioSource>();
        if (_source != null) {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, _source.maxDistance);
        }
    }

    void Update()
    {
        zoomedIn = _zoomedIn;
    }

    void Awake()
    {
        AudioState audioState = null;
        for (int i = 0; i < audioStates.Length; i++) {
            audioState = audioStates[i];
            // Dictionary.Add throws on a repeated or null id, so every id must be set and unique.
            _soundStateDictionary.Add(audioState.id, audioState);
        }

        _source = GetComponent<AudioSource>();

        if (_source == null)
        {
            return;
        }

        start_max_distance = _source.maxDistance;

        if (playOnAwake && audioStates.Length > 0)
        {
            Play(audioStates[0].id);
        }
    }

    private void OnEnable() {
        TownCamera.sigZoomChanged += OnZoomChanged;
    }

    private void OnDisable() {
        TownCamera.sigZoomChanged -= OnZoomChanged;
    }

    /// <summary>
    /// Records the new zoom and fades only when the current preset has fadeOnZoom: zooming in fades
    /// out, and zooming out fades in.
    /// </summary>
    void OnZoomChanged(bool zoomedIn) {
        _zoomedIn = zoomedIn;
        if (!_soundStateDictionary.ContainsKey(_currentAudioState))
            return;
        if (!_soundStateDictionary[_currentAudioState].fadeOnZoom)
            return;

        ZoomFade(!_zoomedIn);
    }

    //===================================================================================

    public void Play(string stateName, bool fadeInIfFaded = true) {
        if (_source == null) {
            Debug.LogWarning("SoundControl3D Warning: " + gameObject.name + " is missing an AudioSource. Either give it one, or remove the SoundControl3D script from it.");
            return;
        }

        if (_soundStateDictionary.ContainsKey(stateName)) {

            // don't prematurely end the coroutine checking for it's end if the audio is the same.
            if (_currentAudioState != stateName)
                StopCoroutine("WaitForClipToEnd");

            // A true result means the source will not loop on its own, so the replay coroutine is
            // restarted for this preset.
            if (_soundStateDictionary[stateName].PlayClip(_source)) {
                StopCoroutine("WaitForClipToEnd");
                StartCoroutine("WaitForClipToEnd");
            }

            _currentAudioState = stateName;

            if (fadeInIfFaded)
                FadeIn();

            // Keeps a fade-on-zoom preset silent if it starts while zoomed in, by collapsing the
            // range right away.
            if (_soundStateDictionary[stateName].fadeOnZoom && _soundStateDictionary[stateName].fadeOnZoom && _zoomedIn)
                _source.maxDistance = _source.minDistance + 0.01f;
        }
    }

    /// <summary>
    /// Marks the fade as manual, then replaces any running fade with a fade-out.
    /// </summary>
    public void FadeOut() {
        _fadedOutManually = true;
        StopCoroutine("FadeSourceIn");
        StopCoroutine("FadeSourceOut");
        StartCoroutine("FadeSourceOut");
    }

    public void FadeIn() {
        _fadedOutManually = false;
        if (!_soundStateDictionary.ContainsKey(_currentAudioState))
            return;

        // While zoomed in, a fade-on-zoom preset is held collapsed instead of fading in.
        if (_soundStateDictionary[_currentAudioState].fadeOnZoom && _zoomedIn) {
            _source.maxDistance = _source.minDistance + 0.01f;
            return;
        }

        StopCoroutine("FadeSourceOut");
        StopCoroutine("FadeSourceIn");
        StartCoroutine("FadeSourceIn");
    }

    void ZoomFade(bool fadeIn) {
        if (fadeIn) {
            if (_fadedOutManually)
                return;

            StopCoroutine("FadeSourceOut");
            StopCoroutine("FadeSourceIn");
            StartCoroutine("FadeSourceIn");
        }
        else {
            StopCoroutine("FadeSourceIn");
            StopCoroutine("FadeSourceOut");
            StartCoroutine("FadeSourceOut");
        }
    }

    //===================================================================================

    IEnumerator WaitForClipToEnd() {
        // Waiting first for playback to start keeps a clip that has not begun from counting as
        // ended.
        yield return new WaitUntil(() => _source.isPlaying);
        yield return new WaitUntil(() => !_source.isPlaying);

        if (_soundStateDictionary.ContainsKey(_currentAudioState)) {
            AudioState state = _soundStateDictionary[_currentAudioState];
            // Random pause between delayBetweenLoops.x and .y seconds before the next pass.
            yield return new WaitForSeconds(UnityEngine.Random.Range(state.delayBetweenLoops.x, state.delayBetweenLoops.y));
        }

        // Replays without forcing a fade-in, so a faded-out source stays faded; PlayClip then
        // returns true and this coroutine is started again.
        Play(_currentAudioState, false);
    }

    IEnumerator FadeSourceOut() {
        // Shrinks maxDistance each frame until one more step would pass minDistance + 0.01, then
        // snaps to that floor.
        float target = _source.minDistance + 0.01f;
        while (_source.maxDistance - Time.deltaTime * _fadeSpeed > target) {
            _source.maxDistance -= Time.deltaTime * _fadeSpeed;
            yield return new WaitForEndOfFrame();
        }

        _source.maxDistance = target;
    }

    IEnumerator FadeSourceIn() {
        // Grows maxDistance each frame and clamps to the value saved in Awake, so the last step
        // never overshoots.
        while (_source.maxDistance < start_max_distance) {
            _source.maxDistance += Time.deltaTime * _fadeSpeed;
            yield return new WaitForEndOfFrame();
        }

        _source.maxDistance = start_max_distance;
    }

}
