/*
 * Shows a short confirmation screen for a hops: ShowWithHops stores the hops in the HOPS_ACTIVE
 * transient and pushes the screen. The main panel is hidden while the screen is up. When the show
 * transition completes, the screen raises sigScreenShowCompleted and starts a two-second timer
 * that pops it, and the main panel returns once the hide completes.
 */
using UnityEngine;
using System;

public class HopsUpgradedScreen : SingletonBehaviour<HopsUpgradedScreen> {
  private Screen _screen;

  private EasyTimer _hideDelay = new EasyTimer(2.0f);

  // events
  public static Action sigScreenShowCompleted;

  //--------------------------------------------------------------------------//
  
  protected override void Awake() {
    base.Awake();
    
    _screen = GetComponent<Screen>();
    if (_screen != null) {
      _screen.sigShow += OnScreenShow;
      _screen.sigShowCompleted += OnScreenShowCompleted;
      _screen.sigHideCompleted += OnScreenHideCompleted;
    }
    _hideDelay.sigFinished += OnDelayTimerFinished;
  }

  //--------------------------------------------------------------------------//

  void OnScreenShow(Screen screen, ScreenTransition transition) {
    // Hidden here as well as in ShowWithHops, so a show not started through that method also hides
    // the panel.
    SingletonBehaviour<MainScreen>.Instance.HideMainPanel();
  }

  void OnScreenShowCompleted(Screen screen, ScreenTransition transition) {
    if (sigScreenShowCompleted != null) {
      sigScreenShowCompleted();
    }
    
    // The two seconds count from the end of the show transition, not from the push.
    _hideDelay.Start();
  }
  
  void OnScreenHideCompleted(Screen screen, ScreenTransition transition) {
    SingletonBehaviour<MainScreen>.Instance.ShowMainPanel();
  }

  void OnDelayTimerFinished() {
    SingletonBehaviour<ScreenManager>.Instance.Pop(_screen);
  }

  //--------------------------------------------------------------------------//
  
  public void ShowWithHops(Hops hops) {
    SingletonBehaviour<MainScreen>.Instance.HideMainPanel();
    
    Transient.SetObject<Hops>("HOPS_ACTIVE", hops);

    SingletonBehaviour<ScreenManager>.Instance.Push(_screen);
  }

} // class HopsUpgradedScreen
