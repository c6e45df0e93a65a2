/*
 * One toggle row for a SymbolDecalType. Its label comes from a localisation id built from the type
 * name. A selection graphic is coloured from the toggle's on state. Selecting the row turns its
 * toggle on and raises sigSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SymbolDecalTypeListItem : MonoBehaviour, IListItem {

	SymbolDecalType _decalType;

	public SymbolDecalType DecalType {
		get { return _decalType; }
	}

	[SerializeField]
	Toggle _toggle;

	[SerializeField]
	MarkupText _nameLabel;

	[SerializeField]
	Graphic _selectionGraphic;

	[SerializeField]
	Color _selectedCol;

	[SerializeField]
	Color _unselectedCol;

	public void SetSymbolDecalType(SymbolDecalType decalType) {
		// Refresh runs only when the type actually changes.
		if(_decalType != decalType) {
			_decalType = decalType;

			Refresh();
		}
	}

	public void Clear() {

	}

	public void Refresh() {
		if(_nameLabel != null) {
			// Example: type Primitive gives the id "MENU_PRIMITIVES".
			_nameLabel.SetLocalizedId("MENU_" + _decalType.ToString().ToUpper() + "S");
		}

		RefreshSelection ();
	}

	void RefreshSelection() {
		var isSelected = false;

		if(_toggle != null) {
			isSelected = _toggle.isOn;
		}

		if(_selectionGraphic != null) {
			_selectionGraphic.color = (isSelected) ? _selectedCol : _unselectedCol;
		}
	}

	public System.Action<SymbolDecalTypeListItem> sigSelected;

	public void Select() {
		if(_toggle != null) {
			_toggle.SetIsOn(true);
		}

		if(sigSelected != null) {
			sigSelected(this);
		}
	}

	/// <summary>
	/// A false value only recolours the row; it raises no signal.
	/// </summary>
	public void ToggleSelection(bool selected) {
		if(selected) {
			Select();
		}

		RefreshSelection ();
	}

}
