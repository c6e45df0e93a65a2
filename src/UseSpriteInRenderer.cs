/*
 * Points a renderer's material at a sprite's texture through a MaterialPropertyBlock, so the
 * shared material needs no per-object copy. It also passes the sprite's rectangle within that
 * texture as normalised UVs. The update runs on enable, in edit mode too.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class UseSpriteInRenderer : MonoBehaviour
{
    public Sprite sprite;

    private MaterialPropertyBlock _materialPropertyBlock;

    public string textureProperty = "_MainTex";
    public string texCoordsProperty = "_MinMaxUVs";

    void OnEnable()
    {
        UpdateMaterialUVs();
    }

    private void UpdateMaterialUVs()
    {
        if (sprite == null)
        {
            return;
        }

        if (_materialPropertyBlock == null)
        {
            _materialPropertyBlock = new MaterialPropertyBlock();
        }

        Renderer renderer = GetComponent<Renderer>();
        // Reading the existing block first keeps other per-renderer overrides.
        renderer.GetPropertyBlock(_materialPropertyBlock);

        var texCoords = sprite.textureRect;
        Vector2 spriteTextureSize = new Vector2(sprite.texture.width, sprite.texture.height);

        // Packed as xMin, yMin, xMax, yMax divided by the texture size; e.g. a 64x32 rect at (128,
        // 0) in a 256x256 atlas gives (0.5, 0, 0.75, 0.125).
        Vector4 texCoordsVector = new Vector4(
         texCoords.xMin / spriteTextureSize.x, texCoords.yMin / spriteTextureSize.y,
         texCoords.xMax / spriteTextureSize.x, texCoords.yMax / spriteTextureSize.y);

        _materialPropertyBlock.SetTexture(textureProperty, sprite.texture);
        _materialPropertyBlock.SetVector(texCoordsProperty, texCoordsVector);

        renderer.SetPropertyBlock(_materialPropertyBlock);
    }
}
