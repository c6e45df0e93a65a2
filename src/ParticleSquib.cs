/*
 * Plays a list of particle systems, each starting at its own delay after Play, optionally with a
 * 3D sound. It despawns itself to the pool once every item has run its duration. Update advances
 * timer each frame and starts an item when its delay falls within that frame's window from the
 * previous time up to the new one.
 */
using UnityEngine;

using System.Collections.Generic;

public class ParticleSquib : MonoBehaviour
{
    public List<ParticleSquibItem> items;
    public bool isRunning = false;
    [SerializeField]
    private SFXPreset _sfx;

    public float timer = 0.0f;

    // Use this for initialization
    void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(isRunning)
        {
            var frame = timer;
            timer += Time.deltaTime;

            var allItemsFinished = true;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var ps = item.particleSystem;

                if (ps == null) continue;

                // The window test starts each item exactly once; e.g. delay 0.5 with timer moving
                // from 0.48 to 0.52 starts it on that frame. A delay of 0 starts on the first
                // frame, since frame is then 0.
                if (item.delay >= frame && item.delay < timer)
                {
                    // start!
                    ResetParticleSystem(ps);
                    ps.Play();
                    allItemsFinished = false;
                }
                else
                {
                    if (timer < (item.delay + ps.main.duration))
                    {
                        allItemsFinished = false;
                    }
                }
            }

            if(allItemsFinished)
            {
                isRunning = false;

                if( SimplePool.IsPoolMember(gameObject))
                {
                    SimplePool.Despawn(gameObject);
                }
            }
        }
    }

    private void ResetParticleSystem(ParticleSystem ps)
    {
        var psEmission = ps.emission;

        // Simulating zero time with restart clears old particles before replaying. Sub-emitters
        // are reset recursively the same way.
        ps.Simulate(0f, true, true);

        psEmission.enabled = true;

        var subEmitters = ps.subEmitters;
        for (int i = 0; i < subEmitters.subEmittersCount; i++)
        {
            var eSystem = subEmitters.GetSubEmitterSystem(i);
            ResetParticleSystem(eSystem);
        }
    }

    public void Play()
    {
        isRunning = true;
        timer = 0.0f;

        if (_sfx != null)
        {
            SFXManager.Play3DSFX(_sfx, transform.position, transform);
        }
    }
}

[System.Serializable]
public class ParticleSquibItem
{
    public ParticleSystem particleSystem;
    public float delay = 0.0f;
}
