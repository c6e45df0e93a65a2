/*
 * Forwards pointer and drag events from a child to the nearest ScrollRectGridSnap above it, so
 * dragging over the child still scrolls the grid.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class InputPassThrough : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    private Button _button;
    private ScrollRectGridSnap _scrollRectGridSnap;

    private void Awake()
    {
        InitComponents();
    }

    private void OnTransformParentChanged()
    {
        // Looks the snap up again when reparented, so an item moved into another list forwards to
        // the new one.
        InitComponents();
    }

    private void InitComponents()
    {
        // The Button is optional; with none, only the forwarding happens.
        _button = GetComponent<Button>();
        _scrollRectGridSnap = GetComponentInParent<ScrollRectGridSnap>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_scrollRectGridSnap != null)
        {
            _scrollRectGridSnap.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_scrollRectGridSnap != null)
        {
            _scrollRectGridSnap.OnPointerUp(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_scrollRectGridSnap != null)
        {
            _scrollRectGridSnap.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_scrollRectGridSnap != null)
        {
            _scrollRectGridSnap.OnEndDrag(eventData);
        }

        if (_button != null)
        {
            _button.enabled = true;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_scrollRectGridSnap != null)
        {
            _scrollRectGridSnap.OnBeginDrag(eventData);
        }

        if (_button != null)
        {
            // A disabled Button does not react, so it stays off from drag start until OnEndDrag
            // turns it back on.
            _button.enabled = false;
        }
    }
}
