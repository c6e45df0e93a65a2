/*
 * Highlights a drop target while a DraggableItem is dragged over it and reports drops. Entering
 * during a drag adopts DraggableItem.DraggedItem and hooks its sigDragEnd; leaving only sets
 * _hasExited, and the next unscaled tick releases the item. A drag that ends while an item is held
 * fires the drop event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragReceiver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
#pragma warning disable 0649
    [SerializeField]
    private DraggedItemDropEvent _onItemDropped;
    [SerializeField]
    private Graphic _animatableGraphic;
    [SerializeField]
    private Color _animateNormalCol = Color.white;
    [SerializeField]
    private Color _animateUnderDragCol = Color.white;
    [SerializeField]
    private SFXPreset _sfxItemDropped;
#pragma warning restore 0649
    /// <summary>
    /// Set only between an enter and the following exit or drop.
    /// </summary>
    private DraggableItem _activeDraggableItem;
    private bool _hasExited;

    private void Awake()
    {
        UpdateAnimatableGraphic(0.0f);
    }

    /// <summary>
    /// Skips an unchanged item, so a repeat enter does not restart the fade; the old item's
    /// sigDragEnd is unhooked before the new one is hooked.
    /// </summary>
    private void SetActiveDraggableItem(DraggableItem activeDraggableItem)
    {
        if (_activeDraggableItem != activeDraggableItem)
        {
            if (_activeDraggableItem != null)
            {
                _activeDraggableItem.sigDragEnd -= OnDragEnd;

                // iTween calls UpdateAnimatableGraphic by name with each tweened value, fading the
                // colour back over 0.2 seconds.
                iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.2f, "easetype", "linear", "onupdate", "UpdateAnimatableGraphic"));
            }

            _activeDraggableItem = activeDraggableItem;

            if (_activeDraggableItem != null)
            {
                _activeDraggableItem.sigDragEnd += OnDragEnd;

                iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.2f, "easetype", "linear", "onupdate", "UpdateAnimatableGraphic"));
            }
        }
    }

    private void Tick(float deltaTime)
    {
        if (_hasExited)
        {
            SetActiveDraggableItem(null);

            AppManager.sigTickUnscaled -= Tick;
        }
    }

    public void UpdateAnimatableGraphic(float alpha)
    {
        if (_animatableGraphic != null)
        {
            _animatableGraphic.color = Color.Lerp(_animateNormalCol, _animateUnderDragCol, alpha);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DraggableItem.DraggedObject != null)
        {
            AppManager.sigTickUnscaled += Tick;

            SetActiveDraggableItem(DraggableItem.DraggedItem);

            _hasExited = false;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hasExited = true;
    }

    private void OnDragEnd(DraggableItem item)
    {
        if (_activeDraggableItem != null)
        {
            SFXManager.PlaySFX(_sfxItemDropped);

            // DraggableItem raises sigDragEnd before it nulls DraggedObject, so the dropped object
            // is still readable here.
            _onItemDropped.Invoke(_activeDraggableItem, this, DraggableItem.DraggedObject);

            SetActiveDraggableItem(null);
        }
    }
}
