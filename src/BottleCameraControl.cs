/*
 * Swings a bottle between fixed yaw positions through a rotate controller. Awake records the
 * controller's rotation as a baseline, and each rotate method sets an absolute offset from that
 * baseline, so repeated calls never add up.
 */
using UnityEngine;

public class BottleCameraControl : MonoBehaviour
{    
    [SerializeField] private Transform _bottle;
    [SerializeField] private BottleRotateController _rotateController;
    
    private Vector3 _startRotation;
    
    [SerializeField] private float _maxAngle = 80.0f;

    void Awake()
    {
        if (_rotateController != null)
        {
            _startRotation = _rotateController.BottleRotation;
        }
        
    }
    
    /// <summary>
    /// Returns the bottle to the baseline whenever this component is disabled.
    /// </summary>
    void OnDisable()
    {
        RotateCenter();
    }

    public void RotateLeft()
    {
        if (_rotateController != null)
        {
            // With a baseline yaw of 10 and _maxAngle of 80, this sets yaw -70; RotateRight would
            // set 90.
            Vector3 rotation = _startRotation + new Vector3(0, -_maxAngle, 0);
            _rotateController.BottleRotation = rotation;
        }
    }
    
    public void RotateRight()
    {
        if (_rotateController != null)
        {
            Vector3 rotation = _startRotation + new Vector3(0, _maxAngle, 0);
            _rotateController.BottleRotation = rotation;
        }
    }
    
    public void RotateCenter()
    {
        if (_rotateController != null)
        {
            _rotateController.BottleRotation = _startRotation;
        }
    }
}
