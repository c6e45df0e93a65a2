/*
 * Keeps a preview BottleRenderer showing the current recipe design, both taken from Transient
 * storage under ids set in the editor. While enabled, it listens for changes to either id. On
 * enable, it also applies any value already stored as an object, so the preview does not wait for
 * the next change. Each setter ignores the same reference and otherwise calls Refresh, which hands
 * the recipe to the renderer whenever a renderer is present.
 */
using UnityEngine;

public class BottlePreviewScreen : MonoBehaviour
{
    //
    // Members
    //
    private BottleRenderer _bottleRenderer;

    private JallaDex.Recipe _recipe;

    [SerializeField]
    private string _bottleRendererTransientId = "PREVIEW_BOTTLE_RENDERER";

    [SerializeField]
    private string _recipeTransientId = "RECIPE_DESIGN";

    void OnEnable()
    {
        Transient.AddChangedCallback(_bottleRendererTransientId, OnBottleRendererTransientChanged);
        // Only object-typed entries are read; an id that is unset or holds another type waits for
        // its change callback.
        if (Transient.GetType(_bottleRendererTransientId) == TransientType.Object)
        {
            OnBottleRendererTransientChanged(_bottleRendererTransientId);
        }

        Transient.AddChangedCallback(_recipeTransientId, OnRecipeTransientChanged);
        if (Transient.GetType(_recipeTransientId) == TransientType.Object)
        {
            OnRecipeTransientChanged(_recipeTransientId);
        }
    }

    void OnDisable()
    {
        // Pairs with the registrations in OnEnable so repeated enable cycles do not stack
        // callbacks.
        Transient.RemoveChangedCallback(_bottleRendererTransientId, OnBottleRendererTransientChanged);
        Transient.RemoveChangedCallback(_recipeTransientId, OnRecipeTransientChanged);
    }

    void OnBottleRendererTransientChanged(string id)
    {
        if (Transient.GetType(id) == TransientType.Object)
        {
            BottleRenderer bottleRenderer = Transient.GetObject<BottleRenderer>(id);
            SetBottleRenderer(bottleRenderer);
        }
    }

    void OnRecipeTransientChanged(string id)
    {
        if (Transient.GetType(id) == TransientType.Object)
        {
            JallaDex.Recipe recipe = Transient.GetObject<JallaDex.Recipe>(id);
            SetRecipe(recipe);
        }
    }

    void SetBottleRenderer(BottleRenderer bottleRenderer)
    {
        if (_bottleRenderer != bottleRenderer)
        {
            _bottleRenderer = bottleRenderer;
            Refresh();
        }
    }

    void SetRecipe(JallaDex.Recipe recipe)
    {
        if (_recipe != recipe)
        {
            _recipe = recipe;
            Refresh();
        }
    }

    void Refresh()
    {
        if (_bottleRenderer != null)
        {
            // The recipe may still be null here if only the renderer has arrived; it is passed
            // through unchanged.
            _bottleRenderer.SetRecipe(_recipe);
        }
    }
}
