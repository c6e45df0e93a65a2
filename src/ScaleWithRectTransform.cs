/*
 * Sets this object's local scale from its own rect size every frame, in the editor too. Each
 * enabled axis becomes mod * size + offset, and Z scale is left as it is.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ScaleWithRectTransform : MonoBehaviour
{
    // SERIALIZE FIELDS

    [SerializeField] bool _scaleX = true;
    [SerializeField] bool _scaleY = true;
    [SerializeField] float _modX = 1.0f;
    [SerializeField] float _modY = 1.0f;
    [SerializeField] float _offsetX;
    [SerializeField] float _offsetY;
    
    // MEMBERS
    
    RectTransform _rectTransform;
    
    void InitProperties()
    {
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }
    }

	// Update is called once per frame
	void Update()
    {
        InitProperties();

        if (_rectTransform == null)
        {
            return;
        }

        Vector3 scale = _rectTransform.localScale;
        if (_scaleX)
        {
            // For example, a width of 200 with _modX 0.01 and _offsetX 0 gives an X scale of 2.
            scale.x = _modX * _rectTransform.rect.width + _offsetX;
        }

        if (_scaleY)
        {
            scale.y = _modY * _rectTransform.rect.height + _offsetY;
        }

        _rectTransform.localScale = scale;
    }
}
