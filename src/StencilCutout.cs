/*
 * Turns its Graphic into a stencil writer for the UI. As an IMaterialModifier, it swaps the
 * graphic's material for a stencil material matched to how many masks enclose it. As a raycast
 * filter, it reports whether a screen point lies inside its rectangle, which StencilRaycastBlock
 * uses to let clicks through. Enabling and disabling dirty the material and notify children so
 * their stencil materials are rebuilt.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof (RectTransform))]
[DisallowMultipleComponent]
public class StencilCutout : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
{
    private RectTransform _rectTransform;

    public RectTransform RectTransform
    {
        get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); }
    }

    private Graphic _graphic = null;
    private Material _maskMaterial;

    [SerializeField]
    private bool _showMaskGraphic = false;

    protected override void Awake()
    {
        base.Awake();

        InitComponents();
    }

    private void InitComponents()
    {
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        if (_graphic == null)
        {
            _graphic = GetComponent<Graphic>();

            if (_graphic != null)
            {
                _graphic.SetMaterialDirty();
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (_graphic != null)
        {
            _graphic.SetMaterialDirty();
        }

        MaskUtilities.NotifyStencilStateChanged(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (_graphic != null)
        {
            _graphic.SetMaterialDirty();
        }

        StencilMaterial.Remove(_maskMaterial);
        _maskMaterial = null;

        MaskUtilities.NotifyStencilStateChanged(this);
    }

    public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (!isActiveAndEnabled)
            return false;

        // Relies on the field filled in Awake rather than the lazy RectTransform property.
        return RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, sp, eventCamera);
    }

    public virtual Material GetModifiedMaterial(Material baseMaterial)
    {
        var rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
        var graphic = GetComponent<Graphic>();

        if (graphic == null || !isActiveAndEnabled)
        {
            return baseMaterial;
        }

        var stencilDepth = MaskUtilities.GetStencilDepth(transform, rootCanvas);

        // The stencil buffer has eight bits, one per nesting level, so from depth 8 on the graphic
        // renders with its base material.
        if (stencilDepth >= 8)
        {
            Debug.LogError("Attempting to use a stencil mask with depth > 8", gameObject);
            return baseMaterial;
        }

        int desiredStencilBit = 1 << stencilDepth;

        if (desiredStencilBit == 1)
        {
            // Writes 1 wherever it draws, with no test. A zero color mask keeps the graphic
            // invisible unless _showMaskGraphic is set.
            var inMaterial = StencilMaterial.Add(baseMaterial, 1, StencilOp.Replace, CompareFunction.Always, _showMaskGraphic ? ColorWriteMask.All : 0);

            // The new material is added before the old one is removed, so a material shared by
            // both stays referenced.
            StencilMaterial.Remove(_maskMaterial);
            _maskMaterial = inMaterial;
            return _maskMaterial;
        }

        // Passes only where every enclosing level's bit is set, then adds its own bit. For
        // example, at depth 2: bit 4, reference 7, read mask 3 and write mask 7 draw where the
        // buffer holds 3 and leave 7.
        var modifiedMaterial = StencilMaterial.Add(baseMaterial, desiredStencilBit | (desiredStencilBit - 1), StencilOp.Replace, CompareFunction.Equal, _showMaskGraphic ? ColorWriteMask.All : 0, desiredStencilBit - 1, desiredStencilBit | (desiredStencilBit - 1));
        StencilMaterial.Remove(_maskMaterial);
        _maskMaterial = modifiedMaterial;

        return _maskMaterial;
    }
}
