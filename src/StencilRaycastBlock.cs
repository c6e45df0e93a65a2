/*
 * Blocks UI raycasts over its rectangle except through StencilCutout components beneath it.
 * Interactable switches its Graphic's raycast target on and off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class StencilRaycastBlock : MonoBehaviour, ICanvasRaycastFilter
{
    private bool _interactable;

    private Graphic _graphic;
    private RectTransform _rectTransform;
    private List<StencilCutout> _cutouts = new List<StencilCutout>();

    public bool Interactable 
    {
        get { return _interactable; }
        set { SetInteractable(value); }
    }

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _graphic = GetComponent<Graphic>();
    }

    public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // Cutouts are gathered on every query, so children added or removed at run time count.
        // Inactive ones are skipped.
        _cutouts.Clear();
        GetComponentsInChildren(_cutouts);

        // With no active cutout, the block lets every raycast through instead of blocking.
        if (!isActiveAndEnabled || _cutouts.Count == 0)
            return false;

        var result = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, sp, eventCamera);

        //See if any of the cutouts don't consider this a valid raycast location.
        if (result)
        {
            for (int i = 0; i < _cutouts.Count; i++)
            {
                // One cutout containing the point is enough to let the raycast reach what lies
                // behind.
                if (_cutouts[i].IsRaycastLocationValid(sp, eventCamera))
                {
                    result = false;
                }
            }
        }

        return result;
    }

    private void SetInteractable(bool interactable)
    {
        if (_interactable != interactable)
        {
            _interactable = interactable;

            if (_graphic != null)
            {
                _graphic.raycastTarget = interactable;
            }
        }
    }
}
