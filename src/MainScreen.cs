/*
 * Startup runs in order. When ScreenManager initialises, the main screen is pushed and the wipe is
 * pushed over it. When the app reports main ready, the wipe is popped. When the wipe's hide
 * completes, the main panel is shown and sigIntroWipeCompleted fires. The main screen's show and
 * hide handlers flip the world canvas, panel minimise and blur as a pair. The message box handlers
 * push and pop one pause event each.
 */
using UnityEngine;

/// <summary>
/// Main screen singleton: pushes itself and an intro wipe, toggles the info panel, world canvas and
/// camera blur, and pauses the jalladex while message boxes show.
/// </summary>
public class MainScreen : SingletonBehaviour<MainScreen>
{
    #region SignalBus
    public static System.Action sigMainScreenShow;
    public static System.Action sigMainScreenShowCompleted;
    public static System.Action sigMainScreenHide;
    public static System.Action sigIntroWipeCompleted;
    #endregion


    Screen _screen;
    
    [SerializeField] MainInfoPanel _mainInfoPanel;
    [SerializeField] Screen _wipeScreen;

    Canvas _worldUiCanvas;

    public Screen Screen => _screen;
    public Screen WipeScreen => _wipeScreen;

    protected override void Awake()
    {
        base.Awake();

        InitComponents();

        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
            _screen.sigShowCompleted += OnScreenShowCompleted;
            _screen.sigHide += OnScreenHide;
        }

        MessageBoxManager.sigShowMessageBox += OnShowMessageBox;
        MessageBoxManager.sigHideMessageBox += OnHideMessageBox;

        if (_wipeScreen != null)
        {
            // Activated up front so it is live before OnScreenManagerInitialised pushes it.
            _wipeScreen.gameObject.SetActive(true);
            _wipeScreen.sigShowCompleted += OnWipeShowCompleted;
            _wipeScreen.sigHide += OnWipeHide;
            _wipeScreen.sigHideCompleted += OnWipeHideCompleted;
        }

        // Caches the world canvas whenever the WORLD_CANVAS transient changes; until then, show
        // and hide skip enabling it.
        Transient.AddChangedCallback("WORLD_CANVAS", id => 
        {
            _worldUiCanvas = Transient.GetObject<Canvas>(id); 
        });

        ScreenManager.sigInitialised += OnScreenManagerInitialised;

        AppManager.sigAppMainReady += () =>
        {
            HideWipe();
        };

        PersistenceManager.sigAfterResetState += AfterResetState;
    }

    void OnScreenManagerInitialised()
    {
        ScreenManager.Instance.Push(_screen);
        ShowWipe();
    }

    void ShowWipe()
    {
        ScreenManager.Instance.Push(_wipeScreen);
        // Moved to the last sibling so it draws over every other screen under the same parent.
        _wipeScreen.transform.SetAsLastSibling();
        // Advancing the animator by one second at once jumps the wipe forward instead of playing
        // its show animation from the start.
        _wipeScreen.Animator.Update(1f);
    }

    void HideWipe()
    {
        ScreenManager.Instance.Pop(_wipeScreen);
    }

    void InitComponents()
    {
        if (_screen == null)
        {
            _screen = GetComponent<Screen>();
        }
    }

    void OnWipeShowCompleted(Screen screen, ScreenTransition transition)
    {
        
    }

    void OnWipeHide(Screen screen, ScreenTransition transition)
    {
        
    }

    void OnWipeHideCompleted(Screen screen, ScreenTransition transition)
    {
        ScreenManager.Instance.ResetTransitionsInProgress();

        // The panel appears only if the main screen is still on top; another screen pushed during
        // the intro keeps it hidden.
        if (ScreenManager.Instance.Screen == _screen)
        {
            ShowMainPanel();
        }

        if (sigIntroWipeCompleted != null)
        {
            sigIntroWipeCompleted();
        }
    }
    
    private void AfterResetState()
    {
        ShowWipe();
        HideWipe();
    }

    public void ShowMainPanel()
    {
        _mainInfoPanel.Show(true);
    }

    public void HideMainPanel()
    {
        _mainInfoPanel.Show(false);
    }

    void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        _mainInfoPanel.Minimise(false);

        if (_worldUiCanvas != null)
        {
            _worldUiCanvas.enabled = true;
        }

        if (SingletonBehaviour<TownController>.Instance != null)
        {
            SingletonBehaviour<TownController>.Instance.ToggleCameraBlur(false);
        }

        if (sigMainScreenShow != null)
        {
            sigMainScreenShow();
        }
    }

    void OnScreenShowCompleted(Screen screen, ScreenTransition transition)
    {
        // Only a Pop transition restores the panel, which is when the main screen returns after a
        // screen above it closes; the first show relies on the wipe-hide handler instead.
        if (transition == ScreenTransition.Pop)
        {
            ShowMainPanel();
        }

        if (sigMainScreenShowCompleted != null)
        {
            sigMainScreenShowCompleted();
        }
    }

    void OnScreenHide(Screen screen, ScreenTransition transition)
    {
        _mainInfoPanel.Minimise(true);

        if (_worldUiCanvas != null)
        {
            _worldUiCanvas.enabled = false;
        }

        if (SingletonBehaviour<TownController>.Instance != null)
        {
            SingletonBehaviour<TownController>.Instance.ToggleCameraBlur(true);
        }

        if (sigMainScreenHide != null)
        {
            sigMainScreenHide();
        }
    }

    void OnShowMessageBox(MessageBox messageBox)
    {
        if (JallaDexManager.Instance != null)
        {
            // Paired with PopPauseEvent in OnHideMessageBox; a box whose hide signal never fires
            // leaves its pause event pushed.
            JallaDexManager.Instance.PushPauseEvent();
        }
    }

    void OnHideMessageBox(MessageBox messageBox)
    {
        if (JallaDexManager.Instance != null)
        {
            JallaDexManager.Instance.PopPauseEvent();
        }
    }
}
