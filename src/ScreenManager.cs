/*
 * Keeps a stack of UI screens whose top entry is the current screen, moving screens between a
 * visible parent and an off-screen parent. Push, Pop and PopTo reach SetScreen, which hides the
 * current screen, appends the new one and shows it. Show and hide animations are counted through
 * chained event subscriptions, and the EventSystem is disabled while any are running, which blocks
 * UI input. Screen setup happens in two steps, driven by AppManager's core-load and core-ready
 * signals.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ScreenManager : SingletonBehaviour<ScreenManager>
{
    [SerializeField] Transform _visibleParent = null;
    [SerializeField] Transform _offScreenParent = null;
    [SerializeField] Transform _screenRoot = null;
    [SerializeField] Camera _camera = null;
    Screen _screen = null;
    [SerializeField] EventSystem _eventSystem = null;

    protected List<Screen> _screens = new List<Screen>();
    protected List<Screen> _screenStack = new List<Screen>();

    [SerializeField] int _transitionsInProgress = 0;
    /// <summary>
    /// Set by PopTo so that intermediate pops do not show the screens they pass through.
    /// </summary>
    bool _delayShowActiveScreen = false;
    /// <summary>
    /// Transition kind passed to the next Hide and Show calls; Push and Pop set it before calling
    /// SetScreen.
    /// </summary>
    ScreenTransition _lastTransition;

    public static System.Action sigInitialised;
    public static System.Action<Screen, ScreenTransition> sigScreenShow;
    public static System.Action<Screen, ScreenTransition> sigScreenHide;
    public static System.Action<bool> sigEventSystemEnabledChanged;

    public Transform ScreenRoot {
        get {
            return _screenRoot;
        }
    }

    public Camera Camera {
        get {
            return _camera;
        }
    }

    public Screen Screen {
        get {
            return _screen;
        }
    }

    public EventSystem EventSystem {
        get {
            return _eventSystem;
        }
    }

    public bool IsTransitioning {
        get {
            return (_transitionsInProgress > 0);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppCoreLoad += OnLoadingStarted;
        AppManager.sigAppCoreReady += OnLoadingComplete;

        if (_eventSystem == null) {
            _eventSystem = EventSystem.current;
        }
    }

    void OnLoadingStarted()
    {
        //configure screens
        _offScreenParent.GetComponentsInChildren(true, _screens);
        _offScreenParent.gameObject.SetActive(false);

        for (int i=0; i<_screens.Count; ++i) {
            _screens[i].gameObject.SetActive(true);
        }

        if (sigInitialised != null) {
            sigInitialised();
        }
    }

    void OnLoadingComplete()
    {
        // Screens that are neither hiding nor on the stack are switched off again, and hiding
        // screens are left active.
        for (int i = 0; i < _screens.Count; ++i) {
            Screen screen = _screens[i];
            if (screen.IsHiding) {
                continue;
            }

            if (_screenStack.Contains(screen)) {
                continue;
            }

            _screens[i].gameObject.SetActive(false);
        }
    }

    public void Push(Screen screen)
    {
        _lastTransition = ScreenTransition.Push;
        SetScreen(screen);
    }

    void SetScreen(Screen screen)
    {
        if (screen == null) {
            Debug.LogError("ScreenManager.Push: Screen is null");
            return;
        }

        // A screen can appear on the stack only once, which is why Pop removes its target before
        // passing it back here.
        if (_screenStack.Contains(screen)) {
            Debug.LogErrorFormat("ScreenManager.Push: Screen '{0}' already present in screens stack", screen);
            return;
        }

        if (_screen != null) {
            _screen.Hide(_lastTransition);
        }

        _screen = screen;
        _screenStack.Add(screen);

        if (!_delayShowActiveScreen) {
            ShowActiveScreen();
        }
    }

    void ShowActiveScreen()
    {
        if (_screen != null) {
            // This starts a chain of show start, show completed, hide start and hide completed,
            // with each handler removing itself and subscribing the next.
            _screen.sigShow += OnScreenShowStarted;
            _screen.AddToHeirarchy(_visibleParent);
            _screen.Show(_lastTransition);
        }
    }

    void OnScreenShowComplete(Screen screen, ScreenTransition transition)
    {
        screen.sigShowCompleted -= OnScreenShowComplete;
        screen.sigHide += OnScreenHideStarted;

        DecrementTransitionsInProgress();
    }

    void OnScreenShowStarted(Screen screen, ScreenTransition transition)
    {
        // A screen that is not active itself is ignored and stays subscribed, so a later sigShow
        // can still start the count.
        if (screen.gameObject.activeSelf) {
            screen.sigShow -= OnScreenShowStarted;
            screen.sigShowCompleted += OnScreenShowComplete;

            IncrementTransitionsInProgress();

            if (sigScreenShow != null) {
                sigScreenShow(screen, transition);
            }
        }
    }

    void OnScreenHideStarted(Screen screen, ScreenTransition transition)
    {
        if (screen.gameObject.activeSelf) {
            screen.sigHide -= OnScreenHideStarted;
            screen.sigHideCompleted += OnScreenHideComplete;

            IncrementTransitionsInProgress();

            if (sigScreenHide != null) {
                sigScreenHide(screen, transition);
            }
        }
    }

    void OnScreenHideComplete(Screen screen, ScreenTransition transition)
    {
        screen.sigHideCompleted -= OnScreenHideComplete;

        // Only screens with a RectTransform are moved back under the off-screen parent, and the
        // counter is decremented either way.
        RectTransform rt = screen.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.SetParent(_offScreenParent);
        }

        DecrementTransitionsInProgress();
    }

    public void ClearPrevScreens()
    {
        // Only the stack is cleared, and the current screen reference stays set, so the next Push
        // still hides it.
        _screenStack.Clear();
    }

    /// <summary>
    /// Pop the top screen, displaying the prior screen on the stack.
    /// </summary>
    public void Pop() {

        if (_screenStack.Count > 1) {
            // get active screen
            Screen screenToPop = _screenStack[_screenStack.Count - 1];

            Pop(screenToPop);
        }
    }

    /// <summary>
    /// Pop the passed screen from the screen stack.
    /// If this is the active screen, then the prior screen will animate in
    /// If the screen isn't the active screen, just remove it from the screen stack
    /// </summary>
    /// <param name="screenToPop"></param>
    public void Pop(Screen screenToPop)
    {
        int popIndex = _screenStack.FindIndex(x => x == screenToPop);

        // With [A, B, C] and C popped, B is taken, B and C are removed to leave [A], and SetScreen
        // hides C and re-adds B as the top.
        if (_screenStack.Count > 1 && popIndex == _screenStack.Count - 1) {
            Screen newScreen = _screenStack[_screenStack.Count - 2];
            _screenStack.RemoveRange(_screenStack.Count - 2, 2);
            _lastTransition = ScreenTransition.Pop;
            SetScreen(newScreen);
        }
        else if (popIndex >= 0) {
            // A screen below the top, or a lone screen, is dropped without any transition, and a
            // screen not on the stack is ignored.
            _screenStack.Remove(screenToPop);
        }
    }

    public void Remove(Screen screen)
    {
        int index = _screenStack.IndexOf(screen);
        if (index == -1) {
            Debug.LogErrorFormat("ScreenManager.Remove: Screen {0} is not in active stack", screen);
            return;
        }

        if (_screen == screen) {
            Pop();
        }
        else {
            _screenStack.RemoveAt(index);
        }
    }

    public void PopTo(Screen screen)
    {
        if (screen == null) {
            Debug.LogErrorFormat("ScreenManager.PopTo: Screen is null");
            return;
        }

        if (!_screenStack.Contains(screen)) {
            Debug.LogErrorFormat("ScreenManager.PopTo: Screen {0} is not in active stack", screen);
            return;
        }

        _delayShowActiveScreen = true;

        // Each Pop hides the current top and makes the one below it current, so from [A, B, C, D],
        // PopTo(B) hides D, then C, and ends with [A, B].
        while (_screen != screen) {
            Pop();
        }

        _delayShowActiveScreen = false;
        ShowActiveScreen();
    }

    public bool IsScreenActive(Screen screen)
    {
        // True for any screen on the stack, not only the top one.
        return !(_screenStack.IndexOf(screen) == -1);
    }

    public void ResetTransitionsInProgress() {
        // Setting the count to one and decrementing brings it to zero through the normal path,
        // which re-enables the EventSystem.
        _transitionsInProgress = 1;
        DecrementTransitionsInProgress();
    }

    public void IncrementTransitionsInProgress()
    {
        ++_transitionsInProgress;
        EnableEventSystem(false);
    }

    public void DecrementTransitionsInProgress()
    {
        _transitionsInProgress = Mathf.Max(0, _transitionsInProgress - 1);
        if (_transitionsInProgress == 0) {
            EnableEventSystem(true);
        }
    }

    void EnableEventSystem(bool enable)
    {
        if (_eventSystem != null
            && _eventSystem.enabled != enable) {
            _eventSystem.enabled = enable;

            if (sigEventSystemEnabledChanged != null) {
                sigEventSystemEnabledChanged(enable);
            }
        }
    }

    public void AddToRoot(Transform transform) {
        // Passing false keeps the transform's local position, rotation and scale rather than its
        // world placement.
        transform.SetParent(_screenRoot, false);
    }

    public void RemoveFromRoot(Transform transform, Transform newParent) {
        transform.SetParent(newParent, false);
    }
}
