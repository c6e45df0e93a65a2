/*
 * Shows a popup anchored to a chosen transform. It lifts that transform into the panel and leaves
 * a placeholder RectTransform of the same position and size in its old slot, so the original
 * layout keeps its gap. Calling Show again with the same transform closes the popup. Each Hide or
 * switch returns the transform to its original parent and index.
 */
using UnityEngine;

public class PopupPanel : MonoBehaviour
{
    [SerializeField] GameObject _pointer;

    RectTransform _dummy;
    Transform _from;
    Transform _fromParent;
    int _fromSiblingIndex;

    public System.Action<PopupPanel> sigShow;
    public System.Action<PopupPanel> sigHide;
    public System.Action<PopupPanel> sigHideComplete;

    private void Awake()
    {
        AppManager.sigAppMainReady += Init;

        GameObject dummyGO = new GameObject();
        _dummy = dummyGO.AddComponent<RectTransform>();
        _dummy.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        AppManager.sigAppMainReady -= Init;
    }

    private void Init()
    {
        gameObject.SetActive(false);
    }

    public void Show(Transform from)
    {
        // The same anchor again acts as a toggle and closes the panel.
        if (_from == from)
        {
            Hide();
            return;
        }

        // Returns any previously lifted transform before taking the new one.
        DisableDummy();

        gameObject.SetActive(true);
        EnableDummy(from);

        if (_pointer != null)
        {
            Vector3 pointerPosition = _pointer.transform.position;
            pointerPosition.x = _from.position.x;
            _pointer.transform.position = pointerPosition;
        }

        if (sigShow != null)
        {
            sigShow(this);
        }
    }

    public void Hide()
    {
        if (sigHide != null)
        {
            sigHide(this);
        }
        

        gameObject.SetActive(false);
        DisableDummy();

        if (sigHideComplete != null)
        {
            sigHideComplete(this);
        }
    }

    void EnableDummy(Transform from)
    {
        _from = from;
        _fromParent = _from.parent;
        _fromSiblingIndex = _from.GetSiblingIndex();
        
        // World position is kept, so the element stays where it was on screen while now belonging
        // to the panel's hierarchy.
        _from.SetParent(transform, true);

        RectTransform fromRect = _from.GetComponent<RectTransform>();

        _dummy.gameObject.SetActive(true);

        _dummy.SetParent(_fromParent);
        // The index is free because the element was just removed from that parent, so the
        // placeholder takes exactly its slot.
        _dummy.SetSiblingIndex(_fromSiblingIndex);
        _dummy.anchoredPosition = fromRect.anchoredPosition;
        _dummy.sizeDelta = fromRect.sizeDelta;
    }

    void DisableDummy()
    {
        if (_from != null)
        {
            _dummy.SetParent(transform);
            _dummy.gameObject.SetActive(false);

            _from.SetParent(_fromParent, true);
            _from.SetSiblingIndex(_fromSiblingIndex);

            _from = null;
            _fromParent = null;
            _fromSiblingIndex = -1;
        }
    }
}
