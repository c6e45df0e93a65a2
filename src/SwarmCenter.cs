using UnityEngine;

// Swarm center, rotates around the y axis
public class SwarmCenter : MonoBehaviour
{
	public float speed;

    void Start()
    {
    	// A random starting heading keeps several swarm centres out of step.
    	transform.Rotate(new Vector3 (0, Random.Range(0f, 360f), 0));
	}

    void Update()
    {
		// Speed is in degrees per second, independent of frame rate.
		transform.Rotate(new Vector3 (0, speed * Time.deltaTime, 0));
	}
}
