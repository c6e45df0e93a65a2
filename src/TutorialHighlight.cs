/*
 * Keeps a highlight rectangle over a target each frame: UI targets are matched in center and size,
 * scene objects are projected from the town camera onto the main canvas. A static count of enabled
 * highlights tells other code whether any is visible.
 */
using UnityEngine;

public class TutorialHighlight : TutorialElement {
    [SerializeField]
    private Vector2 _padding;

    private RectTransform _rectTransform;
    private Transform _target;
    private RectTransform _targetRectTransform;

    /// <summary>
    /// Shared by all highlights: raised in OnEnable and lowered in OnDisable, so it equals the
    /// number of enabled instances.
    /// </summary>
    private static int _highlightsCount = 0;

    protected override void Awake() {
        base.Awake();
        _rectTransform = GetComponent<RectTransform>();
    }

    public static bool IsHighlightVisible { get { return _highlightsCount > 0; } }

    private void OnEnable() {
        _highlightsCount++;
    }

    private void OnDisable() {
        _highlightsCount--;
    }

    public void SetTarget(Transform target) {
        if (_target != target) {
            _target = target;
            // A non-UI Transform gives null here, which selects the projection path in Update.
            _targetRectTransform = _target as RectTransform;
        }
    }

    private void Update() {
        if (_rectTransform == null || _target == null) {
            return;
        }

        if (_targetRectTransform != null) {
            _rectTransform.position = _targetRectTransform.GetWorldCenter();
            _rectTransform.sizeDelta = new Vector2(_targetRectTransform.rect.width, _targetRectTransform.rect.height);
        } else {
            Camera screenCamera = ScreenManager.Instance.Camera;
            Camera townCamera = TownController.Instance.townCamera.Camera;
            Canvas mainCanvas = Transient.GetObject<Canvas>("MAIN_CANVAS");

            if (screenCamera != null && townCamera != null) {
                Vector3 screenPoint = townCamera.WorldToScreenPoint(_target.position);
                // Setting z to the canvas plane distance puts the converted point on the canvas
                // plane in front of the screen camera.
                screenPoint.z = mainCanvas.planeDistance;
                Vector3 worldPoint = screenCamera.ScreenToWorldPoint(screenPoint);
                _rectTransform.position = worldPoint;
            }
        }
    }
}
