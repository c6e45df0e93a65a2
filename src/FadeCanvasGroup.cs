/*
 * Fades a CanvasGroup toward fully shown or hidden every frame, at _speed alpha units per second.
 * FadeIn and FadeOut only flip the direction, so a fade resumes from the current alpha.
 */
using UnityEngine;

public class FadeCanvasGroup : MonoBehaviour
{
#pragma warning disable 0649
    [SerializeField]
    private bool _fadingIn = true;
    [SerializeField]
    private float _speed = 1.0f;
#pragma warning restore 0649

    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        if (_canvasGroup == null)
        {
            return;
        }

        float alpha = _canvasGroup.alpha;
        float dir = _fadingIn ? 1 : -1;
        alpha += dir * _speed * Time.deltaTime;
        alpha = Mathf.Clamp01(alpha);
        _canvasGroup.alpha = alpha;
        // Example: at speed 2 a full fade takes 0.5 seconds; input is blocked once alpha falls to
        // 0.01 or below.
        _canvasGroup.interactable = _canvasGroup.blocksRaycasts = alpha > 0.01f;
    }

    public void FadeIn()
    {
        if (_fadingIn)
        {
            return;
        }

        _fadingIn = true;
    }

    public void FadeOut()
    {
        if (!_fadingIn)
        {
            return;
        }

        _fadingIn = false;
    }
}
