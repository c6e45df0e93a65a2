/*
 * Drives an orbiting town camera around a look-at point on the ground. OnUpdate, called from
 * outside each frame, moves a zoom progress value toward 0 or 1 and maps it through smoothstep
 * onto rotation, distance, tilt and field of view. It then turns a drag or leftover momentum into
 * a new target look-at, clamps and eases that target, and places the camera at an offset from the
 * look-at. _targetLookAt is where panning steers, and _lookAt is where the camera actually points.
 * PanToObject and JumpTo also write the target, and two debug spheres mark the touch point and the
 * look-at.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityStandardAssets.ImageEffects;

public class TownCamera : MonoBehaviour
{
    /// <summary>
    /// Point the camera is placed around; while zoomed in it trails _targetLookAt, otherwise it
    /// matches the target at once.
    /// </summary>
    public Vector3 _lookAt;

    private Vector3 _targetLookAt;
    private Vector3 _screenTouchPos;
    private Vector3 _prevScreenTouchPos;
    private Vector3 _worldTouchPos;
    private Vector3 _prevWorldTouchPos;

    /// <summary>
    /// CalculateValues overwrites these four every update from the min/max pairs (progress 0 gives
    /// the min values, 1 the max), so setting them directly has no lasting effect.
    /// </summary>
    public float distance;
    public float fieldOfView;
    public float rotation;
    public float tilt;
    
    /// <summary>
    /// Hard limits for the target look-at, applied every update.
    /// </summary>
    public Vector3 minBounds;
    public Vector3 maxBounds;
    
    /// <summary>
    /// Softer limits used only when zoomed out and not touching. A target outside them is eased
    /// back, so a drag can overshoot them until it is released.
    /// </summary>
    public Vector3 minBoundsPanning;
    public Vector3 maxBoundsPanning;

    public float minDistance;
    public float maxDistance;

    public float minFieldOfView = 40f;
    public float maxFieldOfView = 70f;

    public float minRotation;
    public float maxRotation;

    public float minTilt;
    public float maxTilt;

    [SerializeField] Vector3 _moveSensitivity = Vector3.one;

    /// <summary>
    /// 0 is fully zoomed in and 1 fully out; at a speed of 2, a full change takes half a second.
    /// </summary>
    private float _zoomProgress = 1.0f;
    private float _zoomSpeed = 2.0f;

    [SerializeField] float _lookAtSmoothSpeed = 2.0f;
    [SerializeField] float _momentumTorque = 2.0f;
    [SerializeField] float _momentumDrag = 5.0f;
    /// <summary>
    /// Recent drag velocity in world units per update; it keeps panning after release and fades by
    /// _momentumDrag.
    /// </summary>
    private Vector3 _momentum;

    

    public float zoomSpeed;
    public float touchZoomSpeedMultiplier;

    public static Action<bool> sigZoomChanged;
    
    private bool _debugSpheresVisible;

#region Private Properties
    private Camera _camera;

    private GameObject __targetSphere;
    private GameObject __touchSphere;

    private BlurOptimized __blurEffect;

    private bool _zoomIn = false;

    private float __zoomScrollAmount = 0.0f;
    private bool _touchDown = false;
    /// <summary>
    /// True only during the update in which a touch begins; cleared at the end of OnUpdate.
    /// </summary>
    private bool _touchDownStarted = false;
#endregion

    public Camera Camera => _camera;

    #region Init functions
    protected void Awake()
    {
        _camera = GetComponent<Camera>();
        __blurEffect = GetComponent<BlurOptimized>();

        ToggleBlur();

        // The target starts at the serialised look-at, so the first update does not pan.
        _targetLookAt = _lookAt;

        CreateTargetSphere();
        CreateTouchSphere();
    }
    
    void OnDebugModeChanged(bool debugMode)
    {
        SetDebugSpheresVisible(debugMode);
    }

    public void ToggleBlur(bool on = false)
    {
        if (__blurEffect != null)
        {
            __blurEffect.enabled = on;
        }
    }
    #endregion
    
    public void OnUpdate()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        // Progress moves toward 0 while zoomed in and toward 1 otherwise, and is clamped at the
        // ends. At 60 fps and a speed of 2, it moves about 0.033 per frame.
        float sign = _zoomIn ? -1.0f : 1.0f;
        _zoomProgress += sign * Time.deltaTime * _zoomSpeed;
        _zoomProgress = Mathf.Clamp01(_zoomProgress);

        UpdateZoom();

        SetTouchDown(InputController.pressing);

        // When a touch begins, the target is reset to where the camera actually looks, so a drag
        // starts from the visible position rather than from a lagging target.
        if (_touchDownStarted)
        {
            _targetLookAt = _lookAt;
        }

        UpdateWorldTouchPosition();
        CalculateValues();
        CheckSetLookAt();
        UpdateLookAt();
        UpdateCamera();
        // Sampling again after the camera moves means the next update's delta measures only finger
        // movement, not the camera's own shift.
        UpdateWorldTouchPosition();

        _touchDownStarted = false;
    }

    public void JumpTo(Vector3 toPosition)
    {
        SetTargetLookAt(toPosition);
        SetZoomIn(true);
    }

    float UpdateZoom()
    {
        float output = __zoomScrollAmount;
        // A pinch only chooses the zoom direction; the zoom itself comes from _zoomProgress easing
        // in OnUpdate.
        PinchZoom();

        return output;
    }

    void MouseZoom()
    {
        __zoomScrollAmount = Input.GetAxisRaw("Mouse ScrollWheel");
        distance -= (__zoomScrollAmount * zoomSpeed * Time.deltaTime);
    }

    void PinchZoom()
    {
        // Needs exactly two touches, with scene interaction and swiping both allowed.
        if (!InputController.allowSceneInteraction || !InputController.allowSwiping || Input.touchCount != 2)
        {
            return;
        }

        if (TutorialHighlight.IsHighlightVisible)
        {
            // Do not zoom while tutorial highlight is visible
            return;
        }

        Touch touchZero = Input.GetTouch(0);
        Touch touchOne = Input.GetTouch(1);

        // Find the position in the previous frame of each touch.
        Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
        Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

        // Find the magnitude of the vector (the distance) between the touches in each frame.
        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

        // Find the difference in the distances between each frame.
        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

        // Spreading the fingers makes the difference negative and zooms in: a gap going from 100
        // to 120 gives -20. Pinching together, or a gap that stays the same (0), selects zoom out.
        bool zoomIn = deltaMagnitudeDiff < 0;

        SetZoomIn(zoomIn);
    }

    public void SetZoomIn(bool zoomIn)
    {
        // sigZoomChanged fires only on an actual change.
        if (_zoomIn != zoomIn)
        {
            _zoomIn = zoomIn;
            if (sigZoomChanged != null) sigZoomChanged(_zoomIn);
        }
    }

    void CheckSetLookAt()
    {
        MoveLookAtWithTouch();
        CheckLookAtWithinBounds();        
    }

    void MoveLookAtWithTouch()
    {
        Vector3 delta = Vector3.zero;

        // With no touch, or in the update a touch begins (when the previous world position is
        // stale), the camera coasts on momentum, which decays toward zero. During a drag, momentum
        // eases toward the current delta.
        if (!_touchDown || _touchDownStarted)
        {
            delta = _momentum;
            _momentum = Vector3.Lerp(_momentum, Vector3.zero, Time.deltaTime * _momentumDrag);
        }
        else
        {
            delta = _worldTouchPos - _prevWorldTouchPos;
            _momentum = Vector3.Lerp(_momentum, delta, Time.deltaTime * _momentumTorque);
        }

        // Multi-touch blocks panning, although momentum was still updated above.
        if (Input.touchCount > 1)
        {
            return;
        }

        if (delta.sqrMagnitude > 0.0f)
        {
            // Sensitivity scaling applies only when zoomed out.
            if (!_zoomIn)
            {
                delta.x *= _moveSensitivity.x;
                delta.y *= _moveSensitivity.y;
                delta.z *= _moveSensitivity.z;
            }

            // Subtracting the delta moves the view opposite to the finger, so the ground seems to
            // follow the drag; y is forced to 0.
            Vector3 lookAt = new Vector3(_targetLookAt.x - delta.x, 0, _targetLookAt.z - delta.z);

            SetTargetLookAt(lookAt);
        }
    }

    void CheckLookAtWithinBounds()
    {
        Vector3 targetLookAt = _targetLookAt;
        targetLookAt.x = Mathf.Clamp(targetLookAt.x, minBounds.x, maxBounds.x);
        targetLookAt.y = Mathf.Clamp(targetLookAt.y, minBounds.y, maxBounds.y);
        targetLookAt.z = Mathf.Clamp(targetLookAt.z, minBounds.z, maxBounds.z);
        SetTargetLookAt(targetLookAt);

        if (_zoomIn)
        {
            return;
        }

        if (!_touchDown)
        {
            bool insideBounds = true;
            if(targetLookAt.x < minBoundsPanning.x || targetLookAt.x > maxBoundsPanning.x)
                 insideBounds = false;
            if(targetLookAt.y < minBoundsPanning.y || targetLookAt.y > maxBoundsPanning.y)
                insideBounds = false;
            if(targetLookAt.z < minBoundsPanning.z || targetLookAt.z > maxBoundsPanning.z)
                insideBounds = false;

            if (!insideBounds)
            {
                targetLookAt.x = Mathf.Clamp(targetLookAt.x, minBoundsPanning.x, maxBoundsPanning.x);
                targetLookAt.y = Mathf.Clamp(targetLookAt.y, minBoundsPanning.y, maxBoundsPanning.y);
                targetLookAt.z = Mathf.Clamp(targetLookAt.z, minBoundsPanning.z, maxBoundsPanning.z);
            }
        }
        

        // Eases toward the softly clamped target; when no soft clamp applied, this lerps a value
        // to itself.
        targetLookAt = Vector3.Lerp(_targetLookAt, targetLookAt, Time.deltaTime * _lookAtSmoothSpeed);
        SetTargetLookAt(targetLookAt);
    }

    void UpdateLookAt()
    {
        Vector3 lookAt = _targetLookAt;
        // When zoomed in, the look-at trails the target: at 60 fps with a smooth speed of 2, it
        // closes about 3% of the gap per frame.
        if (_zoomIn)
        {
            lookAt = Vector3.Lerp(_lookAt, _targetLookAt, Time.deltaTime * _lookAtSmoothSpeed);
        }
        
        SetLookAt(lookAt);
    }

    void CalculateValues()
    {
        // Smoothstep eases both ends of the zoom: progress 0.5 maps to 0.5, but 0.25 maps to about
        // 0.16.
        float smoothStep = Mathf.SmoothStep(0.0f, 1.0f, _zoomProgress);

        rotation = Mathf.Lerp(minRotation, maxRotation, smoothStep);
        distance = Mathf.Lerp(minDistance, maxDistance, smoothStep);
        tilt = Mathf.Lerp(minTilt, maxTilt, smoothStep);
        fieldOfView = Mathf.Lerp(minFieldOfView, maxFieldOfView, smoothStep);
    }

    void UpdateCamera()
    {
        Quaternion cameraMatrix = (Quaternion.Euler(tilt, rotation, 0));

        // Rotating a -distance offset on local z by tilt (pitch) and rotation (yaw) places the
        // camera behind the look-at, facing it.
        Vector3 offset = new Vector3(0, 0, -distance);
        Vector3 output = ((cameraMatrix * offset) + _lookAt);

        transform.rotation = cameraMatrix;
        transform.position = output;

        if (_camera.orthographic)
        {
            // An orthographic camera uses half the distance as its size, so zooming still changes
            // the scale.
            _camera.orthographicSize = distance * 0.5f;
        }
        else
        {
            _camera.fieldOfView = fieldOfView;
        }
    }

    #region Debug scene elements
    /// <summary>
    /// Red marker that SetLookAt keeps on _lookAt; its renderer stays off unless debug spheres are
    /// visible.
    /// </summary>
    void CreateTargetSphere()
    {
        __targetSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        __targetSphere.transform.localScale = new Vector3(1f, 1f, 1f);
        __targetSphere.GetComponent<Renderer>().material.color = Color.red;
        __targetSphere.layer = LayerMask.NameToLayer("World Objects");
        __targetSphere.name = "TargetSphere";
        __targetSphere.transform.position = _lookAt;

        Renderer renderer = __targetSphere.GetComponent<Renderer>();

        if (renderer != null)
        {
            renderer.material.color = Color.red;
            renderer.enabled = _debugSpheresVisible;
        }
    }

    void CreateTouchSphere()
    {
        __touchSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        __touchSphere.transform.localScale = new Vector3(1f, 1f, 1f);
        __touchSphere.layer = LayerMask.NameToLayer("World Objects");
        __touchSphere.name = "TouchSphere";

        Renderer renderer = __touchSphere.GetComponent<Renderer>();

        if (renderer != null)
        {
            renderer.material.color = Color.blue;
            renderer.enabled = _debugSpheresVisible;
        }
    }

    /// <summary>
    /// Works only while touching with no tutorial highlight shown. If the ray misses the "World
    /// Floor" layer within 1024 units, the previous position is kept while prev is still
    /// overwritten, so that update's delta is zero.
    /// </summary>
    void UpdateWorldTouchPosition()
    {
        if (!_touchDown)
        {
            return;
        }

        if (TutorialHighlight.IsHighlightVisible)
        {
            // Ignore touches while tutorial highlight is visible
            return;
        }

        _prevWorldTouchPos = _worldTouchPos;

        Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray.origin, ray.direction, out hit, 1024, 1 << LayerMask.NameToLayer("World Floor")))
        {
            // place sphere at intersect point
            _worldTouchPos = new Vector3(hit.point.x, 0, hit.point.z);
        }

        if (__touchSphere != null)
        {
            __touchSphere.transform.position = _worldTouchPos;
        }
    }

    void SetDebugSpheresVisible(bool visible)
    {
        if (_debugSpheresVisible != visible)
        {
            _debugSpheresVisible = visible;

            if (__touchSphere != null) __touchSphere.GetComponent<MeshRenderer>().enabled = _debugSpheresVisible;
            if (__targetSphere != null) __targetSphere.GetComponent<MeshRenderer>().enabled = _debugSpheresVisible;
        }
    }
    #endregion

    #region Set properties
    void SetTouchDown(bool touchDown)
    {
        if (_touchDown != touchDown)
        {
            _touchDown = touchDown;
            // Set to true only on a false-to-true change.
            _touchDownStarted = _touchDown;
        }
    }

    void SetTargetLookAt(Vector3 targetLookAt)
    {
        if (_targetLookAt != targetLookAt)
        {
            _targetLookAt = targetLookAt;
        }
    }

    void SetLookAt(Vector3 lookAt)
    {
        if (_lookAt != lookAt)
        {
            _lookAt = lookAt;
            if (__targetSphere != null) __targetSphere.transform.position = _lookAt;
        }
    }
    #endregion
    
    #region pan methods
    public void PanToObject(GameObject target, float duration)
    {
        Vector3 lookAt = _targetLookAt;
        // Changes only the z of the current target and keeps x and y.
        lookAt.z = target.transform.position.z;
        
        StartCoroutine(PanToLookAtCoroutine(lookAt, duration));
    }
    
    IEnumerator PanToLookAtCoroutine(Vector3 targetLookAt, float duration)
    {
        Vector3 startLookAt = _targetLookAt;

        float timer = 0.0f;
        // A duration of zero or less skips the loop, so nothing moves. The last step can push
        // timer past duration, but SmoothStep clamps its input, so the final target is exactly
        // targetLookAt.
        while (timer < duration)
        {
            timer += Time.smoothDeltaTime;

            float smoothStep = Mathf.SmoothStep(0.0f, 1.0f, timer / duration);
            Vector3 lookAt = Vector3.Lerp(startLookAt, targetLookAt, smoothStep);

            // Each step overwrites the target, but momentum and bounds clamping in OnUpdate still
            // act on it afterwards.
            SetTargetLookAt(lookAt);

            yield return new WaitForEndOfFrame();
        }
    }
    #endregion
}
