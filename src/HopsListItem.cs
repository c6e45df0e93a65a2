/*
 * Shows one hops as a list entry with its name, description, value, challenge, a pooled 3D model
 * and an upgrade button. The hops comes either from SetHops, called by a list, or from a transient
 * object slot whose id is set in the inspector or through TransientId; changes to that slot also
 * go through SetHops. SetHops calls Refresh only when the reference differs, and Refresh rebuilds
 * the widgets from the current hops and the manager's active hops.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HopsListItem : MonoBehaviour, IListItem {
  /// <summary>
  /// When empty, the item watches no transient and changes only through SetHops.
  /// </summary>
  [SerializeField] string _transientId;

  [SerializeField] MarkupText _nameLabel;
  [SerializeField] MarkupText _descLabel;
  [SerializeField] MarkupText _valueLabel;
  [SerializeField] ChallengeItemList _challengeList;
  
  /// the parent to attach the hops model
  [SerializeField] Transform _modelParent;

  [SerializeField] PushButton _upgradeButton;

  private Hops _hops;
  private Transform _hopsPrefabInstance;

  public string TransientId {
    get { return _transientId; }
    set { SetTransientId(value); }
  }
  
  //--------------------------------------------------------------------------//

  void Awake() {
    if (_upgradeButton != null) {
      _upgradeButton.sigButtonClick += OnUpgradeClick;
    }
  }

  void OnEnable() {
    // Subscribes and then pulls the current value at once, so the item is filled even if the slot
    // was set before it was enabled.
    if (!string.IsNullOrEmpty(_transientId)) {
      Transient.AddChangedCallback(_transientId, OnTransientChanged);
      OnTransientChanged(_transientId);
    }
  }

  void OnDisable() {
    if (!string.IsNullOrEmpty(_transientId)) {
      Transient.RemoveChangedCallback(_transientId, OnTransientChanged);
      // Only transient-driven items clear their hops here; list-driven items keep theirs while
      // disabled.
      SetHops(null);
    }
  }

  //--------------------------------------------------------------------------//
  
  void OnTransientChanged(string id) {
    // Non-object transient values are ignored, so the current hops stays in place.
    if (Transient.GetType(_transientId) == TransientType.Object) {
      Hops hops = Transient.GetObject<Hops>(_transientId, null);
      SetHops(hops);
    }
  }

  void SetTransientId(string transientId) {
    if (_transientId != transientId) {
      // Disabling and re-enabling around the swap moves the callback from the old id to the new
      // one and loads the new slot's hops.
      OnDisable();
      _transientId = transientId;
      OnEnable();
    }
  }

  //--------------------------------------------------------------------------//

  public void SetHops(Hops hops) {
    // Comparing references skips the rebuild and the model pool round trip when the same hops is
    // set again.
    if (_hops != hops) {
      _hops = hops;
      Refresh();
    }
  }

  public void Clear() {
    SetHops(null);
  }

  public void Refresh() {
    // apply to challenge list
    Challenge challenge = null;
    if (_hops != null) {
      challenge = _hops.Challenge;
    }
    // The challenge list is updated before the null check, so clearing the hops clears it too,
    // while the labels keep their last text.
    if (_challengeList != null) {
      _challengeList.SetChallenge(challenge);
    }
    
    if (_hops == null) {
      return;
    }
    
    if (_nameLabel != null) {
      _nameLabel.SetLocalizedId(_hops.Id);
    }

    if (_descLabel != null) {
      _descLabel.SetLocalizedId(_hops.DescId);
    }
    
    if (_valueLabel != null) {
      // The value is formatted as a multiple unit first and then embedded in the localized value
      // line.
      string multipleValueString = StatsManager.FormatUnitValue("UNIT_MULTIPLE", _hops.Value);
      string valueString = LocalizationManager.LocalizeFormat("MENU_HOPS_VALUE", multipleValueString);
      _valueLabel.SetText(valueString);
    }
    
    if (_modelParent != null) {
      MultiPrefabPool<Transform> prefabPool = 
                SingletonBehaviour<HopsManager>.Instance.HopsModelPrefabPool;
      
      // recycle old prefab?
      if (_hopsPrefabInstance != null) {
        // This runs only when a new hops is shown; clearing the hops returns early above and
        // leaves the last model in place.
        prefabPool.Return(_hopsPrefabInstance);
      }
      
      // take new prefab
      _hopsPrefabInstance = prefabPool.Take(_hops.ModelPrefab);
      // The pooled instance is reparented and its local transform reset, so it sits at the
      // parent's origin whatever state the pool hands it in.
      _hopsPrefabInstance.SetParent(_modelParent);
      _hopsPrefabInstance.localPosition = Vector3.zero;
      _hopsPrefabInstance.localRotation = Quaternion.identity;
      _hopsPrefabInstance.localScale = Vector3.one;
    }
    
    // hops upgrade button
    if (_upgradeButton != null) {
      // A hops without a challenge hides the button entirely.
      bool active = (_hops.Challenge != null);
      _upgradeButton.gameObject.SetActive(active);
      if (active) {
        // button only enabled if hops completed and active
        bool hopsActive = SingletonBehaviour<HopsManager>.Instance.ActiveHops == _hops;
        bool hopsCompleted = (_hops.Challenge.State == ChallengeState.Complete);
        bool interactive = hopsActive && hopsCompleted;
        _upgradeButton.Interactable = interactive;
      
        // Active and complete gives MENU_UPGRADE, complete but not active gives
        // MENU_PREVIOUS_HOPS, and anything else gives MENU_LOCKED; for example, a non-active hops
        // whose challenge is still running shows locked.
        string stateId = null;
        if (hopsActive && hopsCompleted) {
          stateId = "MENU_UPGRADE";
        } else if (hopsCompleted) {
          stateId = "MENU_PREVIOUS_HOPS";
        } else {
          stateId = "MENU_LOCKED";
        }
        _upgradeButton.Label.SetLocalizedId(stateId);
      }
    }
  }
  
  void OnUpgradeClick() {
    // The target is the entry after the manager's active hops, not this item's hops; when the
    // active hops is last, the result is null and no message box appears.
    Hops nextHops = SingletonBehaviour<HopsManager>.Instance.GetNextHops();
    if (nextHops != null) {
      string titleString = LocalizationManager.Localize("MENU_UPGRADE_HOPS", null);
      string hopsString = LocalizationManager.Localize(nextHops.Id, null);
      string messageString = LocalizationManager.LocalizeFormat(
          "MENU_UPGRADE_HOPS_ASK_MSG", hopsString);
      SingletonBehaviour<MessageBoxManager>.Instance.ShowMessageBox(titleString, 
          messageString, MessageBoxManager.YesNoActions, (int buttonIx) => { 
            // Index 0 of the yes/no actions counts as yes; any other button closes without
            // upgrading.
            if (buttonIx == 0) { // yes
              SingletonBehaviour<HopsManager>.Instance.UpgradeHops();
            }
          }, null);
    }
  }
} // class HopsListItem
