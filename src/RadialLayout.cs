/*
 * Places the active children of a UI element along a circular arc, spaced evenly by angle, and can
 * rotate each child. Radius, arc width and child rotation each grow linearly with the number of
 * active children through the per-child fields. All placement happens in CalculateRadial. It runs
 * on enable and whenever the layout system asks for layout input, so the SetLayout passes have
 * nothing left to do.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialLayout : LayoutGroup
{
    [SerializeField]
    private float _fanRadius = 100.0f;

    [SerializeField]
    [Range(0.0f, 360.0f)]
    public float _fanRange = 180.0f;

    [SerializeField]
    private float _fanRadiusPerChild = 0.0f;

    [SerializeField]
    [Range(0.0f, 360.0f)]
    public float _fanRangePerChild = 0.0f;

    [SerializeField]
    [Range(-180.0f, 180.0f)]
    public float _fanOffset = 0.0f;

    [SerializeField]
    [Range(-180.0f, 180.0f)]
    public float _childRange = 0.0f;

    [SerializeField]
    [Range(-180.0f, 180.0f)]
    public float _childRangePerChild = 0.0f;

    [SerializeField]
    [Range(-180.0f, 180.0f)]
    public float _childOffset = 0.0f;

    protected override void OnEnable()
    {
        base.OnEnable();

        this.CalculateRadial();
    }

    public override void SetLayoutHorizontal()
    {
        
    }

    public override void SetLayoutVertical()
    {

    }
    
    public override void CalculateLayoutInputVertical()
    {
        this.CalculateRadial();
    }

    public override void CalculateLayoutInputHorizontal()
    {
        this.CalculateRadial();
    }

    void CalculateRadial()
    {
        // Releases the properties driven on the previous pass; they are added again below for the
        // children that are still active.
        this.m_Tracker.Clear();

        var activeChildCount = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            // Every child must be a RectTransform, because the cast throws otherwise.
            var child = (RectTransform)transform.GetChild(i);
            if (child != null && child.gameObject.activeSelf)
            {
                activeChildCount++;
            }
        }

        if (activeChildCount == 0)
        {
            return;
        }

        var radius = this._fanRadius + this._fanRadiusPerChild * activeChildCount;
        var range = this._fanRange + this._fanRangePerChild * activeChildCount;
        var childRange = this._childRange + this._childRangePerChild * activeChildCount;

        var activeIx = 0;

        for (int i = 0; i < transform.childCount; i++)
        {
            var child = (RectTransform)transform.GetChild(i);
            if (child != null && child.gameObject.activeSelf)
            {
                // Spreads the active children evenly from 0 to 1. A lone child gets 0.5 and sits
                // at the middle of the arc.
                var fraction = activeChildCount > 1 ? (float)activeIx / ((float)activeChildCount - 1.0f) : 0.5f;
                // Angles run counterclockwise from +X, so the arc is centered straight up and
                // fills from left to right. With 3 children and range 180, fractions 0, 0.5 and 1
                // give 180°, 90° and 0°, which place the children at (-r,0), (0,r) and (r,0).
                var angle = 90.0f - Mathf.Lerp(-range * 0.5f, range * 0.5f, fraction) + this._fanOffset;

                this.m_Tracker.Add(this, child,
                DrivenTransformProperties.Pivot
                    | DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition);

                var pos = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f);
                child.localPosition = pos * radius;
                // The pivot and anchors are centered so that the child's center lands on the
                // computed point.
                child.pivot = child.anchorMax = child.anchorMin = new Vector2(0.5f, 0.5f);

                // Rotation follows the same fraction. Before the offset is added, the first child
                // is turned by -childRange/2 about Z and the last by +childRange/2.
                var childAngle = Mathf.Lerp(-childRange * 0.5f, childRange * 0.5f, fraction) + this._childOffset;
                child.localRotation = Quaternion.Euler(0f, 0f, childAngle);

                activeIx++;
            }
        }
    }
}
