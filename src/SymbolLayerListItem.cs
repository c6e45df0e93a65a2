/*
 * One layer row. It shows the layer's decal sprite tinted by the layer colour, plus a mask
 * indicator, and refreshes whenever the layer raises sigChanged. Only while the row is selected is
 * its slide toggle wired to the layer, so it both mirrors and edits the Mask effect. Clicks reach
 * the owning list through sigLayerSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SymbolLayerListItem : MonoBehaviour, IListItem {

	SymbolLayer _symbolLayer;

	public SymbolLayer SymbolLayer {
		get { return _symbolLayer; }
	}

	[SerializeField]
	Toggle _selectedToggle;

	public Toggle SelectedToggle {
		get { return _selectedToggle; }
	}

	[SerializeField]
	SlideToggle _maskToggle;

	public SlideToggle MaskToggle {
		get { return _maskToggle; }
	}

	[SerializeField]
	Image _maskDisplay;

	[SerializeField]
	Image _icon;

	public void SetSymbolLayer(SymbolLayer symbolLayer) {
		// The sigChanged subscription moves with the layer; Clear passes null, which removes it
		// and leaves the display unchanged.
		if(_symbolLayer != symbolLayer) {
			if(_symbolLayer != null) {
				_symbolLayer.sigChanged -= OnLayerChanged;
			}

			_symbolLayer = symbolLayer;

			if(_symbolLayer != null) {
				_symbolLayer.sigChanged += OnLayerChanged;
			}

			Refresh();
		}
	}

	void OnMaskToggleChanged(bool isOn) {
		if(_symbolLayer != null) {
			_symbolLayer.Effect = isOn ? SymbolLayerEffect.Mask : SymbolLayerEffect.None;
		}
	}

	void OnLayerChanged(SymbolLayer symbolLayer) {
		Refresh();
	}

	public void Clear() {
		SetSymbolLayer (null);
	}

	public void Refresh() {
		if(_symbolLayer == null) {
			return;
		}

		if(_icon != null) {
			// A layer without a decal shows no sprite.
			var icon = _symbolLayer.Decal != null ? _symbolLayer.Decal.Sprite : null;

			_icon.sprite = icon;
			_icon.color = _symbolLayer.Color;
		}

		if(_maskDisplay != null) {
			_maskDisplay.enabled = _symbolLayer.Effect == SymbolLayerEffect.Mask;
		}

		// The mask toggle is synced only on the selected row, matching when its handler is
		// attached.
		if(_isSelected) {
			if(_maskToggle != null) {
				_maskToggle.IsOn = _symbolLayer.Effect == SymbolLayerEffect.Mask;
			}
		}
	}

	public void SelectLayerToggle(bool selected) {
		// Deselecting through the toggle raises nothing; the list decides selection.
		if(selected) {
			SelectLayer();
		}
	}

	public Action<SymbolLayer> sigLayerSelected;

	public void SelectLayer() {
		if(sigLayerSelected != null) {
			sigLayerSelected(_symbolLayer);
		}
	}

	bool _isSelected;

	public void SetSelected(bool selected) {
		// The mask handler is detached before the state changes and attached after, so exactly the
		// selected row listens to its toggle.
		if(_isSelected != selected) {
			if(_isSelected) {
				if(_maskToggle != null) {
					_maskToggle.sigToggleChanged -= OnMaskToggleChanged;
				}
			}

			if(_selectedToggle != null) {
				_selectedToggle.SetIsOn(selected);
			}

			_isSelected = selected;

			if(_isSelected) {
				if(_maskToggle != null) {
					_maskToggle.sigToggleChanged += OnMaskToggleChanged;
				}
			}

			if(_selectedToggle != null) {
				_selectedToggle.isOn = selected;
			}

			Refresh();
		}
	}

}
