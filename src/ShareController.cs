/*
 * Drives the share overlay: it renders a recipe poster off-screen through a screenshot camera,
 * shows the result as a preview, saves it to a PNG and hands it to NativeShare. ShareRecipePoster
 * starts the flow: GenerateShareImage captures the poster, and the callback shows the overlay in
 * the requested mode. The show modes map to animator bools, and the animator calls back
 * OnShowCompleted and OnHideCompleted. _visible (object is up) and _showing (a show is in
 * progress) stop a late hide callback from deactivating an overlay that has been shown again. A
 * 5-second timer hides the overlay after it appears in auto-hide mode.
 */
using System;
using UnityEngine;
using JallaDex;
using UnityEngine.UI;

public class ShareController : SingletonBehaviour<ShareController>
{
    [SerializeField]
    private RawImage _previewImage;

    private Animator _animator;
    private string _filename;
    private bool _visible;
    private bool _showing;
    private Recipe _recipe;
    private ShareShowMode _showMode;
    private bool _canBeMinimised;

    /// <summary>
    /// Started by OnShowCompleted in MinimisedAutoHide mode; when it runs out it calls Hide.
    /// Maximise, Hide and HideImmediately cancel it if it is running.
    /// </summary>
    private EasyTimer _hidePreviewTimer = new EasyTimer(5.0f);

    public static Action sigImageShared;

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();

        _hidePreviewTimer.sigFinished += Hide;

        // The same file path is overwritten by every Share call.
        _filename = Application.persistentDataPath + "/share.png";

        HideImmediately();

        // HACK: This overlay will not update correctly if anything is layered on top of it because it relies on the screenshot app
        // which captures the whole screen buffer. If other screens go up we just hide the overlay.
        ScreenManager.sigScreenHide += OnScreenHide;

        // move this overlay to the root container so it can appear above any other screens
        AppManager.sigAppMainReady += MainReady;
    }

    private void MainReady()
    {
        // The overlay is reparented and stretched to fill this container through zero offsets and
        // full-range anchors. If no container is registered in Transient, the overlay stays where
        // it is.
        var parent = Transient.GetObject<RectTransform>("SHARE_OVERLAY_CONTAINER");

        if (parent != null)
        {
            transform.SetParent(parent);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
        }
    }

    private void OnScreenHide(Screen screen, ScreenTransition transition)
    {
        // HACK: see above.
        if(_visible)
        {
            Hide();
        }
    }

    /// <summary>
    /// Maps the mode to two animator bools. None clears both, WithButtons sets only
    /// ShowWithButtons, and every other mode value sets only Show. Passing the current mode again
    /// does nothing, so the animator is not retriggered.
    /// </summary>
    public void SetShowMode(ShareShowMode showMode)
    {
        if(_showMode != showMode)
        {
            _showMode = showMode;

            if(_animator != null)
            {
                if(_showMode == ShareShowMode.None)
                {
                    _animator.SetBool("Show", false);
                    _animator.SetBool("ShowWithButtons", false);
                }
                else if(_showMode == ShareShowMode.WithButtons)
                {
                    _animator.SetBool("Show", false);
                    _animator.SetBool("ShowWithButtons", true);
                }
                else
                {
                    _animator.SetBool("Show", true);
                    _animator.SetBool("ShowWithButtons", false);
                }
            }
        }
    }

    /// <summary>
    /// Cancelling the timer keeps an auto-hiding overlay up once the user expands it to the version
    /// with buttons.
    /// </summary>
    public void Maximise()
    {
        if(_hidePreviewTimer.IsStarted)
        {
            _hidePreviewTimer.Cancel();
        }

        SetShowMode(ShareShowMode.WithButtons);
    }

    /// <summary>
    /// _showing is set so that an OnHideCompleted still pending from an earlier hide returns early
    /// instead of deactivating the object.
    /// </summary>
    private void Show(ShareShowMode showMode)
    {
        gameObject.SetActive(true);

        SetShowMode(showMode);

        _visible = true;
        _showing = true;
    }

    /// <summary>
    /// Called by animator when the show animation has finished.
    /// </summary>
    public void OnShowCompleted()
    {
        if(_showMode == ShareShowMode.MinimisedAutoHide)
        {
            _hidePreviewTimer.Start();
        }
    }

    /// <summary>
    /// Hide only starts the hide animation. The object stays active and _visible stays true until
    /// the animator calls OnHideCompleted.
    /// </summary>
    private void Hide()
    {
        if(_hidePreviewTimer.IsStarted)
        {
            _hidePreviewTimer.Cancel();
        }

        SetShowMode(ShareShowMode.None);
        _showing = false;
    }

    /// <summary>
    /// Posters opened in Minimised mode go back to minimised when closed; posters opened in any
    /// other mode hide.
    /// </summary>
    public void OnCloseButton()
    {
        if (_canBeMinimised)
        {
            SetShowMode(ShareShowMode.Minimised);
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Used in Awake and before showing a new poster over a visible one. Because _showing is
    /// cleared first, OnHideCompleted deactivates the object at once.
    /// </summary>
    private void HideImmediately()
    {
        if(_hidePreviewTimer.IsStarted)
        {
            _hidePreviewTimer.Cancel();
        }

        SetShowMode(ShareShowMode.None);

        _showing = false;

        // since there's no animation graph we need to manually call the hide completed method.
        OnHideCompleted();
    }

    /// <summary>
    /// Called by animator when the hide animation has finished.
    /// </summary>
    public void OnHideCompleted()
    {
        // check whether show has re-started before we got the hide complete call back.
        if(_showing)
        {
            return;
        }

        gameObject.SetActive(false);

        _visible = false;
    }

    /// <summary>
    /// Renders the recipe poster off-screen. The share bottle screen is added to the share canvas
    /// as its last child, shown with a push transition, and its animator is advanced by 1.0 seconds
    /// in one Update call. The screenshot camera is then enabled and captures 750x1334 pixels. The
    /// capture callback puts the texture in the preview, hides the screen, disables the camera
    /// again and passes the same texture to the caller.
    /// </summary>
    public void GenerateShareImage(Recipe recipe, Action<Texture2D> callback)
    {
        var shareScreen = ShareBottleScreen.Instance;
        // Without the share bottle screen nothing is rendered and the callback is never called.
        if(shareScreen == null || shareScreen.Screen == null)
        {
            Debug.LogError("ShareController.GenerateShareImage - No share bottle screen!");
            return;
        }

        var screen = shareScreen.Screen;
        shareScreen.SetRecipe(recipe);

        var camera = Transient.GetObject<Camera>("CAMERA_SCREENSHOT");

        if (camera != null)
        {
            camera.enabled = true;
        }

        var canvas = Transient.GetObject<Canvas>("CANVAS_SHARE");

        if(canvas != null)
        {
            screen.AddToHeirarchy(canvas.transform);
            screen.transform.SetAsLastSibling();
            screen.Show(ScreenTransition.Push);
            screen.Animator.Update(1.0f);
        }

        const int SS_WIDTH = 750;
        const int SS_HEIGHT = 1334;

        ScreenshotHelper.TakeScreenShot(camera, SS_WIDTH, SS_HEIGHT, (screenshot) =>
        {
            if(_previewImage != null)
            {
                _previewImage.texture = screenshot;
            }

            screen.HideImmediately(ScreenTransition.Pop);

            if(camera != null)
            {
                camera.enabled = false;
            }

            if (callback != null)
            {
                callback(screenshot);
            }
        });
    }

    /// <summary>
    /// Saves whatever texture the preview currently holds to the share file. It then shares it
    /// together with a localized message formatted with the name of the recipe from the last
    /// ShareRecipePoster call, and raises sigImageShared.
    /// </summary>
    public void Share()
    {
        Texture2D texture = null;
        if(_previewImage != null)
        {
            texture = _previewImage.texture as Texture2D;
        }

        ScreenshotHelper.SaveTextureToPNG(texture, _filename);

        string message = LocalizationManager.LocalizeFormat("MENU_SHARE_MSG", _recipe.Name);
        NativeShare.Share(message, _filename, "http://www.game.example", string.Empty);

        if (sigImageShared != null)
        {
            sigImageShared();
        }
    }

    /// <summary>
    /// Stores the recipe for Share and remembers whether closing should minimise. When the capture
    /// arrives, an overlay that is already visible is hidden at once, without animation, before it
    /// is shown in the new mode. A null recipe is ignored.
    /// </summary>
    public void ShareRecipePoster(Recipe recipe, ShareShowMode showMode)
    {
        if(recipe == null)
        {
            return;
        }

        _canBeMinimised = (showMode == ShareShowMode.Minimised);

        _recipe = recipe;
        GenerateShareImage(recipe, (screenshot) =>
        {
            if (_previewImage != null)
            {
                _previewImage.texture = screenshot;
            }

            if (_visible)
            {
                HideImmediately();
            }

            Show(showMode);           
        });
    }
}
