/*
 * Snaps a horizontally scrolling grid to one item at a time and enlarges the item at the snap
 * point. Awake finds the grid below this object and the ScrollRect above it. While the component
 * is enabled, each AppManager tick rebuilds the list of active items, derives the selected index
 * from the content's x position and eases the item scales. Once the pointer is up and the scroll
 * has slowed below a threshold, the tick also eases the content toward the selected or requested
 * item. Drag events received here are forwarded to the ScrollRect, and a drag in progress cancels
 * any target set through TargetIx.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using UnityEngine.EventSystems;

public class ScrollRectGridSnap : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [SerializeField]
    private float _snapSpeed = 15f;

    [SerializeField]
    private float _scrollThreshold = 400f;

    [SerializeField]
    private float _selectedScale = 1.5f;

    [SerializeField]
    private float _unselectedScale = 1.0f;

    [SerializeField]
    private SFXPreset _sfxSelectionChanged = null;

    private GridLayoutGroup _grid;
    private ScrollRect _scrollRect;
    private RectTransform _content;
    private bool _pointerDown;
    private bool _isDragging;

    /// <summary>
    /// Index of the item at the snap point, or -1 until the first tick finds one.
    /// </summary>
    private int _selectedIx = -1;

    /// <summary>
    /// Item requested through TargetIx or AutoScrollToIx, or -1 for none. Until the selection
    /// reaches it, it replaces the selected item as the snap destination.
    /// </summary>
    private int _targetIx = -1;

    public Action<int> sigSelectedIxChanged;

    /// <summary>
    /// Active content children in sibling order. The list is rebuilt every tick, so indices skip
    /// inactive items.
    /// </summary>
    private List<Transform> _contentChildren = new List<Transform>();

    public int ChildCount
    {
        get { return this._contentChildren.Count; }
    }

    public int SelectedIx
    {
        get { return this._selectedIx; }
    }

    public int TargetIx
    {
        get { return this._targetIx; }
        set { this.SetTargetIx(value); }
    }

    void Awake()
    {
        this._grid = GetComponentInChildren<GridLayoutGroup>();
        this._scrollRect = GetComponentInParent<ScrollRect>();
        this._content = this._scrollRect.content;
    }

    private void OnEnable()
    {
        AppManager.sigTick += Tick;
        this.UpdateContentChildren();
    }

    private void OnDisable()
    {
        AppManager.sigTick -= Tick;
    }

    void Tick(float deltaTime)
    {
        this.UpdateContentChildren();

        // Selection is recomputed before the pointer check, so it keeps following the content
        // while the user drags.
        var selectedIxCurrent = this.GetIndexFromContentPosition(this._content.localPosition);
        this.SetSelectedIx(selectedIxCurrent);

        this.UpdateItemScale(deltaTime);

        if (this._pointerDown)
        {
            return;
        }

        // Snapping waits until the ScrollRect's inertia drops under the threshold, so a fast flick
        // coasts across items first.
        if (Mathf.Abs(this._scrollRect.velocity.x) < this._scrollThreshold)
        {
            var contentPosCurrent = (Vector2)this._content.localPosition;

            var ixTarget = this._selectedIx;
            if (this._targetIx >= 0)
            {
                ixTarget = this._targetIx;
            }

            var contentPosTarget = this.GetContentPositionFromIndex(ixTarget);
            if (contentPosCurrent != contentPosTarget)
            {
                // The easing depends on frame rate and is clamped to a full step. At 60 fps and
                // speed 15, alpha is 0.25, so each tick covers a quarter of the remaining
                // distance.
                var alpha = deltaTime * this._snapSpeed;
                if (alpha > 1.0f)
                {
                    alpha = 1.0f;
                }
                contentPosCurrent = Vector2.Lerp(contentPosCurrent, contentPosTarget, alpha);
                // Once within 0.001 units, the content is set exactly on the target so the lerp
                // doesn't creep toward it forever.
                if (Vector3.Distance(contentPosCurrent, contentPosTarget) < .001F)
                {
                    contentPosCurrent = contentPosTarget;
                }
                this._content.localPosition = contentPosCurrent;
            }
        }
    }

    public Transform GetChild(int ix)
    {
        var child = (Transform)null;
        if (ix >= 0 && ix < this._contentChildren.Count)
        {
            child = this._contentChildren[ix];
        }
        return child;
    }

    public void ScrollToIx(int ix)
    {
        var contentPosTarget = this.GetContentPositionFromIndex(ix);
        if (this._content != null)
        {
            this._content.localPosition = contentPosTarget;
        }
    }

    public void AutoScrollToIx(int ix)
    {
        // This writes the field directly, so unlike the TargetIx setter it is not turned into -1
        // during a drag.
        this._targetIx = ix;
    }

    private void SetSelectedIx(int ix)
    {
        if (this._selectedIx != ix)
        {
            this._selectedIx = ix;

            // A target that has been reached is cleared, so the snap goes back to following the
            // selection.
            if (this._targetIx == this._selectedIx)
            {
                this.SetTargetIx(-1);
            }

            // Each change of selection plays the preset and notifies listeners, including the
            // first change away from -1.
            SFXManager.PlaySFX(this._sfxSelectionChanged);

            if (this.sigSelectedIxChanged != null)
            {
                this.sigSelectedIxChanged(this._selectedIx);
            }
        }
    }

    private void SetTargetIx(int ix)
    {
        // While dragging, any requested target becomes -1 so the content isn't pulled away from
        // the user's drag.
        if(this._isDragging)
        {
            ix = -1;
        }

        if (this._targetIx != ix)
        {
            this._targetIx = ix;
        }
    }

    private void UpdateItemScale(float deltaTime)
    {
        // Item scales ease at a fixed rate of 15 per second, independent of the snap speed.
        var lerpAlpha = deltaTime * 15.0f;
        if (lerpAlpha > 1.0f)
        {
            lerpAlpha = 1.0f;
        }

        for (int ix = 0; ix < this._contentChildren.Count; ix++)
        {
            var child = this._contentChildren[ix];

            var scaleTarget = new Vector3();
            if (this._selectedIx == ix)
            {
                scaleTarget = new Vector3(this._selectedScale, this._selectedScale, 1.0f);
            }
            else
            {
                scaleTarget = new Vector3(this._unselectedScale, this._unselectedScale, 1.0f);
            }

            child.localScale = Vector3.Lerp(child.localScale, scaleTarget, lerpAlpha);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        this._pointerDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this._pointerDown = false;
    }

    /// <summary>
    /// This component receives the drag events, so they are passed on to let the ScrollRect scroll.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (this._scrollRect != null)
        {
            this._scrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        this._isDragging = false;

        if (this._scrollRect != null)
        {
            this._scrollRect.OnEndDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        this._isDragging = true;

        if (this._scrollRect != null)
        {
            this._scrollRect.OnBeginDrag(eventData);
        }
    }

    private void UpdateContentChildren()
    {
        this._contentChildren.Clear();

        for (int childIx = 0; childIx < this._content.childCount; childIx++)
        {
            Transform child = this._content.GetChild(childIx);
            if (child.gameObject.activeSelf)
            {
                this._contentChildren.Add(child);
            }
        }
    }

    int GetIndexFromContentPosition(Vector2 contentPos)
    {
        int ix = -1;

        // Uses the distance from the origin, so positive and negative x give the same index. For
        // each item it walks a cell and then a gap. With cell 100 and spacing 20, x = -250 passes
        // cell 0 (0–100), a gap (100–120), cell 1 (120–220) and a gap (220–240), then lands in
        // cell 2 (240–340). With no items the result is -1.
        var itemPosX = Mathf.Abs(contentPos.x);
        var itemPosXStart = 0.0f;

        for (int childIx = 0; childIx < this._contentChildren.Count; childIx++)
        {
            ix = childIx;

            if (itemPosX > itemPosXStart)
            {
                if (itemPosX < itemPosXStart + this._grid.cellSize.x)
                {
                    break;
                }
            }

            itemPosXStart += this._grid.cellSize.x;

            if (itemPosX > itemPosXStart)
            {
                if (itemPosX < itemPosXStart + this._grid.spacing.x)
                {
                    if (itemPosXStart - itemPosX < this._grid.spacing.x * 0.5f)
                    {
                        ix = childIx;
                    }
                    else
                    {
                        ix = childIx + 1;
                    }
                    break;
                }
            }

            itemPosXStart += this._grid.spacing.x;
        }

        return ix;
    }

    Vector2 GetContentPositionFromIndex(int ix)
    {
        var contentPos = Vector2.zero;

        if (this._grid != null)
        {
            // Targets the center of item ix, negated so that later items are brought in by moving
            // the content left. With cell 100, spacing 20 and index 2, this gives -(100·2.5 +
            // 20·2) = -290, the center of the third cell.
            contentPos.x = this._grid.cellSize.x * (ix + 0.5f);

            if (ix > 0)
            {
                contentPos.x += this._grid.spacing.x * ix;
            }

            contentPos.x = -contentPos.x;
        }

        return contentPos;
    }
}
