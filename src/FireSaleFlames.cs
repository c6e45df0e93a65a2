/*
 * Plays a flame overlay and signals two moments. The first comes a configured delay after the
 * flames start: the screen counts as covered, and a panel is hidden. The second comes when the
 * animation loop ends. StartFlameAnimation arms a countdown that Update runs down, and the hidden
 * panel comes back only when the parent Screen finishes hiding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FireSaleFlames : MonoBehaviour
{
    [SerializeField] private GameObject _panelToHide;
    [SerializeField] private float _obscuredDelay;

    float _timer;

    Screen _screen;
    AnimatedImage _animatedImage;

    public Action sigScreenObscured;
    public Action sigAnimationFinished;   

    private void Awake()
    {
        _animatedImage = GetComponent<AnimatedImage>();
        if (_animatedImage != null)
        {
            _animatedImage.sigLoopEnd += OnAnimationEnd;
        }

        _screen = GetComponentInParent<Screen>();
        _screen.sigHideCompleted += OnScreenHideCompleted;
    }

    /// <summary>
    /// Keeps the animation stopped whenever the object is activated, so it only runs after
    /// StartFlameAnimation.
    /// </summary>
    void OnEnable()
    {
        if (_animatedImage != null)
        {
            _animatedImage.enabled = false;
        }
    }

    public void StartFlameAnimation()
    {
        if (_animatedImage != null)
        {
            _animatedImage.enabled = true;
            _animatedImage.Play();
        }
        
        // With a delay of 0.8, the obscured signal fires on the first frame where 0.8 seconds have
        // passed; a delay of zero or less never fires it.
        _timer = _obscuredDelay;
    }

    private void Update()
    {
        if (_timer > 0f)
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0f)
            {
                OnScreenObscured();
            }
        }
    }

    public void OnScreenObscured()
    {
        if (sigScreenObscured != null)
        {
            sigScreenObscured();
        }

        if (_panelToHide != null)
        {
            _panelToHide.SetActive(false);
        }
    }

    private void OnAnimationEnd()
    {
        if (sigAnimationFinished != null)
        {
            sigAnimationFinished();
        }
    }

    private void OnScreenHideCompleted(Screen screen, ScreenTransition transition)
    {
        if (_panelToHide != null)
        {
            _panelToHide.SetActive(true);
        }
    }
}
