using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes its own RectTransform to the largest listed child plus padding, never below _minSize, and
/// marks the driven axes so the inspector locks them.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class BestFitter : UIBehaviour, ILayoutSelfController
{
    // SERIALIZE FIELDS
    
    [SerializeField] List<RectTransform> _transforms = new List<RectTransform> ();
    [SerializeField] Vector2 _minSize;
    [SerializeField] bool _scaleWidth = true;
    [SerializeField] bool _scaleHeight = true;
    [SerializeField] Vector2 _padding;
    
    // MEMBERS

    RectTransform _rectTransform;
    Dictionary<RectTransform, Vector2> _childSize;
    DrivenRectTransformTracker _tracker;
    bool _isDirty; // true whenever wile be something that needs recalculating

    // MONOBEHAVIOR METHODS

	protected override void Awake ()
	{
        base.Awake();
        InitComponents();
	}

    void InitComponents()
    {
        if (_childSize == null)
        {
            _childSize = new Dictionary<RectTransform, Vector2> ();
        }

        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform> ();
        }
    }

	protected override void OnEnable ()
    {
		base.OnEnable();

		if (_isDirty)
        {
            // Picks up changes that arrived while the component was disabled.
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Releases the driven size so the RectTransform can be edited again while disabled.
        _tracker.Clear();
    }

	//mark the UI as dirty internally and let it know it is time to scale
	protected void SetDirty ()
    {
		if (_isDirty)
        {
			return;
        }

		_isDirty = true;

		// While inactive only the flag is set; OnEnable schedules the rebuild later.
		if (IsActive())
        {
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
        }
	}

    //this code will run before we ask the canvas to update as it has not already been updated at this point
    public void SetLayoutHorizontal()
        //we are going to need to scale the UI (and its child image) is this is the latest width
    {
        if (_isDirty)
        {
            UpdateFitting();
        }
    }

    public void SetLayoutVertical()
    {
        if (_isDirty)
        {
            UpdateFitting();
        }
    }

    void Update ()
    {
        // Needed in edit mode, where Update can run before Awake has set the fields.
        InitComponents();

        //if we have added a new sprite or the sprites have changed size - make sure we resize
        if (UpdateChildSizes())
        {
            SetDirty();
        }
    }

    bool UpdateChildSizes()
    {
        bool changed = false;

        // Null entries are skipped, and children that are removed from the list keep their cached
        // sizes.
        for (int childIx = 0; childIx < _transforms.Count; childIx++)
        {
            RectTransform child = _transforms[childIx];

            if (child)
            {
                if (_childSize.ContainsKey(child))
                {
                    if (_childSize[child] != child.rect.size)
                    {
                        changed = true;
                        _childSize[child] = child.rect.size;
                    }
                }
                else
                {
                    changed = true;
                    _childSize[child] = child.rect.size;
                }
            }
        }

        return changed;
    }

	void UpdateFitting ()
	{
        // Cleared first so the horizontal and vertical layout passes run the fit only once per
        // change.
        _isDirty = false;

        Vector2 currSize = Vector2.zero;
        for (int childIx = 0; childIx < _transforms.Count; childIx++)
        {
            RectTransform child = _transforms[childIx];

            if (child == null)
            {
                continue;
            }

            currSize.x = Mathf.Max(currSize.x, child.rect.size.x);
            currSize.y = Mathf.Max(currSize.y, child.rect.size.y);
        }

        // Example: children 80x40 with padding (10,10) and _minSize (100,0) give 100x50.
        currSize.x = Mathf.Max(currSize.x + _padding.x, _minSize.x);
        currSize.y = Mathf.Max(currSize.y + _padding.y, _minSize.y);

        // only update size if things have changed
        if (_rectTransform.sizeDelta != currSize)
        {
            _tracker.Clear();

            if (_scaleWidth)
            {
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, currSize.x);
                _tracker.Add(this, _rectTransform, DrivenTransformProperties.SizeDeltaX);
            }

            if (_scaleHeight)
            {
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, currSize.y);
                _tracker.Add(this, _rectTransform, DrivenTransformProperties.SizeDeltaY);
            }

            if (IsActive())
            {
                // Throws when there is no parent RectTransform.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform.parent.GetComponent<RectTransform>());
            }
        }
	}
}
