/*
 * Keeps the shown decal type in step with the tab list and rebuilds the items from
 * SymbolManager.Decals whenever that type changes. Each spawned item's selection is forwarded
 * through sigDecalSelected and unhooked again on despawn.
 */
using UnityEngine;
using System;

/// <summary>
/// Lists the manager's decals of the type chosen in the decal-type tabs; picking one raises
/// sigDecalSelected.
/// </summary>
public class SymbolDecalList : BaseList<SymbolDecalListItem> {

	[SerializeField]
	SymbolDecalTypeList _decalTypeList;

	SymbolDecalType _decalType = SymbolDecalType.Primitive;

	public Action<SymbolDecal> sigDecalSelected;

	protected override void Awake() {
		if(_decalTypeList != null) {
			// Read before base.Awake, so the starting type is the tab list's choice rather than
			// the Primitive default.
			_decalType = _decalTypeList.DecalType;
			_decalTypeList.sigDecalTypeSelected += OnDecalTypeSelected;
		}

		base.Awake();
	}

	void OnDecalTypeSelected(SymbolDecalType decalType) {
		// Picking the tab already shown does not rebuild the list.
		if(_decalType != decalType) {
			_decalType = decalType;

			RefreshList();
		}
	}

	public override SymbolDecalListItem SpawnItem(SymbolDecalListItem prefab) {
		var item = base.SpawnItem(prefab);

		// Hooked on every spawn and removed in DespawnItem, so an item spawned again raises one
		// signal per pick, not two.
		item.sigSelected += OnDecalSelected;

		return item;
	}

	public override void DespawnItem(SymbolDecalListItem item) {
		item.sigSelected -= OnDecalSelected;

		base.DespawnItem(item);
	}

	void OnDecalSelected(SymbolDecalListItem item) {
		if(sigDecalSelected != null) {
			sigDecalSelected(item.Decal);
		}
	}

	public override void RefreshList() {
		if(_listContent == null) {
			return;
		}

		Clear();

		var decals = SymbolManager.Instance.Decals;

		for(var i = 0; i < decals.Count; i++) {
			if(decals[i].Type == _decalType) {
				// Only decals of the current type get an item; with no match the list stays empty
				// after Clear.
				SpawnItem().SetDecal(decals[i]);
			}
		}
	}
}
