using System.Collections.Generic;
using UnityEngine;
using JallaDex;

public class BottleGroup : MonoBehaviour
{
    [SerializeField] private string _recipeTransientId;

    private Recipe _recipe;
    private List<BottleRenderer> _bottleRenderers = new List<BottleRenderer>();

    public string RecipeTransientId {
        get {
            return _recipeTransientId;
        }
        set {
            SetRecipeTransientId(value);
        }
    }

    void OnEnable () {
        InitBottlerRenderers();
        ConnectCallbacks();
    }

    void OnDisable () {
        _bottleRenderers.Clear();
        DisconnectCallbacks();
    }

    void ConnectCallbacks () {
        if (!string.IsNullOrEmpty(_recipeTransientId)) {
            Transient.AddChangedCallback(_recipeTransientId, OnRecipeTransientChanged);
            OnRecipeTransientChanged(_recipeTransientId);
        }
    }

    void DisconnectCallbacks () {
        if (!string.IsNullOrEmpty(_recipeTransientId)) {
            Transient.RemoveChangedCallback(_recipeTransientId, OnRecipeTransientChanged);
        }
    }

    void SetRecipeTransientId(string recipeTransientId) {
        if (_recipeTransientId != recipeTransientId) {
            DisconnectCallbacks();
            _recipeTransientId = recipeTransientId;
            ConnectCallbacks();
        }
    }

    public void SetRecipe (Recipe recipe) {
        if (_recipe != recipe) {
            _recipe = recipe;
            Refresh();
        }
    }

    void OnRecipeTransientChanged (string id) {
        Recipe recipe = null;
        if (Transient.GetType(id) == TransientType.Object) {
            recipe = Transient.GetObject(id, (Recipe)null);
        }
        SetRecipe(recipe);
    }

    public void InitBottlerRenderers() {
        _bottleRenderers.Clear();
        GetComponentsInChildren(_bottleRenderers);
        Refresh();
    }

    void Refresh () {
        for (int i=0; i<_bottleRenderers.Count; i++) {
            var br = _bottleRenderers[i];
            Recipe recipe = _recipe;
            //if no recipe is given, pick a random recipe from recipeManager
            if (recipe == null) {
                RecipeManager recipeManager = RecipeManager.Instance;
                if (recipeManager != null) {
                    recipe = recipeManager.Recipes.Random();
                }
            }
            br.SetRecipe(recipe);
        }
    }
}
