/*
 * Spins its object every app tick around one of the object's own axes, at a speed in degrees per
 * second.
 */
using System;
using UnityEngine;

public class AutoRotate : MonoBehaviour 
{
    [Serializable]
    public enum Axis
    {
        Forward,
        Up,
        Right
    };

    [SerializeField]
    private Axis _axis;
    [SerializeField]
    private float _speed = 10f;

    private void OnEnable()
    {
        // Rotation is driven by the app's tick signal rather than Update, and only while the
        // component is enabled.
        AppManager.sigTick += new Action<float>(Tick);
    }

    private void OnDisable()
    {
        AppManager.sigTick -= new Action<float>(Tick);
    }

    private void Tick(float deltaTime)
    {
        // Vector3.up is only a fallback; each listed axis is replaced by the matching local
        // direction.
        Vector3 axis = Vector3.up;
        switch (_axis)
        {
            case Axis.Forward:
                axis = transform.forward;
                break;
            case Axis.Up:
                axis = transform.up;
                break;
            case Axis.Right:
                axis = transform.right;
                break;
        }

        // Angle is in degrees: a speed of 10 with a delta of 0.5 turns the object 5 degrees around
        // its own position.
        transform.RotateAround(transform.position, axis, _speed * deltaTime);
    }
}
