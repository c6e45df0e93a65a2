/*
 * A singleton that preloads pools for effect assets and spawns effect prefabs placed and oriented
 * in world or parent space. It despawns stopped effects once their particles die out. StopEffect
 * only turns emission off and queues the object; Update returns it to SimplePool after its
 * particle count reaches zero, so particles already alive finish naturally. Effects listed in
 * _preloadEffects are registered in Start.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class ParticleEffectsManager : SingletonBehaviour<ParticleEffectsManager>
{
    [SerializeField] private List<ParticleEffect> _preloadEffects = new List<ParticleEffect>();

    private List<ParticleEffect> _effects = new List<ParticleEffect>();
    private List<GameObject> _despawn = new List<GameObject>();

    // Use this for initialization
    void Start ()
    {
        // init
        for (int i = 0; i < _preloadEffects.Count; i++)
        {
            AddEffect(_preloadEffects[i]);
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        // The loop runs backwards so that RemoveAt does not skip the next queued entry.
        for (int i = _despawn.Count - 1; i >= 0 ; i--)
        {
            var despawnedGO = _despawn[i];
            var ps = despawnedGO.GetComponent<ParticleSystem>();

            if (ps && ps.particleCount == 0)
            {
                SimplePool.Despawn(despawnedGO);
                _despawn.RemoveAt(i);
            }
        }
    }

    public void AddEffect(ParticleEffect effect)
    {
        // Duplicates are rejected with an error so the same prefab's pool is not preloaded twice.
        if(_effects.Contains(effect))
        {
            Debug.LogError("Trying to add ParticleEffect twice - " + effect);
            return;
        }

        _effects.Add(effect);

        SimplePool.Preload(effect.prefab, effect.startPoolCount);
    }

    public GameObject PlayEffect(ParticleEffect effect, Transform parent, Vector3 position, Vector3 forward, bool localSpace = false)
    {
        if(localSpace && parent == null)
        {
            Debug.LogError("Invalid parent for ParticleEffect");
            return null;
        }

        // In local space, position and forward are given relative to parent and are converted to
        // world space before spawning. TransformVector also applies the parent's scale to forward.
        if (localSpace)
        {
            position = parent.TransformPoint(position);
            forward = parent.TransformVector(forward);
        }

        var particleObject = SimplePool.Spawn(effect.prefab, position, Quaternion.identity);
        particleObject.transform.forward = forward;
        particleObject.transform.SetParent(parent);

        // A ParticleSquib drives its own timed systems. Otherwise emission is re-enabled, because
        // a pooled object may still have it turned off from an earlier StopEffect.
        var squib = particleObject.GetComponent<ParticleSquib>();
        if (squib)
        {
            squib.Play();
        }
        else
        { 
            var particleSystem = particleObject.GetComponent<ParticleSystem>();

            if (particleSystem != null)
            {
                var emission = particleSystem.emission;
                emission.enabled = true;
            }
        }

        return particleObject;
    }

    public void StopEffect(GameObject particleObject)
    {
        if (_despawn.Contains(particleObject))
        {
            Debug.LogError("Attempting to double despawn! " + particleObject);
            return;
        }

        var particleSystem = particleObject.GetComponent<ParticleSystem>();

        var emission = particleSystem.emission;
        emission.enabled = false;

        _despawn.Add(particleObject);
    }
}
