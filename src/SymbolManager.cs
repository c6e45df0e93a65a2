using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the decals labels are made of, and one rendered texture per label, drawn again whenever
/// the label changes until its cache entry is cleared.
/// </summary>
public class SymbolManager : SingletonBehaviour<SymbolManager>
{
	[SerializeField]
	SymbolRenderer _symbolRenderer;

	[SerializeField]
	List<SymbolDecal> _decals = new List<SymbolDecal>();

	Dictionary<Symbol, Texture> _textureCache = new Dictionary<Symbol, Texture>();

	public SymbolRenderer SymbolRenderer {
		get { return _symbolRenderer; }
	}

	public List<SymbolDecal> Decals {
		get { return _decals; }
	}

	public SymbolDecal FindDecal(string id) {
		return _decals.Find(x => x.Id == id);
	}

	public Texture GetSymbolTexture(Symbol symbol) {
		Texture texture;

		if(!_textureCache.TryGetValue(symbol, out texture)) {
			texture = _symbolRenderer.RenderSymbol(symbol);
			_textureCache[symbol] = texture;

			symbol.sigChanged += OnSymbolChanged;
			symbol.sigLayersReordered += OnSymbolChanged;
		}

		return texture;
	}

	void OnSymbolChanged(Symbol symbol) {
		// Draws into the same texture, so every holder of it sees the change.
		_symbolRenderer.RenderSymbol(symbol);
	}

	public void ClearCacheForSymbol(Symbol symbol) {
		if(symbol != null && _textureCache.Remove(symbol)) {
			symbol.sigChanged -= OnSymbolChanged;
			symbol.sigLayersReordered -= OnSymbolChanged;

			_symbolRenderer.ReleaseSymbol(symbol);
		}
	}
}
