/*
 * Jitters the object upward each frame by a random 0.._rumbleAmount from the position captured on
 * enable, and restores that position on disable.
 */
using UnityEngine;

public class VehicleRumble : MonoBehaviour
{
    private Vector3 _startPos;
    [SerializeField]
    private float _rumbleAmount = 10.0f;
    
    void OnEnable()
    {
        _startPos = transform.localPosition;
    }

    void OnDisable()
    {
        transform.localPosition = _startPos;
    }

    private void Update()
    {
        transform.localPosition = _startPos + new Vector3(0, Random.value * _rumbleAmount, 0);
    }
}
