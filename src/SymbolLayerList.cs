/*
 * Lists one item per layer of the current Symbol and tracks the selected layer and its index. It
 * rebuilds when the symbol reports added, removed or reordered layers. Selection changes raise
 * sigLayerSelected and set the "COLOR_PALETTE_ACTIVE" transient flag. Additions and removals
 * scroll the ScrollRect to the selection. When a rebuild finds nothing selected, the last layer is
 * selected.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SymbolLayerList : BaseList<SymbolLayerListItem> {

	Symbol _symbol;

	SymbolLayer _selectedLayer;

	/// <summary>
	/// The index is -1 when nothing is selected or the layer is not in the symbol.
	/// </summary>
	int _selectedLayerIx = -1;

	SymbolLayerListItem _selectedLayerItem;

	public Action<Symbol, SymbolLayer> sigLayerSelected;

	protected override void Awake() {
		base.Awake ();

		_scrollRect = GetComponent<ScrollRect>();
		_toggleGroup = GetComponent<ToggleGroup>();
	}

	ScrollRect _scrollRect;
	ToggleGroup _toggleGroup;

	void OnEnable() {
		// Selection is cleared on each enable.
		SetSelectedLayer(null);
	}

	public void SetSymbol(Symbol symbol) {
		if(_symbol != symbol) {
			if(_symbol != null) {
				_symbol.sigLayersReordered -= OnLayersReordered;
				_symbol.sigLayerAdded -= OnLayerAdded;
				_symbol.sigLayerRemoved -= OnLayerRemoved;
			}

			_symbol = symbol;

			if(_symbol != null) {
				_symbol.sigLayersReordered += OnLayersReordered;
				_symbol.sigLayerAdded += OnLayerAdded;
				_symbol.sigLayerRemoved += OnLayerRemoved;
			}

			RefreshList();
		}
	}

	public void SetSelectedLayer(SymbolLayer selectedLayer) {
		if(_selectedLayer != selectedLayer) {
			_selectedLayer = selectedLayer;

			if(_symbol != null) {
				// FindIndex gives -1 when the layer is not among the symbol's layers.
				_selectedLayerIx = _symbol.Layers.FindIndex(x => x == _selectedLayer);
			}
			else {
				_selectedLayerIx = -1;
			}

			UpdateSelectedToggle();

			if(sigLayerSelected != null) {
				sigLayerSelected(_symbol, _selectedLayer);
			}
		}
	}

	void UpdateSelectedToggle() {
		var isColorVisible = false;

		if(_selectedLayerItem != null) {
			_selectedLayerItem.SetSelected(false);
		}

		// The previous item is deselected first, so at most one item shows as selected.
		var item = _items.Find (x => x.SymbolLayer == _selectedLayer);

		_selectedLayerItem = item;

		if(_selectedLayerItem != null) {
			_selectedLayerItem.SetSelected(true);

			// The palette is shown only when the selected layer's decal is not a Decal type.
			isColorVisible = _selectedLayerItem.SymbolLayer.Decal.Type != SymbolDecalType.Decal;
		}

		Transient.SetBool("COLOR_PALETTE_ACTIVE", isColorVisible);
	}

	void OnLayersReordered(Symbol symbol) {
		RefreshList();

		UpdateSelectedToggle();
	}

	void OnLayerAdded(Symbol symbol, SymbolLayer layer) {
		RefreshList();

		SetSelectedLayer(layer);

		AutoScrollToSelection();
	}

	void OnLayerRemoved(Symbol symbol, SymbolLayer layer) {
		// The clamp uses the old index before rebuilding. Example: index 3 with 3 layers left
		// clamps to 2. With no layers left, a non-negative index clamps to -1 and the selection is
		// cleared.
		var newSelectedLayerIx = Mathf.Clamp(_selectedLayerIx, 0, symbol.Layers.Count - 1);

		RefreshList();

		if(newSelectedLayerIx >= 0) {
			SetSelectedLayer( symbol.Layers[newSelectedLayerIx] );
		}
		else {
			SetSelectedLayer(null);
		}

		UpdateSelectedToggle();

		if(_toggleGroup != null) {
			// Passes the index counted from the end: 4 layers with index 1 give 2.
			_toggleGroup.SetActive(symbol.Layers.Count - 1 - _selectedLayerIx);
		}

		AutoScrollToSelection();
	}

	public override SymbolLayerListItem SpawnItem(SymbolLayerListItem prefab) {
		var item = base.SpawnItem (prefab);

		item.sigLayerSelected += OnLayerSelected;

		return item;
	}

	public override void DespawnItem(SymbolLayerListItem item) {
		base.DespawnItem(item);

		item.sigLayerSelected -= OnLayerSelected;
	}

	void OnLayerSelected(SymbolLayer symbolLayer) {
		SetSelectedLayer(symbolLayer);
	}

	void AutoScrollToSelection() {
		if(_scrollRect != null) {
			// Canvas and layout are rebuilt first, so the ScrollRect sees the current content
			// size.
			Canvas.ForceUpdateCanvases ();
			LayoutRebuilder.ForceRebuildLayoutImmediate (_scrollRect.transform as RectTransform);

			// Example: index 2 of 5 layers gives 2/4 = 0.5. Max(1, …) prevents division by zero
			// with one layer. ScrollRect treats 0 as the bottom, so index 0 sits at the bottom.
			var normPos = (float)_selectedLayerIx / (float)Mathf.Max(1, _symbol.Layers.Count - 1);

			_scrollRect.verticalNormalizedPosition = normPos;
		}
	}

	public override void RefreshList ()
	{
		if (_listContent == null) {
			return;
		}

		Clear ();

		if(_symbol == null) {
			return;
		}

		var layers = _symbol.Layers;

		for(var i = 0; i < layers.Count; i++) {
			var layer = layers[i];

			var newItem = SpawnItem();

			newItem.SetSymbolLayer(layer);
		}

		// Only when nothing is selected is the last layer chosen; a remembered selection is kept
		// across rebuilds.
		if(_selectedLayer == null && layers.Count > 0) {
			SetSelectedLayer( layers[layers.Count - 1] );

			AutoScrollToSelection();
		}
	}
}
