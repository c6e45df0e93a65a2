/*
 * Drives a horizontal snapping list on a ScrollView. Items live in _items, the enabled ones are
 * indexed by _activeItems, and _selectedIx and _targetIx are positions in _activeItems, not in
 * _items. Scroll changes pick the nearest active position as the selection and raise
 * sigSelectionChanged. Once the pointer is up and the scroll has slowed, Update eases the scroll
 * toward the target or the selection. Pointer events from this object and its items set
 * _isDragging and are passed on to the ScrollView.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class ScrollList : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    // PUBLIC FIELDS

    // Events

    public System.Action<ScrollListItem> sigSelectionChanged;

    // Editor

    public Transform listContent;

    public float velocityThreshold = 0.25f;
    public float nudgeSpeed = 2.0f;
    public bool nudgeToNearestSelection = true;

    // PROTECTED FIELDS

    protected ScrollView _scrollView;

    protected List<ScrollListItem> _items = new List<ScrollListItem>();
    /// <summary>
    /// Holds the _items indices of the items whose component is enabled, in list order;
    /// RefreshActiveItems rebuilds it.
    /// </summary>
    private List<int> _activeItems = new List<int>();

    /// <summary>
    /// This is an active position to ease toward; -1 means none, and Update then falls back to
    /// _selectedIx.
    /// </summary>
    [SerializeField] protected int _targetIx;
    /// <summary>
    /// -1 means no selection; the Selected property returns null for it.
    /// </summary>
    [SerializeField] protected int _selectedIx = -1;

    [SerializeField]
    protected bool _isDragging;
    
    // PROPERTIES

    public List<ScrollListItem> Items { get { return _items; } }
    public List<int> ActiveItems { get { return _activeItems; } }
    public int SelectedIx { get { return _selectedIx; } }
    public int TargetIx { get { return _targetIx; } }
    public ScrollListItem Selected { get { if (_selectedIx >= 0 && _selectedIx < _activeItems.Count) { int ix = _activeItems[_selectedIx]; if (ix >= 0 && ix < _items.Count) { return _items[ix]; } } return null; } }

    // MONOBEHAVIOR METHODS

    public void OnPointerDown(PointerEventData eventData)
    {
        _isDragging = true;
        if (_scrollView != null)
        {
            _scrollView.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _isDragging = false;
        if (_scrollView != null)
        {
            _scrollView.OnPointerUp(eventData);
        }
    }

    void InitProperties()
    {
        if (_scrollView == null)
        {
            _scrollView = GetComponent<ScrollView>();
        }

        // add scrollview
        if (_scrollView == null)
        {
            _scrollView = gameObject.AddComponent<ScrollView>();
            _scrollView.Horizontal = true;
            _scrollView.HorizontalSensitivity = 10;
        }
    }

    void OnEnable()
    {
        InitProperties();
        if (_scrollView)
        {
            _scrollView.sigScrollValueChanged += OnScrollValueChanged;
        }
    }

    void OnDisable()
    {
        if (_scrollView)
        {
            _scrollView.sigScrollValueChanged -= OnScrollValueChanged;
        }
    }

    void Update()
    {
        // Snapping needs at least two active items, since the target position divides by Count -
        // 1.
        if (!_isDragging
            && nudgeToNearestSelection
            && _activeItems.Count > 1
            )
        {
            // Only once the fling drops under the threshold is the velocity killed and the
            // position eased.
            if (Mathf.Abs(_scrollView.Velocity.x) < velocityThreshold)
            {
                _scrollView.Velocity = Vector2.zero;

                int actualTarget = _selectedIx;
                if (_targetIx >= 0 &&
                    _targetIx != _selectedIx)
                {
                    actualTarget = _targetIx;
                }

                // Active positions map linearly onto 0..1, so with 5 items index 2 gives 0.5. The
                // Lerp covers a fraction of the remaining gap each frame.
                float targetScrollPos = (float)actualTarget / (_activeItems.Count - 1);
                _scrollView.HorizScrollValue = Mathf.Lerp(_scrollView.HorizScrollValue, targetScrollPos, Time.unscaledDeltaTime * nudgeSpeed);
            }    
        }
    }

    public void SetScrollPos(Vector2 scrollPos)
    {
        if (_scrollView != null)
        {
            _scrollView.SetScrollValue(scrollPos);
            _scrollView.Velocity = Vector2.zero;
        }
    }

    public void Clear()
    {
        if (listContent != null)
        {
            // Pooled children go back to SimplePool and others are only deactivated; nothing here
            // is destroyed.
            for (int i = listContent.childCount - 1; i >= 0; i--)
            {
                Transform child = listContent.GetChild(i);
                if (SimplePool.IsPoolMember(child.gameObject))
                {
                    SimplePool.Despawn(child.gameObject);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        _items.Clear();
        _activeItems.Clear();
        _selectedIx = -1;
        _targetIx = 0;
    }

    public void AddItem(ScrollListItem item)
    {
        // Duplicates are rejected with an error rather than added twice.
        if (_items.Contains(item))
        {
            Debug.LogError("Item already in list!");
            return;
        }

        _items.Add(item);

        item.Index = _items.Count - 1;
        item.ParentList = this;

        // The scale is saved and restored so that reparenting into listContent keeps the item's
        // own local scale.
        Vector3 localScale = item.transform.localScale;

        item.transform.SetParent(listContent, false);
        item.transform.localScale = localScale;

        item.enabled = true;
        item.gameObject.SetActive(true);

        RefreshActiveItems();
    }

    public void RemoveItem(ScrollListItem item)
    {
        if (!_items.Contains(item))
        {
            Debug.LogError("Item not in list!");
            return;
        }

        int removedIx = _items.IndexOf(item);
        _items.Remove(item);

        // Shift stored indices so they keep pointing at the same items.
        for (int i = 0; i < _activeItems.Count; i++)
        {
            // The removed item's slot becomes -1 so RefreshActiveItems finds no match for the old
            // selection; e.g. removing item 1 turns [0,1,3] into [0,-1,2].
            if (_activeItems[i] == removedIx) { _activeItems[i] = -1; }
            else if (_activeItems[i] > removedIx) { _activeItems[i]--; }
        }

        item.enabled = false;
        item.gameObject.SetActive(false);

        RefreshActiveItems();
    }

    void OnScrollValueChanged(Vector2 value)
    {
        // The value is clamped and rounded to the nearest active position: with 5 active items,
        // 0.6 gives round(2.4) = 2.
        float scrollValue = Mathf.Clamp01(value.x);
        int newSelectedIx = Mathf.RoundToInt(scrollValue * (_activeItems.Count - 1));
        if (newSelectedIx != _selectedIx)
        {
            // if already targeting here, clear target
            if (_targetIx == _selectedIx)
            {
                // The target follows the new position here, so SetSelection then clears it to -1
                // and free scrolling is not pulled back.
                SetTarget(newSelectedIx);
            }

            // set selected
            SetSelection(newSelectedIx);
        }
    }

    public int IndexOf(ScrollListItem item)
    {
        int itemIx = _items.IndexOf(item);
        return _activeItems.IndexOf(itemIx);
    }

    public void SetSelection(ScrollListItem item)
    {
        int itemIx = _items.IndexOf(item);
        int activeIx = _activeItems.IndexOf(itemIx);
        if (activeIx >= 0)
        {
            SetSelection(activeIx);
        }
    }

    public void SetSelection(int selectedIx)
    {
        if (_selectedIx != selectedIx)
        {
            _selectedIx = selectedIx;

            // Selecting the target position means it has been reached, so the target is cleared.
            if (_targetIx == _selectedIx)
            {
                _targetIx = -1;
            }

            ScrollListItem selected = null;
            if (selectedIx >= 0 && selectedIx < _activeItems.Count)
            {
                int itemIx = _activeItems[selectedIx];
                if (itemIx >= 0 && itemIx < _items.Count)
                {
                    selected = _items[itemIx];
                }
            }

            if (sigSelectionChanged != null)
            {
                sigSelectionChanged(selected);
            }
        }
    }

    public void SetTarget(ScrollListItem item)
    {
        int itemIx = _items.IndexOf(item);
        int activeIx = _activeItems.IndexOf(itemIx);
        if (activeIx >= 0)
        {
            SetTarget(activeIx);
        }
    }

    public void SetTarget(int ix)
    {
        if (_targetIx != ix)
        {
            _targetIx = ix;
        }
    }

    public void SetSelectionImmediately(int ix)
    {
        // The target is set before the selection, so SetSelection sees them equal and clears the
        // target to -1.
        SetTarget(ix);
        SetSelection(ix);
        Vector2 scrollPos = Vector2.zero;
        // With one active item the position is 0.
        scrollPos.x = _activeItems.Count > 1 ? (float)ix / (_activeItems.Count - 1) : 0f;
        SetScrollPos(scrollPos);
    }

    public void RefreshActiveItems()
    {
        // get selected item
        int selectedItemIx = -1;
        // The selected item is remembered by its _items index so it can be found again after the
        // active list is rebuilt.
        bool hadSelection = _selectedIx >= 0 && _selectedIx < _activeItems.Count;
        if (hadSelection)
        {
            selectedItemIx = _activeItems[_selectedIx];
        }

        // refresh active items list
        _activeItems.Clear();
        for (int itemIx = 0; itemIx < _items.Count; itemIx++)
        {
            ScrollListItem item = _items[itemIx];
            // Each item's enabled flag decides both its place in the active list and its
            // GameObject's active state.
            if (item.enabled)
            {
                _activeItems.Add(itemIx);
            }

            item.gameObject.SetActive(item.enabled);
        }

        // update selection
        int newSelectedIx = _activeItems.IndexOf(selectedItemIx);
        // For example, removing the selected last item of four active ones clamps position 3 to 2.
        if (newSelectedIx < 0)
        {
            // The selected item is gone, so keep the nearest position.
            newSelectedIx = Mathf.Clamp(_selectedIx, 0, Mathf.Max(0, _activeItems.Count - 1));
        }
        // Both indices are reset first so SetSelection fires sigSelectionChanged even when the
        // position is unchanged, and no target remains.
        if (hadSelection)
        {
            _selectedIx = -1;
            _targetIx = -1;
            SetSelection(newSelectedIx);
        }
    }
    
    public void RebuildLayout()
    {
        if (_scrollView != null)
        {
            // Forces the ScrollView content layout to update now rather than at the next canvas
            // rebuild.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollView.Content);
        }
    }
}
