/*
 * Drives the hops selection screen, which has a snapping grid whose indices match the manager's
 * list order and a set of transients that the UI reads. The selection comes from grid scrolling
 * or, when the screen is shown, from the active hops, and each change refreshes the transients.
 * Any announced change of the active hops pops the screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class HopsScreen : MonoBehaviour {
  private ScrollRectGridSnap _hopsGridSnap;
  private Hops _hops;
  private Screen _screen;
  
  //--------------------------------------------------------------------------//

  void Awake() {
    _hopsGridSnap = GetComponentInChildren<ScrollRectGridSnap>();
    if (_hopsGridSnap != null) {
      _hopsGridSnap.sigSelectedIxChanged += OnHopsGridSnapSelectionChanged;
    }
    
    _screen = GetComponent<Screen>();
    if (_screen != null) {
      _screen.sigShow += OnScreenShow;
    }
    
    HopsManager.sigActiveHopsChanged += OnActiveHopsChanged;
  }
  
  void OnHopsGridSnapSelectionChanged(int ix) {
    List<Hops> hops = SingletonBehaviour<HopsManager>.Instance.Hops;
    // The grid index is used directly as a list index, so the grid must hold its items in the
    // manager's order.
    SetHops(hops[ix]);
  }
  
  void OnScreenShow(Screen screen, ScreenTransition transition) {
    Hops hops = SingletonBehaviour<HopsManager>.Instance.ActiveHops;
    // Showing the screen reselects the active hops; if that is already the selection, SetHops does
    // nothing and the grid is not scrolled.
    SetHops(hops);
  }
  
  void OnActiveHopsChanged(Hops hops) {
    SingletonBehaviour<ScreenManager>.Instance.Pop(_screen);
  }
  
  //--------------------------------------------------------------------------//
  
  void ScrollToHops(Hops hops, bool immediate) {
    List<Hops> hopsList = SingletonBehaviour<HopsManager>.Instance.Hops;
    int hopsIx = hopsList.FindIndex(x => x == hops);
    // No scroll is requested when the grid already sits on that index.
    if (_hopsGridSnap != null && _hopsGridSnap.SelectedIx != hopsIx) {
      if (immediate) {
        _hopsGridSnap.ScrollToIx(hopsIx);
      } else {
        _hopsGridSnap.TargetIx = hopsIx;
      }
    }
  }

  void SetHops(Hops hops) {
    if (_hops != hops) {
      _hops = hops;
      if (_hops != null) {
        // A null selection leaves the grid where it is but still updates the transients.
        ScrollToHops(_hops, true);
      }
      UpdateTransients();
    }
  }
  
  //--------------------------------------------------------------------------//
  
  void UpdateTransients() {  
    Transient.SetObject<Hops>("HOPS_SELECTED", _hops);
    
    List<Hops> hopsList = SingletonBehaviour<HopsManager>.Instance.Hops;
    Hops activeHops = SingletonBehaviour<HopsManager>.Instance.ActiveHops;
    
    int hopsIx = hopsList.FindIndex(x => x == _hops);
    int activeHopsIx = hopsList.FindIndex(x => x == activeHops);
    
    bool challengeActive = true;
    
    // upgrade available
    if (_hops != activeHops && _hops != null && activeHops != null) {
      // calculate the % increase in value
      float percentVal = (_hops.Value - activeHops.Value) / activeHops.Value;
      
      // The relative gain over the active hops: active 2.0 and selected 2.5 give (2.5 - 2.0) / 2.0
      // = 0.25, which goes to the percent formatter.
      string percentValString = 
          StatsManager.FormatUnitValue("UNIT_PERCENT", percentVal);

      // This is written only when the selection differs from the active hops; otherwise
      // HOPS_UPGRADE_DESC keeps its previous text.
      string upgradeDescription = 
          LocalizationManager.LocalizeFormat("MENU_UPGRADE_HOPS_DESC", percentValString);

      // save it on transient for consumption in UI
      Transient.SetString("HOPS_UPGRADE_DESC", upgradeDescription);
    }
    
    // selected hops lies beyond the active one
    if (hopsIx > activeHopsIx) {
        challengeActive = false;
      }

    // False only for a hops after the active one in list order; the active hops, earlier ones and
    // a null selection (index -1) all give true.
    Transient.SetBool("HOPS_CHALLENGE_ACTIVE", challengeActive);
  }

} // class HopsScreen
