/*
 * Fades a UI Graphic and a SpriteRenderer, whichever are present, by distance to a camera. Start
 * fills unset references from Camera.main and this GameObject. Each Update maps distance onto an
 * alpha from maxOpacity (near) to minOpacity (far) and writes only the alpha channel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeTextByCameraDistance : MonoBehaviour
{
    // EDITOR PROPERTIES

    public Camera _camera;
    public Graphic label;
    public SpriteRenderer _spriteRenderer;
    public float minOpacity = 0.0f;
    public float maxOpacity = 1.0f;
    public float minDistance = 10.0f;
    public float maxDistance = 50.0f;

    // MONOBEHAVIOR METHODS

    void Start()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
        }

        if (label == null)
        {
            label = GetComponent<Graphic>();
        }

        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

	void Update()
    {
        if (_camera == null)
        {
            return;
        }

        // An empty or inverted range would divide by zero or flip the mapping, so no fading
        // happens then.
        if (minDistance >= maxDistance)
        {
            return;
        }

        // The distance or magnitude from the object to the camera 
        var pos = (transform.position - _camera.transform.position).magnitude;

        var pos01 = (pos - minDistance) / (maxDistance - minDistance);

        // Mathf.Lerp clamps t to 0..1, so with the defaults 10 and 50 a distance of 30 gives
        // opacity 0.5, and anything under 10 stays at maxOpacity.
        var opacity = Mathf.Lerp(maxOpacity, minOpacity, pos01);

        if (label != null)
        {
            Color color = label.color;
            color.a = opacity;
            label.color = color;
        }

        if (_spriteRenderer != null)
        {
            Color color = _spriteRenderer.color;
            color.a = opacity;
            _spriteRenderer.color = color;
        }
    }
}
