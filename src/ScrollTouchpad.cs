/*
 * Relays pointer down and up on this object to a ScrollView. It uses the assigned ScrollView, or
 * else the nearest one in its parents, found at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollTouchpad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    // SERIALIZE FIELDS

    [SerializeField] ScrollView _scrollView;

    // MONOBEHAVIOR METHODS
	
	// Use this for initialization
	void Start ()
    {
		if (_scrollView == null)
        {
            _scrollView = GetComponentInParent<ScrollView>();
        }
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_scrollView != null)
        {
            _scrollView.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_scrollView != null)
        {
            _scrollView.OnPointerUp(eventData);
        }
    }
}
