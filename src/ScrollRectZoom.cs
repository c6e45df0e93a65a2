/*
 * Adds two-finger pinch zoom to a ScrollRect's content. On each frame with exactly two touches,
 * ScrollRect movement is stopped and scrolling is disabled. The change in distance between the
 * fingers then scales the content uniformly, clamped between a min and a max scale. With any other
 * touch count, both scroll axes are switched back on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(ScrollRect))]
public class ScrollRectZoom : MonoBehaviour 
{
    [SerializeField]
    private float _minScale = 1.0f;

    [SerializeField]
    private float _maxScale = 5.0f;

    private ScrollRect _scrollRect;
    private RectTransform _scrollContent;

    private void Awake()
    {
        this.InitComponents();
    }

    private void InitComponents()
    {
        if(this._scrollRect == null)
        {
            this._scrollRect = this.GetComponent<ScrollRect>();
        }

        if(this._scrollRect != null)
        {
            this._scrollContent = this._scrollRect.content;
        }
    }

    // Update is called once per frame
    void Update () 
    {
        if(this._scrollContent != null)
        {
            CheckPinch ();
        }
    }

    void Zoom(float direction)
    {
        // Divides the content position by the scale, so after rescaling the position stays
        // proportional to the scale. At scale 2, position (100,0) becomes (105,0) when the scale
        // reaches 2.1.
        Vector2 mid = this._scrollContent.localPosition / this._scrollContent.localScale.x;
        // Each pixel of pinch change adds 0.005 to the scale, so fingers moving 20 pixels apart
        // zoom in by 0.1.
        this._scrollContent.localScale += Vector3.one * 0.005f * direction;
        
        // Only the x scale is checked, but clamping resets all three axes.
        if(this._scrollContent.localScale.x > this._maxScale)
        {
            this._scrollContent.localScale = Vector3.one * this._maxScale;
        }
        else if(this._scrollContent.localScale.x < this._minScale)
        {
            this._scrollContent.localScale = Vector3.one * this._minScale;
        }

        this._scrollContent.localPosition = mid * this._scrollContent.localScale.x;
    }

    void CheckPinch()
    {
        if (Input.touchCount == 2)
        {
            this._scrollRect.StopMovement();
            this._scrollRect.horizontal = false;
            this._scrollRect.vertical = false;

            var touchZero = Input.GetTouch (0);
            var touchOne = Input.GetTouch (1);

            var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

 
     
            var minDeltaMagnitude = 1.0f;
            // Both fingers must move more than a pixel this frame, so a pinch with one finger held
            // still produces no zoom.
            if (touchZero.deltaPosition.magnitude > minDeltaMagnitude)
            {
                if (touchOne.deltaPosition.magnitude > minDeltaMagnitude)
                {
                    var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    var deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;

                    // Change the size of the object based on the change in the distance
                    // between the touches.
                    Zoom(deltaMagnitudeDiff);
                }
            }
        }
        else
        {
            // Runs on every frame without a pinch, so both axes are forced on whatever their
            // inspector settings are.
            this._scrollRect.horizontal = true;
            this._scrollRect.vertical = true;
        }
    }
}
