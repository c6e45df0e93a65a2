/*
 * Each frame pulls a Rigidbody2D toward a fixed point, with a force that grows linearly with
 * distance, like a spring. _target is compared with localPosition, so it lies in the parent's
 * space.
 */
using UnityEngine;

public class BubbleGravity : MonoBehaviour
{

    [SerializeField]
    private Vector2 _target;        // Point to be attracted towards.
    private Rigidbody2D _rigidbody;
    [SerializeField]
    private float _strength = 10.0f;
    [SerializeField]
    private float _distanceMod = 500.0f;

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (_rigidbody == null)
        {
            return;
        }

        Vector2 direction = _target - new Vector2(transform.localPosition.x, transform.localPosition.y);
        Vector2 normDirection = direction.normalized;
        // Force magnitude is distance / _distanceMod * _strength; for example, 250 units with the
        // defaults gives 250 / 500 * 10 = 5.
        float distance = direction.magnitude / _distanceMod * _strength;

        _rigidbody.AddForce(normDirection * distance);
    }
}
