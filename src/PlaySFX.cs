/*
 * Plays a sound preset once, a set delay after the component is enabled, counting time from
 * AppManager ticks. Re-enabling resets the timer and the played flag, so it plays again.
 */
using UnityEngine;

public class PlaySFX : MonoBehaviour
{
    [SerializeField] SFXPreset _sfxPreset = null;
    [SerializeField] float _delay;

    float _timer;
    bool _hasPlayed;

    void OnEnable()
    {
        AppManager.sigTick += Tick;
        _timer = 0.0f;
        _hasPlayed = false;
    }

    void OnDisable()
    {
        AppManager.sigTick -= Tick;
    }

    void Tick(float deltaTime)
    {
        if(!_hasPlayed)
        {
            _timer += deltaTime;
            if(_timer >= _delay)
            {
                SFXManager.PlaySFX(_sfxPreset);
                _hasPlayed = true;
            }
        }
    }
}
