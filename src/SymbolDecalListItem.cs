/*
 * List entry for one SymbolDecal: shows the decal's sprite, tinted by decal type, and raises
 * sigSelected with itself when Select is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SymbolDecalListItem : MonoBehaviour, IListItem {

	SymbolDecal _decal;

	public SymbolDecal Decal {
		get { return _decal; }
	}

	[SerializeField]
	Image _decalIcon;

	[SerializeField]
	Color _shapeColor = Color.white;

	[SerializeField]
	Color _decalColor = Color.white;

	public void SetDecal(SymbolDecal decal) {
		// The icon is redrawn only when the decal changes. Clear passes null, and Refresh then
		// returns early, leaving the old icon shown.
		if(_decal != decal) {
			_decal = decal;

			Refresh();
		}
	}

	public void Clear() {
		SetDecal (null);
	}

	public void Refresh() {
		if(_decal == null) {
			return;
		}

		if(_decalIcon != null) {
			_decalIcon.sprite = _decal.Sprite;

			// Decal-type entries use _decalColor; every other type uses _shapeColor.
			_decalIcon.color = (_decal.Type == SymbolDecalType.Decal) ? _decalColor : _shapeColor;

		}
	}

	public System.Action<SymbolDecalListItem> sigSelected;

	public void Select() {
		if(sigSelected != null) {
			sigSelected(this);
		}
	}

}
