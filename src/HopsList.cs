/*
 * Rebuilds the list from scratch on each refresh: it clears the existing items, then spawns one
 * item per hops in the manager's list order and binds each item to its hops.
 */
using System.Collections.Generic;
using UnityEngine;

public class HopsList : BaseList<HopsListItem> {
  //--------------------------------------------------------------------------//

  public override void RefreshList() {
    if (_listContent == null) {
      return;
    }

    Clear();

    List<Hops> hops = SingletonBehaviour<HopsManager>.Instance.Hops;

    for (int i = 0; i < hops.Count; ++i) {
      HopsListItem newItem = SpawnItem();
      newItem.SetHops(hops[i]);
    }
  }
} // class HopsList
