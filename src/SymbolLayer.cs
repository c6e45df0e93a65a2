using UnityEngine;
using System;

/// <summary>
/// One layer of a label: a decal drawn in a colour through a matrix that maps label space (0..1)
/// into the decal's space (0..1). The decal is saved by id and looked up again in SymbolManager.
/// </summary>
[Serializable]
public class SymbolLayer
{
	[SerializeField]
	string _decalId;

	[SerializeField]
	SymbolLayerEffect _effect;

	[SerializeField]
	Color _color = Color.white;

	[SerializeField]
	Matrix4x4 _matrix = Matrix4x4.identity;

	SymbolDecal _decal;

	public Action<SymbolLayer> sigChanged;

	public SymbolDecal Decal {
		get {
			// The id is what is saved, so after a restore the cached decal may belong to an old id.
			if((_decal == null || _decal.Id != _decalId) && !String.IsNullOrEmpty(_decalId)) {
				var manager = SymbolManager.Instance;
				_decal = (manager != null) ? manager.FindDecal(_decalId) : null;
			}
			return _decal;
		}
		set {
			if(_decal != value || (value != null && _decalId != value.Id)) {
				_decal = value;
				_decalId = (value != null) ? value.Id : null;
				Changed();
			}
		}
	}

	public SymbolLayerEffect Effect {
		get { return _effect; }
		set {
			if(_effect != value) {
				_effect = value;
				Changed();
			}
		}
	}

	public Color Color {
		get { return _color; }
		set {
			if(_color != value) {
				_color = value;
				Changed();
			}
		}
	}

	public Matrix4x4 Matrix {
		get { return _matrix; }
		set {
			_matrix = value;
			Changed();
		}
	}

	void Changed() {
		if(sigChanged != null) {
			sigChanged(this);
		}
	}
}
