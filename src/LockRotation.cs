/*
 * Each Update first reduces the world rotation to its yaw alone, then zeroes the Y angle of the
 * resulting rotation relative to the parent.
 */
using UnityEngine;

public class LockRotation : MonoBehaviour
{
    public Vector3 _euler;
    public float turnspeed = 10.0f;

    void Start() { }

	void Update()
	{
        _euler = transform.rotation.eulerAngles;
        _euler.x = 0;
        _euler.z = 0;
        transform.rotation = Quaternion.Euler(_euler);

        _euler = transform.localEulerAngles;
        _euler.y = 0;
        transform.localRotation = Quaternion.Euler(_euler);
    }
}
