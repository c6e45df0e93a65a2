/*
 * Forwards presses on a list item to its ScrollList, and turns a release without a drag into a
 * select event on this item. The parent list comes from ScrollList.AddItem, or from the parents at
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollListItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    // PROPERTIES

    public ScrollList ParentList { set { _parentList = value; } }
    public int Index { get { return _index; } set { _index = value; } }

    // PROTECTED FIELDS

    protected ScrollList _parentList;

    // PRIVATE FIELDS

    bool _isDragging;
    int _index;

    // MONOBEHAVIOR METHODS

    void Start()
    {
        if (_parentList == null)
        {
            _parentList = GetComponentInParent<ScrollList>();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_parentList != null)
        {
            _parentList.OnPointerDown(eventData);
        }

        _isDragging = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_parentList != null)
        {
            _parentList.OnPointerUp(eventData);
        }

        // Only select when the press ended without the pointer having been dragged.
        _isDragging = eventData.dragging;
        // The event system sets dragging once the pointer passes the drag threshold, so a swipe
        // scrolls without selecting.
        if (!_isDragging)
        {
            ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.selectHandler);
        }

        _isDragging = false;
    }
}
