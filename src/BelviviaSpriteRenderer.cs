/*
 * Draws a sprite as one textured quad through a MeshFilter and MeshRenderer on the same object,
 * adding either one if it is missing, in edit mode as well as play mode. OnEnable builds a hidden
 * dynamic mesh and hooks it to the filter. Update compares the public sprite and material with
 * private copies and rebuilds only when one of them changed. OnDisable destroys the mesh and
 * forgets both copies, so the first Update after re-enabling always rebuilds. The texture reaches
 * the shader through a property block rather than by editing the material.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BelviviaSpriteRenderer : MonoBehaviour
{
    public Sprite sprite = null;
    Sprite _sprite = null;
    public Material material = null;
    Material _material = null;

    Mesh _mesh = null;
    MeshFilter _meshFilter = null;
    MeshRenderer _meshRenderer = null;
    MaterialPropertyBlock _matPropBlock = null;

    void OnEnable()
    {
        InitProperties();
    }

    void OnDisable()
    {
        if (_mesh != null)
        {
            // Destroy is deferred and only allowed in play mode, so in the editor the mesh is
            // freed with DestroyImmediate instead.
            if (Application.isPlaying)
            {
                Destroy(_mesh);
            }
            else
            {
                DestroyImmediate(_mesh);
            }
            _mesh = null;
        }
        // Clearing the cached copies makes the change test in Update fire again after the next
        // OnEnable, which has just made a new empty mesh.
        _sprite = null;
        _material = null;
    }

    void InitProperties()
    {
        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.name = "Sprite Mesh";
            _mesh.MarkDynamic();
            // The mesh is created in code and is not saved with the scene. It is released on
            // disable and made again on the next enable.
            _mesh.hideFlags = HideFlags.HideAndDontSave;
        }

        _meshFilter = GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        _meshRenderer = GetComponent<MeshRenderer>();
        if (_meshRenderer == null)
        {
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        _meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        _meshRenderer.receiveShadows = false;
        _meshRenderer.lightProbeUsage = LightProbeUsage.Off;
        _meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

        if(_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }

        _meshFilter.sharedMesh = _mesh;
    }

    void Update()
    {
        var update = false;

        // UpdateMesh needs _mesh and _meshRenderer from OnEnable, which Unity calls before the
        // first Update.
        if (_sprite != sprite)
        {
            _sprite = sprite;
            update = true;
        }

        if (_material != material)
        {
            _material = material;
            update = true;
        }

        if (update)
        {
            UpdateMesh();
        }
    }

    void UpdateMesh()
    {
        _mesh.Clear();

        var vertices = new List<Vector3>();
        var uv0 = new List<Vector2>();
        var uv1 = new List<Vector2>();
        var colors = new List<Color>();
        var indices = new List<int>();

        if (sprite != null)
        {
            // Corners go bottom-left, bottom-right, top-left, top-right, taken from the sprite's
            // bounds; the UV lists and indices below follow this order.
            vertices.Add(new Vector3(sprite.bounds.min.x, sprite.bounds.min.y, 0));
            vertices.Add(new Vector3(sprite.bounds.max.x, sprite.bounds.min.y, 0));
            vertices.Add(new Vector3(sprite.bounds.min.x, sprite.bounds.max.y, 0));
            vertices.Add(new Vector3(sprite.bounds.max.x, sprite.bounds.max.y, 0));

            var texWidth = (float)sprite.texture.width;
            var texHeight = (float)sprite.texture.height;
            // The pixel rect is divided by the texture size to give 0..1 coordinates; for example,
            // a rect from (64,0) to (128,32) on a 256x128 texture gives (0.25,0) to (0.5,0.25).
            var uv_Min = new Vector2(sprite.textureRect.min.x / texWidth, sprite.textureRect.min.y / texHeight);
            var uv_Max = new Vector2(sprite.textureRect.max.x / texWidth, sprite.textureRect.max.y / texHeight);

            uv0.Add(new Vector2(uv_Min.x, uv_Min.y));
            uv0.Add(new Vector2(uv_Max.x, uv_Min.y));
            uv0.Add(new Vector2(uv_Min.x, uv_Max.y));
            uv0.Add(new Vector2(uv_Max.x, uv_Max.y));

            // The second UV channel spans 0..1 across the quad, whatever part of the texture the
            // sprite uses.
            uv1.Add(new Vector2(0.0f, 0.0f));
            uv1.Add(new Vector2(1.0f, 0.0f));
            uv1.Add(new Vector2(0.0f, 1.0f));
            uv1.Add(new Vector2(1.0f, 1.0f));

            colors.Add(Color.white);
            colors.Add(Color.white);
            colors.Add(Color.white);
            colors.Add(Color.white);

            // Triangles (1,0,2) and (1,2,3) split the quad along the bottom-right to top-left
            // diagonal, and both have the same winding.
            indices.Add(1);
            indices.Add(0);
            indices.Add(2);
            indices.Add(1);
            indices.Add(2);
            indices.Add(3);
        }

        _mesh.SetVertices(vertices);
        _mesh.SetUVs(0, uv0);
        _mesh.SetUVs(1, uv1);
        _mesh.SetColors(colors);
        _mesh.SetTriangles(indices, 0);
        _mesh.RecalculateBounds();

        _meshRenderer.material = material;
        // Reading the block back first keeps the values already on the renderer when the texture
        // is added.
        _meshRenderer.GetPropertyBlock(_matPropBlock);
        if (sprite != null)
        {
            _matPropBlock.SetTexture("_MainTex", sprite.texture);
        }
        _meshRenderer.SetPropertyBlock(_matPropBlock);
    }
}
