/*
 * Builds one item for each SymbolDecalType except None and listens to each item's sigSelected.
 * When an item is chosen, the list stores its type and forwards it through sigDecalTypeSelected.
 * The stored type starts as Primitive and survives rebuilds.
 */
using UnityEngine;
using System;

public class SymbolDecalTypeList : BaseList<SymbolDecalTypeListItem> {

	SymbolDecalType _decalType = SymbolDecalType.Primitive;

	public SymbolDecalType DecalType {
		get { return _decalType; }
	}

	public System.Action<SymbolDecalType> sigDecalTypeSelected;

	public override SymbolDecalTypeListItem SpawnItem(SymbolDecalTypeListItem prefab) {
		var item = base.SpawnItem (prefab);

		item.sigSelected += OnDecalTypeSelected;

		return item;
	}

	public override void DespawnItem(SymbolDecalTypeListItem item) {
		// The handler is removed so a despawned item no longer calls back into this list.
		item.sigSelected -= OnDecalTypeSelected;

		base.DespawnItem(item);
	}

	void OnDecalTypeSelected(SymbolDecalTypeListItem item) {
		_decalType = item.DecalType;

		if(sigDecalTypeSelected != null) {
			sigDecalTypeSelected(item.DecalType);
		}
	}

	public override void RefreshList ()
	{
		// Rebuilding is skipped unless the list content and the SymbolManager instance both exist.
		if (_listContent == null) {
			return;
		}

		var instance = SingletonBehaviour<SymbolManager>.Instance;

		if(instance == null) {
			return;
		}

		Clear ();

		var values = Enum.GetValues (typeof(SymbolDecalType));

		foreach(SymbolDecalType type in values) {
			if(type == SymbolDecalType.None) {
				continue;
			}

			var newItem = SpawnItem();

			newItem.SetSymbolDecalType(type);

			// The remembered type is reselected after each rebuild. This runs OnDecalTypeSelected
			// again, so sigDecalTypeSelected fires on every refresh.
			if(_decalType == type) {
				newItem.Select();
			}
		}
	}
}
