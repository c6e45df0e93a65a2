/*
 * Owns the ordered list of hops loaded from a CSV asset, tracks which one is active and holds the
 * model pool that list items share. Startup, reset, save and restore are hooked to app and
 * persistence signals in Awake, and MainLoad fills the list and activates the first entry. Every
 * change of the active hops goes through SetActiveHops, which moves the completion subscription,
 * starts a challenge that has not begun, mirrors completion into the HOPS_UPGRADE_AVAILABLE
 * transient and announces the change. Upgrading moves to the next entry in CSV order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HopsManager: SingletonBehaviour<HopsManager> {
  [SerializeField] TextAsset _csvHops;
  
  private List<Hops> _hops = new List<Hops>();
  
  // active hops
  private Hops _activeHops;
  
  // system
  private MultiPrefabPool<Transform> _hopsModelPrefabPool;
  
  // events
  public static Action<Hops> sigActiveHopsChanged;
  
  //--------------------------------------------------------------------------//

  protected override void Awake() {
    base.Awake();
    _hopsModelPrefabPool = new MultiPrefabPool<Transform>();

    AppManager.sigAppMainLoad.Add(MainLoad, 5);
    PersistenceManager.sigResetState.Add(ResetState, 10);
    PersistenceManager.sigSaveState += SaveState;
    PersistenceManager.sigRestoreState.Add(RestoreState, 10);
  }
  
  //--------------------------------------------------------------------------//

  public List<Hops> Hops{
    get { return _hops; }
  }
  
  public Hops ActiveHops {
    get { return _activeHops; }
  }

  public MultiPrefabPool<Transform> HopsModelPrefabPool {
    get { return _hopsModelPrefabPool; }
  }
  
  //--------------------------------------------------------------------------//

  void MainLoad() {
    LoadHops();
    SetDefaultActiveHops();
  }

  void SetDefaultActiveHops() {
    // start with the first hops by default
    if (_hops.Count > 0) {
      SetActiveHops(_hops[0]);
    }
  }
  
  void LoadHops() {
    if (_csvHops == null) {
      Debug.LogError("HopsManager.LoadHops - invalid hops csv");
      return;
    }
    
    // Each parsed row becomes one Hops in file order, and that order sets the upgrade sequence;
    // the list is not cleared here, so each call appends another full set.
    List<Dictionary<string, string>> data = CSVTools.ParseCSV(_csvHops.text, null);
    for (int i = 0; i < data.Count; ++i) {
      Hops newHops = new Hops(data[i]);
      _hops.Add(newHops);
    }
  }
  
  void ResetState() {
    // A silent unsubscribe, as RestoreState does, so that the first hops' reset challenge starts again.
    SetActiveHops(null);
    SetDefaultActiveHops();
  }
  
  void SaveState(PersistedState persistedState) {
    // Nothing is written when no hops is active, so the key stays absent and a later restore
    // changes nothing.
    if (_activeHops != null) {
      persistedState.SetString("ACTIVE_HOPS", _activeHops.Id);
    }
  }
    
  void RestoreState(PersistedState persistedState) {
    if (persistedState.HasKey("ACTIVE_HOPS")) {
      Hops activeHops = null;

      // be ready to do a silent unsubscribe for whatever was there before
      SetActiveHops(null);

      string activeHopsId = persistedState.GetString("ACTIVE_HOPS", null);
      if (!string.IsNullOrEmpty(activeHopsId)) {
        // Ids must match exactly; an id not found in the list falls back to the first entry below.
        activeHops = _hops.Find(x => x.Id == activeHopsId);
      }
      
      // none is active, default to first
      if (activeHops == null && _hops.Count > 0) {
        activeHops = _hops[0];
      }
      
      // The SetActiveHops(null) call above makes this a real change even when the restored hops
      // equals the previous one, so the subscription and challenge start run again.
      SetActiveHops(activeHops);
    }
  }
  
  void SetActiveHops(Hops hops) {
    // Setting the same hops again does nothing: the challenge is not started and no signal is
    // raised.
    if (_activeHops != hops) {
      if (_activeHops != null) {
        // unsubscribe from old
        _activeHops.sigOnChallengeCompleted -= OnHopsChallengeCompleted;
      }

      _activeHops = hops;

      if (_activeHops != null) {
        // subscribe to new
        if (_activeHops.Challenge != null && _activeHops.Challenge.State == ChallengeState.None) {
          _activeHops.Challenge.Start();
        }
        _activeHops.sigOnChallengeCompleted += OnHopsChallengeCompleted;
        // Called directly so the upgrade flag reflects the new hops' current state at once, not
        // only after its next completion.
        OnHopsChallengeCompleted(_activeHops);
      }
      
      // no signal for the silent unsubscribe, or if changing it because of a cloud restoration
      if (_activeHops == null || PersistenceManager.cloudRestore) {
        return;
      }

      // notify listeners
      if (sigActiveHopsChanged != null) {
        sigActiveHopsChanged.Invoke(_activeHops);
      }
    }
  }
  
  public Hops GetNextHops() {
    Hops nextHops = null;
    // With no active hops, FindIndex gives -1, so the first entry comes next; with 3 entries and
    // the active one at index 2, 3 < 3 fails and null is returned.
    int activeHopsIx = _hops.FindIndex(x => x == _activeHops);
    if (activeHopsIx + 1 < _hops.Count) {
      nextHops = _hops[activeHopsIx + 1];
    }
    return nextHops;
  }
  
  public void UpgradeHops() {
    Hops hops = GetNextHops();
    // At the last entry this passes null, which clears the active hops without a signal.
    SetActiveHops(hops);
  }
  
  void OnHopsChallengeCompleted(Hops hops) {
    // The flag is written false as well as true, so switching to a hops whose challenge is not
    // complete lowers it.
    Transient.SetBool("HOPS_UPGRADE_AVAILABLE", 
        hops.Challenge != null && hops.Challenge.State == ChallengeState.Complete);
  }
  
} // class HopsManager
