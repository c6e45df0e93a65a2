/*
 * Asset naming an effect prefab and how many instances to preload into its pool.
 */
using UnityEngine;

[CreateAssetMenu]
public class ParticleEffect : ScriptableObject
{
    public GameObject prefab;
    public int startPoolCount = 1;
}
