/*
 * Turns a 2D object so its local up points along the way it moved since the last frame, turning
 * faster the farther it moved.
 */
using UnityEngine;

public class RotateWithMovement2D : MonoBehaviour
{
    #region Fields

    [SerializeField] float _rotationSpeed = 5f;
    [SerializeField] float _offsetRotation;

    Vector3 _lastPosition = Vector3.zero;
    Vector3 _direction = Vector3.forward;

    #endregion

    void Awake()
    {
        _lastPosition = this.transform.position;
    }

    void LateUpdate()
    {
        // Depth is dropped so only movement in the XY plane counts.
        Vector3 dir = (this.transform.position - _lastPosition);
        dir.z = 0f;

        float mag = 0f;
        // With no movement the last direction is kept and mag stays 0, so the Slerp below makes no
        // turn.
        if (dir != Vector3.zero)
        {
            mag = dir.magnitude;
            _direction = dir.normalized;
        }

        Quaternion rot = Quaternion.LookRotation(Vector3.forward, _direction);
        // Blend factor grows with distance moved: 0.1 units in a 0.02 second frame at speed 5
        // gives 0.01.
        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rot, Time.deltaTime * mag * _rotationSpeed);

        _lastPosition = this.transform.position;
    }
}
