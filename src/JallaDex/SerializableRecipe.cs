/*
 * Stores a Recipe reference by its Id and resolves it back through RecipeManager.FindRecipe, which
 * also searches the preset recipes.
 */
using UnityEngine;
using JallaDex;

namespace JallaDex
{
    [System.Serializable]
    public class SerializableRecipe : SerializableRef<Recipe>
    {
        protected override string GetIdFromObject(Recipe obj)
        {
            return obj.Id;
        }

        protected override Recipe GetObjectFromId(string id)
        {
            return RecipeManager.Instance.FindRecipe(id);
        }
    }
}
