/*
 * Each label gets its own square RenderTexture, kept until ReleaseSymbol destroys it. A draw
 * rebuilds the child quads from the label's layers and renders the camera once into that texture.
 * The quads are shared by all labels, added on demand and never removed; unused ones are hidden.
 * Meshes, materials and the property block are rewritten on every draw, so one label's render
 * finishes before the next is built.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws a label into its own RenderTexture: one quad per layer under this object, placed by the
/// inverse of the layer matrix, so the camera must view the label square 0..1 in local space.
/// Mask layers use the mask material.
/// </summary>
public class SymbolRenderer : MonoBehaviour
{
	[SerializeField]
	Camera _camera;

	[SerializeField]
	Material _layerMaterial;

	[SerializeField]
	Material _maskMaterial;

	[SerializeField]
	int _textureSize = 512;

	Dictionary<Symbol, RenderTexture> _textures = new Dictionary<Symbol, RenderTexture>();

	List<MeshRenderer> _layerRenderers = new List<MeshRenderer>();

	MaterialPropertyBlock _propBlock;

	List<Vector3> _vertices = new List<Vector3>();
	List<Vector2> _uvs = new List<Vector2>();
	List<Color> _colors = new List<Color>();

	/// <summary>
	/// Corners of the unit square, used both as decal-space positions before the inverse matrix and
	/// as fractions of the sprite's UV rect.
	/// </summary>
	static readonly Vector2[] s_corners = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
	static readonly List<int> s_indices = new List<int> { 1, 0, 2, 1, 2, 3 };

	public RenderTexture RenderSymbol(Symbol symbol) {
		RenderTexture texture;

		if(!_textures.TryGetValue(symbol, out texture)) {
			// Square, _textureSize pixels a side, with no depth buffer.
			texture = new RenderTexture(_textureSize, _textureSize, 0);
			_textures[symbol] = texture;
		}

		var layers = symbol.Layers;

		// Runs to the larger of the two counts. With 5 quads and 3 layers, quads 3 and 4 are
		// hidden. With 2 quads and 4 layers, GetLayerRenderer adds quads 2 and 3.
		for(var i = 0; i < _layerRenderers.Count || i < layers.Count; i++) {
			var layerRenderer = GetLayerRenderer(i);
			// A layer whose decal id finds nothing is hidden rather than drawn blank.
			var show = i < layers.Count && layers[i].Decal != null;

			layerRenderer.gameObject.SetActive(show);

			if(show) {
				BuildLayer(layerRenderer, layers[i], i);
			}
		}

		// The target is cleared after the render, so the camera holds no label's texture between
		// draws.
		_camera.targetTexture = texture;
		_camera.Render();
		_camera.targetTexture = null;

		return texture;
	}

	public void ReleaseSymbol(Symbol symbol) {
		RenderTexture texture;

		if(_textures.TryGetValue(symbol, out texture)) {
			_textures.Remove(symbol);
			Destroy(texture);
		}
	}

	MeshRenderer GetLayerRenderer(int ix) {
		while(_layerRenderers.Count <= ix) {
			// Named by the index it gets, so names match list positions.
			var layerObject = new GameObject("Layer " + _layerRenderers.Count);
			// Same layer as the renderer, so only the symbol camera sees the quads.
			layerObject.layer = gameObject.layer;
			layerObject.transform.SetParent(transform, false);
			layerObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();

			_layerRenderers.Add(layerObject.AddComponent<MeshRenderer>());
		}
		return _layerRenderers[ix];
	}

	void BuildLayer(MeshRenderer layerRenderer, SymbolLayer layer, int ix) {
		var sprite = layer.Decal.Sprite;
		var texture = (sprite != null) ? sprite.texture : null;

		var uvMin = Vector2.zero;
		var uvSize = Vector2.one;

		if(texture != null) {
			var rect = sprite.textureRect;
			// Turns the sprite's pixel rect into UV fractions. A 128x64 rect at (256,0) in a
			// 512x512 texture gives uvMin (0.5,0) and uvSize (0.25,0.125).
			uvMin = new Vector2(rect.min.x / texture.width, rect.min.y / texture.height);
			uvSize = new Vector2(rect.width / texture.width, rect.height / texture.height);
		}

		// Decal space to label space; later layers sit nearer the camera.
		var toLabel = layer.Matrix.inverse;
		// Steps of 0.01 along -z: layer 3 sits at z = -0.03.
		var depth = new Vector3(0f, 0f, -0.01f * ix);

		_vertices.Clear();
		_uvs.Clear();
		_colors.Clear();

		for(var c = 0; c < s_corners.Length; c++) {
			_vertices.Add(toLabel.MultiplyPoint(s_corners[c]) + depth);
			_uvs.Add(uvMin + Vector2.Scale(uvSize, s_corners[c]));
			_colors.Add(layer.Color);
		}

		var mesh = layerRenderer.GetComponent<MeshFilter>().sharedMesh;
		mesh.Clear();
		mesh.SetVertices(_vertices);
		mesh.SetUVs(0, _uvs);
		mesh.SetColors(_colors);
		mesh.SetTriangles(s_indices, 0);

		// Chosen on every draw, as the same quad may show a mask layer for one label and a plain
		// layer for the next.
		layerRenderer.material = (layer.Effect == SymbolLayerEffect.Mask) ? _maskMaterial : _layerMaterial;

		if(_propBlock == null) {
			_propBlock = new MaterialPropertyBlock();
		}

		// Cleared first, so a layer without a texture does not keep the _MainTex of the previous
		// layer or label.
		_propBlock.Clear();
		if(texture != null) {
			_propBlock.SetTexture("_MainTex", texture);
		}
		layerRenderer.SetPropertyBlock(_propBlock);
	}
}
