using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A label design: layers drawn in list order, so the last layer is the topmost. Any change to the
/// symbol or one of its layers raises sigChanged; a restore from JSON raises every signal, as the
/// layer objects are new.
/// </summary>
[Serializable]
public class Symbol : ISerializationCallbackReceiver
{
	[SerializeField]
	List<SymbolLayer> _layers = new List<SymbolLayer>();

	public Action<Symbol> sigChanged;
	public Action<Symbol> sigLayersReordered;
	public Action<Symbol, SymbolLayer> sigLayerAdded;
	public Action<Symbol, SymbolLayer> sigLayerRemoved;

	public List<SymbolLayer> Layers {
		get { return _layers; }
	}

	public void AddLayer(SymbolLayer layer) {
		_layers.Add(layer);
		HookLayer(layer);

		if(sigLayerAdded != null) {
			sigLayerAdded(this, layer);
		}
		Changed();
	}

	public void RemoveLayer(SymbolLayer layer) {
		if(_layers.Remove(layer)) {
			layer.sigChanged -= OnLayerChanged;

			if(sigLayerRemoved != null) {
				sigLayerRemoved(this, layer);
			}
			Changed();
		}
	}

	/// <summary>
	/// Up is toward the top, the end of the list.
	/// </summary>
	public void MoveLayerUp(SymbolLayer layer) {
		MoveLayer(layer, 1);
	}

	public void MoveLayerDown(SymbolLayer layer) {
		MoveLayer(layer, -1);
	}

	void MoveLayer(SymbolLayer layer, int step) {
		var ix = _layers.IndexOf(layer);
		var newIx = ix + step;

		if(ix >= 0 && newIx >= 0 && newIx < _layers.Count) {
			_layers[ix] = _layers[newIx];
			_layers[newIx] = layer;

			if(sigLayersReordered != null) {
				sigLayersReordered(this);
			}
			Changed();
		}
	}

	/// <summary>
	/// Takes a state made by JsonUtility.ToJson; a null or empty state leaves the symbol as it is.
	/// </summary>
	public void RestoreState(string state) {
		if(!String.IsNullOrEmpty(state)) {
			JsonUtility.FromJsonOverwrite(state, this);
		}
	}

	public void OnBeforeSerialize() {
	}

	public void OnAfterDeserialize() {
		for(var i = 0; i < _layers.Count; i++) {
			HookLayer(_layers[i]);
		}

		if(sigLayersReordered != null) {
			sigLayersReordered(this);
		}
		Changed();
	}

	void HookLayer(SymbolLayer layer) {
		layer.sigChanged -= OnLayerChanged;
		layer.sigChanged += OnLayerChanged;
	}

	void OnLayerChanged(SymbolLayer layer) {
		Changed();
	}

	void Changed() {
		if(sigChanged != null) {
			sigChanged(this);
		}
	}
}
