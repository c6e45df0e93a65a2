using UnityEngine;

/// <summary>
/// One shape or decal a label layer can show; layers save only its id.
/// </summary>
[System.Serializable]
public class SymbolDecal
{
	[SerializeField]
	string _id;

	[SerializeField]
	SymbolDecalType _type;

	[SerializeField]
	Sprite _sprite;

	public string Id {
		get { return _id; }
	}

	public SymbolDecalType Type {
		get { return _type; }
	}

	public Sprite Sprite {
		get { return _sprite; }
	}
}
