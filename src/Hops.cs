using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Built from one CSV row, which needs the keys id, value, challenge and prefab. Value is parsed
/// with float.Parse using the invariant culture, so it expects a dot as decimal separator.
/// </summary>
[Serializable]
public class Hops {
  // hops properties
  private string _id;
  private string _descId;
  private float _value;
  private Challenge _challenge;

  // hops model
  private Transform _modelPrefab;


  // events
  public Action<Hops> sigOnChallengeCompleted;

  //--------------------------------------------------------------------------//

  public Hops(Dictionary<string, string> row) {
    // hops properties
    _id = row["id"];
    // The description key is derived from the id, e.g. id "HOPS_2" gives "HOPS_2_DESC".
    _descId = _id + "_DESC"; // convention
    _value = float.Parse(row["value"], CultureInfo.InvariantCulture);
    string challengeId = row["challenge"];
    if (!string.IsNullOrEmpty(challengeId)) {
      _challenge = SingletonBehaviour<ChallengeManager>.Instance.GetChallenge(challengeId);
      if (_challenge != null) {
        // This subscription is never removed, so the challenge keeps a reference to this Hops.
        _challenge.sigStateChanged += OnChallengeStateChanged;
        OnChallengeStateChanged(_challenge, _challenge.State);
      }
    }
    
    // hops model
    string modelPrefabName = row["prefab"];
    _modelPrefab = Resources.Load<Transform>(modelPrefabName);
    // A missing prefab is only logged; ModelPrefab then stays null.
    if (_modelPrefab == null) {
      Debug.LogErrorFormat("Hop - Failed to load prefab {0} for {1}", 
          modelPrefabName, _id);
    }
  }

  //--------------------------------------------------------------------------//

  public string Id {
    get { return _id; }
  }

  public string DescId {
    get { return _descId; }
  }

  public float Value {
    get { return _value; }
  }

  public Challenge Challenge {
    get { return _challenge; }
  }

  public Transform ModelPrefab {
    get { return _modelPrefab; }
  }

  //--------------------------------------------------------------------------//

  void OnChallengeStateChanged(Challenge challenge, ChallengeState state) {
    // Only the Complete state is forwarded, and listeners receive this Hops rather than the
    // challenge.
    if (state == ChallengeState.Complete && sigOnChallengeCompleted != null) {
      sigOnChallengeCompleted.Invoke(this);
    }
  }
} // class Hops
