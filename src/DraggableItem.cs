/*
 * Lets a UI element be dragged with the mouse, or a separate prefab in its place, and publishes
 * the drag through the static DraggedItem and DraggedObject so drop targets can read it. Pointer
 * down starts a per-tick poll that tracks the mouse until the left button is released, and the
 * drag only begins once movement leaves the deadzone in an allowed direction. While dragging, the
 * parent ScrollRect and this Graphic's raycasts are off. At the end sigDragEnd fires first, then
 * the object returns to its start and the statics are cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableItem : MonoBehaviour, IPointerDownHandler
{
#pragma warning disable 0649
    [SerializeField]
    private RectTransform _draggedItemPrefab;
    [SerializeField]
    private ScrollRect _parentScrollRect;
    [SerializeField]
    private float _deadzoneX = 10.0f;
    [SerializeField]
    private float _deadzoneY = 10.0f;
    [SerializeField]
    private bool _startDragVertical = true;
    [SerializeField]
    private bool _startDragHorizontal = false;
    [SerializeField]
    private Graphic _animatableGraphic;
    [SerializeField]
    private Color _animateNormalCol = Color.white;
    [SerializeField]
    private Color _animateDraggedCol = Color.white;
    [SerializeField]
    private SFXPreset _sfxDragStart;
#pragma warning restore 0649
    private RectTransform _rectTransform;
    private Graphic _graphic;
    /// <summary>
    /// Shared by every instance, so only one drag is published at a time; DragReceiver reads it on
    /// pointer enter.
    /// </summary>
    private static DraggableItem _draggedItem;

    public static DraggableItem DraggedItem
    {
        get { return _draggedItem; }
    }

    private static GameObject _draggedObject;
    public static GameObject DraggedObject
    {
        get { return _draggedObject; }
    }

    private Vector2 _startMousePos;
    private Vector2 _lastMousePos;
    private Vector2 _startTransformPos;
    private Vector2 _transformPos;

    private bool _dragStarted;

    public System.Action<DraggableItem> sigDragStart;
    public System.Action<DraggableItem> sigDragEnd;

    private void Awake()
    {
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        if (_parentScrollRect == null)
        {
            _parentScrollRect = GetComponentInParent<ScrollRect>();
        }

        if (_draggedItemPrefab != null && _draggedItemPrefab.gameObject != gameObject)
        {
            _draggedItemPrefab.gameObject.SetActive(false);
        }

        if (_graphic == null)
        {
            _graphic = GetComponent<Graphic>();
        }

        UpdateAnimatableGraphic(0.0f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _startMousePos = _lastMousePos = eventData.position;
        // Tracking starts from this item's own position even when a separate prefab is dragged, so
        // the prefab is moved to sit over this item.
        _transformPos = _rectTransform.position;

        AppManager.sigTick += Tick;

        _dragStarted = false;
    }

    public void Tick(float deltaTime)
    {
        Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        // Movement since the last tick is added to _transformPos before the drag begins too, so
        // once it starts the object already includes the deadzone travel.
        Vector2 worldPosDelta = _graphic.ScreenToWorldPoint(mousePos) - _graphic.ScreenToWorldPoint(_lastMousePos);
        _lastMousePos = mousePos;

        _transformPos += worldPosDelta;

        // Drag begin
        if (!_dragStarted)
        {
            float deltaX = Mathf.Abs(_startMousePos.x - mousePos.x);
            float deltaY = Mathf.Abs(_startMousePos.y - mousePos.y);

            bool dragBegin = false;
            // Example with both deadzones at 10: a move of dx 3, dy 12 starts a vertical-only
            // drag, while dx 12, dy 12 starts one only when both directions are allowed. With
            // neither flag set, a drag never begins.
            if (_startDragVertical && _startDragHorizontal)
            {
                dragBegin |= deltaX > _deadzoneX || deltaY > _deadzoneY;
            }
            else if (_startDragVertical)
            {
                dragBegin |= deltaX < _deadzoneX && deltaY > _deadzoneY;
            }
            else if (_startDragHorizontal)
            {
                dragBegin |= deltaX > _deadzoneX && deltaY < _deadzoneY;
            }

            if (dragBegin)
            {
                OnDragStart();
            }
        }

        // Drag update
        if (_dragStarted)
        {
            OnDrag();
        }

        // End
        if (Input.GetMouseButtonUp(0))
        {
            // The poll ends on release even if no drag began, so a plain tap leaves nothing
            // subscribed.
            AppManager.sigTick -= Tick;

            if (_dragStarted)
            {
                OnDragEnd();
            }
        }
    }

    public void UpdateAnimatableGraphic(float alpha)
    {
        if (_animatableGraphic != null)
        {
            _animatableGraphic.color = Color.Lerp(_animateNormalCol, _animateDraggedCol, alpha);
        }
    }

    private void OnDragStart()
    {
        if (_dragStarted)
        {
            return;
        }

        if (_draggedItemPrefab != null)
        {
            // The prefab is shown only for the drag; Awake and OnDragEnd hide it unless it is this
            // GameObject.
            _draggedObject = _draggedItemPrefab.gameObject;
            _draggedObject.SetActive(true);
        }
        else
        {
            _draggedObject = gameObject;
        }

        _draggedItem = this;

        _startTransformPos = _draggedObject.transform.localPosition;

        if (_parentScrollRect != null)
        {
            _parentScrollRect.enabled = false;
        }

        if (_graphic != null)
        {
            // Stops this item's Graphic from catching raycasts, so pointer events reach what lies
            // beneath, such as a DragReceiver.
            _graphic.raycastTarget = false;
        }

        iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.2f, "easetype", "linear", "onupdate", "UpdateAnimatableGraphic"));

        SFXManager.PlaySFX(_sfxDragStart);

        _dragStarted = true;

        if (sigDragStart != null)
        {
            sigDragStart(this);
        }
    }

    private void OnDrag()
    {
        if (_draggedObject != null)
        {
            Vector3 draggedPos = _draggedObject.transform.position;
            // Only x and y follow the pointer; z is kept.
            draggedPos.x = _transformPos.x;
            draggedPos.y = _transformPos.y;
            _draggedObject.transform.position = draggedPos;
        }
    }

    private void OnDragEnd()
    {
        if (!_dragStarted)
        {
            return;
        }

        if (sigDragEnd != null)
        {
            // Raised while DraggedItem and DraggedObject are still set, so listeners can read
            // them.
            sigDragEnd(this);
        }

        if (_draggedObject != null)
        {
            Vector3 draggedPos = _draggedObject.transform.localPosition;
            draggedPos.x = _startTransformPos.x;
            draggedPos.y = _startTransformPos.y;
            _draggedObject.transform.localPosition = draggedPos;
        }

        if (_draggedItemPrefab != null && _draggedItemPrefab.gameObject != gameObject)
        {
            _draggedItemPrefab.gameObject.SetActive(false);
        }

        if (_parentScrollRect != null)
        {
            _parentScrollRect.enabled = true;
        }

        if (_graphic != null)
        {
            _graphic.raycastTarget = true;
        }

        // Stops any running highlight tween on this GameObject so it cannot overwrite the reset
        // colour.
        iTween.Stop(gameObject);

        UpdateAnimatableGraphic(0.0f);

        _draggedObject = null;
        _draggedItem = null;
    }
}
