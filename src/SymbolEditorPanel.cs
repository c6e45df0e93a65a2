/*
 * Connects colour, decal and layer lists and touch gestures to the Symbol being edited. The edit
 * layer follows the layer list's selection and also becomes any layer added here. Colour picks and
 * gestures change that layer's Color or Matrix. A picked decal becomes a new layer taken from a
 * pool. Every change or reorder of the symbol re-renders a preview through SymbolManager's
 * renderer, which is shown on the RawImage and raised through sigPreviewChanged.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SymbolEditorPanel : MonoBehaviour {

	[SerializeField]
	ColorList _colorList;

	[SerializeField]
	SymbolDecalList _decalList;

	[SerializeField]
	SymbolLayerList _layerList;

	Symbol _symbol;

	SymbolLayer _editlayer;

	Vector2 _startPos;
	Vector2 _lastPos;

	void Awake() {
		// Falls back to a RawImage on the same object when none is assigned.
		if(_previewImage == null) {
			_previewImage = GetComponent<RawImage>();
		}

		if(_colorList != null) {
			_colorList.sigColorSelected += OnColorSelected;
		}

		if(_decalList != null) {
			_decalList.sigDecalSelected += OnDecalSelected;
		}

		_touchGestures = GetComponent<TouchGestures>();

		if(_touchGestures != null) {
			_touchGestures.UseObjectSpace = true;

			_touchGestures.sigMove += OnMove;
			_touchGestures.sigScale += OnScale;
			_touchGestures.sigRotate += OnRotate;
		}

		if(_layerList != null) {
			_layerList.sigLayerSelected += OnSymbolLayerSelected;
		}
	}

	Pool<SymbolLayer> _layerPool = new Pool<SymbolLayer> (true);

	public void SetSymbol(Symbol symbol) {
		// Subscriptions move from the old symbol to the new one, so only the current symbol drives
		// preview updates.
		if(_symbol != symbol) {
			if(_symbol != null) {
				_symbol.sigChanged -= OnSymbolChanged;
				_symbol.sigLayersReordered -= OnSymbolChanged;
			}

			_symbol = symbol;

			if(_symbol != null) {
				_symbol.sigChanged += OnSymbolChanged;
				_symbol.sigLayersReordered += OnSymbolChanged;
			}

			if(_layerList != null) {
				_layerList.SetSymbol(symbol);
			}

			UpdatePreview();
		}
	}

	void OnEnable() {
		// Re-renders on each enable, since symbol changes only arrive through the signals.
		UpdatePreview();
	}

	void OnSymbolChanged(Symbol symbol) {
		UpdatePreview();
	}

	void OnSymbolLayerSelected(Symbol symbol, SymbolLayer symbolLayer) {
		SetEditLayer(symbolLayer);
	}

	void OnColorSelected(Color color) {
		if(_editlayer != null) {
			_editlayer.Color = color;
		}
	}

	void OnMove(Vector2 delta) {
		if(_editlayer != null) {
			// Post-multiplying applies the translation to a point before the layer's existing
			// matrix.
			var moveMatrix = Matrix4x4.Translate(delta);
			_editlayer.Matrix = _editlayer.Matrix * moveMatrix;
		}
	}

	void OnScale(float scale) {
		ScaleAroundCenter (new Vector3 (scale, scale, 1f));
	}

	void OnRotate(float delta) {
		if(_editlayer != null) {
			var center = new Vector3(0.5f, 0.5f, 0f);

			// The inverse maps the decal centre (0.5, 0.5) back into the symbol's space, so it can
			// serve as the pivot.
			var worldCenter = _editlayer.Matrix.inverse.MultiplyPoint(center);

			var pivotMatrix = Matrix4x4.Translate(worldCenter);
			var pivotMatrixInv = Matrix4x4.Inverse(pivotMatrix);

			var rotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(0f, 0f, delta)), Vector3.one);

			// Using pivot, then rotation, then inverse pivot keeps the pivot point fixed: it maps
			// to 0, stays 0 after rotation, and returns to itself.
			_editlayer.Matrix = _editlayer.Matrix * pivotMatrix * rotation * pivotMatrixInv;
		}
	}

	[SerializeField]
	RawImage _previewImage;

	void UpdatePreview() {
		// Without a symbol, the last preview texture stays in place.
		if(_symbol == null) {
			return;
		}

		var instance = SingletonBehaviour<SymbolManager>.Instance;

		var renderer = instance.SymbolRenderer;

		if(renderer != null) {
			var texture = renderer.RenderSymbol(_symbol);

			if(_previewImage != null) {
				_previewImage.texture = texture;
			}

			if(sigPreviewChanged != null) {
				sigPreviewChanged(texture);
			}
		}
	}

	public Action<RenderTexture> sigPreviewChanged;

	void SetEditLayer(SymbolLayer editlayer) {
		if(_editlayer != editlayer) {
			_editlayer = editlayer;
		}
	}

	void OnDecalSelected(SymbolDecal decal) {
		if(decal == null) {
			return;
		}

		var color = Color.white;

		if(_editlayer != null) {
			color = _editlayer.Color;
		}

		// The new layer's colour is read from the current edit layer before that layer is
		// replaced.
		var layer = _layerPool.Take();

		layer.Decal = decal;

		var decalSize = 0.5f;

		var pos = new Vector3 (-0.5f, -0.5f, 0);

		layer.Effect = SymbolLayerEffect.None;

		// TRS maps p to 2p - 0.5. Starting from an identity matrix, symbol point 0.5 maps to decal
		// centre 0.5, and 0.25 and 0.75 map to 0 and 1, so the decal covers the middle half of the
		// symbol.
		var mat = Matrix4x4.TRS (pos, Quaternion.identity, new Vector3(1f / decalSize, 1f / decalSize, 1f));

		layer.Matrix = layer.Matrix * mat;

		// Non-Decal types inherit the edit layer's colour (white if none); Decal types are always
		// white.
		if(decal.Type != SymbolDecalType.Decal) {
			layer.Color = color;
		}
		else {
			layer.Color = Color.white;
		}

		_symbol.AddLayer(layer);
		SetEditLayer(layer);
	}

	public void OnAddNewDecal(DraggableItem draggableItem, DragReceiver dragReceiver, GameObject droppedObject) {
		SymbolDecal newDecal = null;

		// The dropped item or one of its parents must carry a SymbolDecalListItem; otherwise
		// newDecal stays null and OnDecalSelected returns without adding anything.
		var decalListItem = draggableItem.GetComponentInParent<SymbolDecalListItem>();

		if(decalListItem != null) {
			newDecal = decalListItem.Decal;
		}

		OnDecalSelected (newDecal);
	}

	public void OnDeleteLayer(DraggableItem draggableItem, DragReceiver dragReceiver, GameObject droppedObject) {
		// Only drops whose source sits under a SymbolLayerListItem remove a layer.
		var listItem = draggableItem.GetComponentInParent<SymbolLayerListItem>();

		if(listItem != null) {
			var layer = listItem.SymbolLayer;

			_symbol.RemoveLayer(layer);
		}
	}

	public void DeleteSelectedLayer() {
		if(_editlayer != null) {
			_symbol.RemoveLayer(_editlayer);
		}
	}

	public void MoveSelectedLayerUp() {
		if(_symbol != null && _editlayer != null) {
			_symbol.MoveLayerUp(_editlayer);
		}
	}

	public void MoveSelectedLayerDown() {
		if(_symbol != null && _editlayer != null) {
			_symbol.MoveLayerDown(_editlayer);
		}
	}

	void ScaleAroundCenter(Vector3 scale) {
		if(_editlayer != null) {
			var center = new Vector3(0.5f, 0.5f, 0f);

			// The pivot is the decal centre in symbol space, so the layer scales or flips about
			// its own middle.
			var worldCenter = _editlayer.Matrix.inverse.MultiplyPoint(center);

			var pivotMatrix = Matrix4x4.Translate(worldCenter);
			var pivotMatrixInv = Matrix4x4.Inverse(pivotMatrix);

			// Reciprocals are used because the matrix maps into decal space. Example: scale 2
			// gives 0.5 here, which doubles the decal's apparent size. A flip passes -1, which
			// stays -1.
			var scaleMat = Matrix4x4.Scale(new Vector3(1f / scale.x, 1f / scale.y, 1f));

			_editlayer.Matrix = _editlayer.Matrix * pivotMatrix * scaleMat * pivotMatrixInv;
		}
	}

	public void FlipSelectedLayerHorizontally() {
		ScaleAroundCenter (new Vector3(-1f, 1f, 1f));
	}

	public void FlipSelectedLayerVertically() {
		ScaleAroundCenter (new Vector3(1f, -1f, 1f));
	}

	TouchGestures _touchGestures;
}
