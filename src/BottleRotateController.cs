using UnityEngine;
using UnityEngine.EventSystems;

public class BottleRotateController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private BottleRotateObject _target;
    [SerializeField] private Vector3 _bottlePosition;
    [SerializeField] private Vector3 _bottleRotation;
    [SerializeField] private float _sensitivity = 100f;
    [SerializeField] private bool _useDragToRotate = true;

    private Vector3 _lastMousePos;
    private bool _isPointerDown;
    public Vector3 BottlePosition {
        get {
            return _bottlePosition;
        }
        set {
            _bottlePosition = value;
        }
    }

    public Vector3 BottleRotation {
        get {
            return _bottleRotation;
        }
        set {
            _bottleRotation = value;
        }
    }

    void OnDisable () {
        SetPointerDown(false);
    }

    Vector3 VectorLerpAngle(Vector3 a, Vector3 b, float t) {
        a.x = Mathf.LerpAngle(a.x, b.x, t);
        a.y = Mathf.LerpAngle(a.y, b.y, t);
        a.z = Mathf.LerpAngle(a.z, b.z, t);
        return a;
    }

    void Update () {
        if (_isPointerDown && _useDragToRotate) {
            Vector3 mousePos = Input.mousePosition;
            Vector3 direction = mousePos - _lastMousePos;
            _lastMousePos = Input.mousePosition;

            Vector2 velocity = _target.Velocity;
            velocity.x = -direction.x / UnityEngine.Screen.width * _sensitivity * 1000;
            _target.Velocity = velocity;
        }
        else if (!_useDragToRotate) {
            _target.Velocity = Vector2.zero;
            _target.TargetPosition = Vector3.zero;
            _target.TargetRotation = Quaternion.identity;
        }

        _target.BottlePosition = _bottlePosition;
        _target.BottleRotation = Quaternion.Euler(_bottleRotation);
    }


    public void OnPointerDown (PointerEventData eventData) {
        SetPointerDown(true);
        _lastMousePos = Input.mousePosition;
    }

    public void OnPointerUp (PointerEventData eventData) {
        SetPointerDown(false);
    }

    void SetPointerDown (bool pointerDown) {
        if (_isPointerDown != pointerDown) {
            _isPointerDown = pointerDown;
            _target.PointerDown = pointerDown;
        }
    }
}
