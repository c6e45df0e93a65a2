/*
 * Plays pooled particle effects parented to this object through ParticleEffectsManager, tracks the
 * spawned objects and their ParticleSystems, and scales their emission by one shared factor.
 * PlayEffect registers each new system and applies the current rate at once. StopEffect
 * unregisters it and hands the object back to the manager, which turns emission off and despawns
 * it later. SetEmissionRate pushes a changed factor to every tracked system.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleController : MonoBehaviour
{
    private List<GameObject> _particleEffectGameObjects = new List<GameObject>();
    private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
    /// <summary>
    /// Multiplier on each system's sustained rate: 0 or below turns emission off, and 1 emits
    /// maxParticles per start lifetime.
    /// </summary>
    [SerializeField] private float _emissionRate = 1f;
    
    public GameObject PlayEffect(ParticleEffect effect, Vector3 position, Vector3 forward, bool localSpace)
    {
        var effectGO = ParticleEffectsManager.Instance.PlayEffect(effect, transform, position, forward, true);

        if (effectGO != null)
        {
            _particleEffectGameObjects.Add(effectGO);
            var particleSystem = effectGO.GetComponent<ParticleSystem>();

            if (particleSystem != null)
            {
                AddParticleSystem(particleSystem);
            }
        }

        return effectGO;
    }

    public void StopEffect(GameObject particleObject)
    {
        var particleSystem = particleObject.GetComponent<ParticleSystem>();

        if (particleSystem != null)
        {
            RemoveParticleSystem(particleSystem);
        }

        _particleEffectGameObjects.Remove(particleObject);

        ParticleEffectsManager.Instance.StopEffect(particleObject);
    }

    public void StopAllEffects()
    {
        // Iterates backwards because StopEffect removes the current entry from the list.
        for (int i = _particleEffectGameObjects.Count - 1; i >= 0; i--)
        {
            StopEffect(_particleEffectGameObjects[i]);
        }
    }

    public void AddParticleSystem(ParticleSystem particleSystem)
    {
        _particleSystems.Add(particleSystem);

        UpdateEmissionRate(particleSystem);
    }

    public void RemoveParticleSystem(ParticleSystem particleSystem)
    {
        _particleSystems.Remove(particleSystem);
    }

    public void SetEmissionRate(float t)
    {
        // Skips the update when the value is unchanged, so repeated calls with the same factor
        // touch no systems.
        if (_emissionRate != t)
        {
            _emissionRate = t;

            UpdateEmissionRates();
        }
    }

    private void UpdateEmissionRates()
    {
        for (int i = 0; i < _particleSystems.Count; i++)
        {
            var particleSystem = _particleSystems[i];
            UpdateEmissionRate(particleSystem);
        }
    }

    private void UpdateEmissionRate(ParticleSystem particleSystem)
    {
        bool enable = _emissionRate > 0;

        // A stopped system is restarted so that a positive rate can take effect.
        if (enable && particleSystem.isPlaying == false)
        {
            particleSystem.Play();
        }

        var emission = particleSystem.emission;
        emission.enabled = enable;

        // The rate is maxParticles divided by the lifetime at the system's current time, with
        // lifetime floored at one second. For example, maxParticles 100, lifetime 2 and factor 0.5
        // give 100 / 2 * 0.5 = 25 particles per second.
        float particleLifetime = particleSystem.main.startLifetime.Evaluate(particleSystem.time);
        float numParticlesPerSec = (particleSystem.main.maxParticles / Mathf.Max(1f, particleLifetime));

        float finalRate = _emissionRate * numParticlesPerSec;

        var newEmissionRate = emission.rateOverTime;
        newEmissionRate.constantMin = finalRate;
        newEmissionRate.constantMax = finalRate;

        emission.rateOverTime = newEmissionRate;
    }
}
