/*
 * Colours a bottle's body, liquid, cap and label, drawing either through 3D mesh renderers or
 * through UI images, from a recipe's colours, a prototype's liquid colour and a label texture.
 * SetRecipe subscribes to the recipe's change signals; each signal, like every public setter, ends
 * in Refresh. Refresh picks the label texture, writes values into one MaterialPropertyBlock per
 * mesh and then updates the UI image colours. As an IMaterialModifier it also gives its UI graphic
 * a private material copy that carries the label texture and the sprite's rectangle within its
 * texture. Any renderer or image left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using JallaDex;

public class BottleRenderer : MonoBehaviour, IMaterialModifier
{
    private Recipe _recipe;
    /// <summary>
    /// Drives only the liquid mesh colour and can be set apart from the recipe with SetPrototype;
    /// the monochrome check and the liquid image read the recipe's own prototype instead.
    /// </summary>
    private Prototype _prototype;
    [SerializeField]
    private MeshRenderer _bottleMeshRenderer;
    [SerializeField]
    private MeshRenderer _liquidMeshRenderer;
    [SerializeField]
    private MeshRenderer _capMeshRenderer;
    [SerializeField]
    private Image _bottleImage;
    [SerializeField]
    private Image _liquidImage;
    [SerializeField]
    private Image _capImage;
    [SerializeField]
    private RawImage _labelImage;

    private bool _useMonochrome;
    private Texture _labelTexture;
    /// <summary>
    /// When non-null, this texture replaces the label symbol texture looked up from the recipe.
    /// </summary>
    private Texture _labelTextureOverride;
    private MaterialPropertyBlock _bottleMatPropBlock;
    private MaterialPropertyBlock _liquidMatPropBlock;
    private MaterialPropertyBlock _capMatPropBlock;

    /// <summary>
    /// Created from the first base material passed to GetModifiedMaterial and reused on later
    /// calls, whatever base material they pass.
    /// </summary>
    private Material _material;

    /// <summary>
    /// The setter goes through SetUseMonochrome, so only a real change triggers a Refresh.
    /// </summary>
    public bool UseMonochrome { get { return _useMonochrome; } set { SetUseMonochrome(value); } }

    void Awake()
    {
        InitMaterialPropertyBlocks();

        // Falls back to an Image on the same GameObject when none was assigned in the Inspector.
        if (_bottleImage == null)
        {
            _bottleImage = GetComponent<Image>();
        }
    }

    private void InitMaterialPropertyBlocks()
    {
        // Each block is created once and then reused; Refresh calls this as well, so it also works
        // when it runs before Awake.
        if (_bottleMatPropBlock == null)
        {
            _bottleMatPropBlock = new MaterialPropertyBlock();
        }

        if (_liquidMatPropBlock == null)
        {
            _liquidMatPropBlock = new MaterialPropertyBlock();
        }

        if (_capMatPropBlock == null)
        {
            _capMatPropBlock = new MaterialPropertyBlock();
        }
    }

    public GameObject GetCapObject()
    {
        if (_capMeshRenderer == null)
        {
            return null;
        }

        return _capMeshRenderer.gameObject;
    }

    public void ResetBottleSettings(Texture texture)
    {
        if (_bottleMeshRenderer != null)
        {
            _bottleMeshRenderer.GetPropertyBlock(_bottleMatPropBlock);
            // The block is cleared after reading, so monochrome and any other values Refresh wrote
            // are dropped, leaving only this texture and a fixed colour.
            _bottleMatPropBlock.Clear();
            _bottleMatPropBlock.SetTexture("_MainTex", texture);
            _bottleMatPropBlock.SetColor("_Color", new Color(0.47f, 0.31f, 0.09f));
            _bottleMeshRenderer.SetPropertyBlock(_bottleMatPropBlock);

            _recipe = null;
        }
    }

    public void SetRecipe(Recipe recipe)
    {
        // Passing the recipe already held does nothing, not even a refresh.
        if (_recipe != recipe)
        {
            // Unsubscribes from the old recipe so its changes stop redrawing this bottle.
            if (_recipe != null)
            {
                _recipe.sigRecipeChanged -= OnRecipeChanged;
                _recipe.sigBottleColorChanged -= OnBottleColorChanged;
                _recipe.sigCapColorChanged -= OnCapColorChanged;
                _recipe.LabelSymbol.sigChanged -= OnLabelChanged;
            }

            _recipe = recipe;

            if (_recipe != null)
            {
                _recipe.sigRecipeChanged += OnRecipeChanged;
                _recipe.sigBottleColorChanged += OnBottleColorChanged;
                _recipe.sigCapColorChanged += OnCapColorChanged;
                _recipe.LabelSymbol.sigChanged += OnLabelChanged;
            }

            Prototype prototype = _recipe != null ? _recipe.Prototype : null;

            // The prototype is set without refreshing, so that the single Refresh below covers
            // both changes, even when the prototype did not change.
            SetPrototype(prototype, false);
            Refresh();
        }
    }

    public void SetPrototype(Prototype prototype, bool refresh = true)
    {
        // A refresh happens only when the prototype actually changes and refresh is true, which is
        // the default.
        if (_prototype != prototype)
        {
            _prototype = prototype;

            if (refresh)
            {
                Refresh();
            }
        }
    }

    private void SetUseMonochrome(bool useMonochrome)
    {
        if (_useMonochrome != useMonochrome)
        {
            _useMonochrome = useMonochrome;
            Refresh();
        }
    }

    private void OnRecipeChanged(Recipe recipe)
    {
        Refresh();
    }

    private void OnBottleColorChanged(Recipe recipe, Color bottleColor)
    {
        Refresh();
    }

    private void OnCapColorChanged(Recipe recipe, Color capColor)
    {
        Refresh();
    }

    private void OnLabelChanged(Symbol symbol)
    {
        Refresh();
    }

    public void SetLabelTextureOverride(Texture texture)
    {
        if (_labelTextureOverride != texture)
        {
            _labelTextureOverride = texture;
            Refresh();
        }
    }

    private void Refresh()
    {
        // The override wins; with no override and no recipe the label texture becomes null.
        _labelTexture = _labelTextureOverride;
        if (_labelTexture == null && _recipe != null)
        {
            _labelTexture = SingletonBehaviour<SymbolManager>.Instance.GetSymbolTexture(_recipe.LabelSymbol);
        }

        // _material exists only after GetModifiedMaterial has run with a non-null base material.
        if (_material != null)
        {
            _material.SetTexture("_LabelTex", _labelTexture);
        }

        InitMaterialPropertyBlocks();

        Prototype prototype = null;
        if (_recipe != null)
        {
            prototype = _recipe.Prototype;
        }

        bool monoChrome = _useMonochrome;
        // Monochrome is forced either by the flag or by the recipe's prototype not being
        // purchased; for example, flag false with an unpurchased prototype writes 1 to
        // _Monochrome.
        if (!monoChrome && prototype != null)
        {
            monoChrome = !prototype.IsPurchased;
        }

        if (_bottleMeshRenderer != null)
        {
            // Reading the current block first keeps values set earlier; with no recipe the block
            // is written back unchanged.
            _bottleMeshRenderer.GetPropertyBlock(_bottleMatPropBlock);
            if (_recipe != null)
            {
                _bottleMatPropBlock.SetFloat("_Monochrome", monoChrome ? 1 : 0);
                _bottleMatPropBlock.SetColor("_Color", _recipe.BottleColor);
                _bottleMatPropBlock.SetTexture("_MainTex", _labelTexture);
            }
            _bottleMeshRenderer.SetPropertyBlock(_bottleMatPropBlock);
        }


        if (_liquidMeshRenderer != null)
        {
            _liquidMeshRenderer.GetPropertyBlock(_liquidMatPropBlock);

            // Uses _prototype, so the liquid mesh can show a prototype other than the recipe's.
            if (_prototype != null)
            {
                _liquidMatPropBlock.SetColor("_Color", _prototype.LiquidCol);
            }

            _liquidMeshRenderer.SetPropertyBlock(_liquidMatPropBlock);
        }

        if (_capMeshRenderer != null)
        {
            _capMeshRenderer.GetPropertyBlock(_capMatPropBlock);
            if (_recipe != null)
            {
                _capMatPropBlock.SetFloat("_Monochrome", monoChrome ? 1 : 0);
                _capMatPropBlock.SetColor("_Color", _recipe.CapColor);
            }
            _capMeshRenderer.SetPropertyBlock(_capMatPropBlock);
        }

        RefreshImages();
    }

    private void RefreshImages()
    {
        // With no recipe the images keep whatever colours they already had.
        if (_recipe == null)
        {
            return;
        }

        if (_bottleImage != null)
        {
            Color bottleColor = _recipe.BottleColor;
            if (_liquidImage == null) // we don't have a separate liquid image
            {
                // Forcing full alpha keeps the lone bottle image opaque even when the recipe's
                // bottle colour is translucent.
                bottleColor.a = 1.0f;
            }

            _bottleImage.color = bottleColor;
        }

        if (_capImage != null)
        {
            _capImage.color = _recipe.CapColor;
        }

        // The liquid image reads the recipe's prototype, not _prototype.
        if (_liquidImage != null && _recipe.Prototype != null)
        {
            _liquidImage.color = _recipe.Prototype.LiquidCol;
        }

        if (_labelImage != null)
        {
            _labelImage.texture = _labelTexture;
        }
    }

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        // In edit mode outside play mode the base material is returned as is, so no copy is
        // created.
        if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
        {
            return baseMaterial;
        }

        if (baseMaterial != null)
        {
            if (_material == null)
            {
                _material = new Material(baseMaterial);
            }

            Image image = GetComponent<Image>();
            if (image != null)
            {
                Vector4 spriteRect;
                // The sprite's rectangle is normalised to 0..1 of its texture; for example, a rect
                // at x 256 and 128 wide in a 1024-wide texture gives x 0.25 and z 0.125.
                spriteRect.x = image.sprite.textureRect.x / image.sprite.texture.width;
                spriteRect.y = image.sprite.textureRect.y / image.sprite.texture.height;
                spriteRect.z = image.sprite.textureRect.size.x / image.sprite.texture.width;
                spriteRect.w = image.sprite.textureRect.size.y / image.sprite.texture.height;

                _material.SetTexture("_LabelTex", _labelTexture);
                _material.SetVector("_SpriteRect", spriteRect);
            }
        }

        // When baseMaterial is null and no copy exists yet, this returns null.
        return _material;
    }
}
