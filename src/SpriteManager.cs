/*
 * Loads every Sprite under the Resources folder "Sprites" into a static dictionary keyed by sprite
 * name, and serves lookups from it. The load runs on Awake or on the first FindSprite call,
 * whichever comes first. Later calls reuse the same dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteManager : SingletonBehaviour<SpriteManager>
{
    private static Dictionary<string, Sprite> _sprites;
    public static Dictionary<string, Sprite>	Sprites { get { return _sprites; } }

    protected override void Awake()
    {
        base.Awake();

        CheckDictionary();
    }

    private static void CheckDictionary()
    {
        if (_sprites != null)
            return;

        _sprites = new Dictionary<string, Sprite>();

        Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites");

        foreach (Sprite spr in sprites)
        {
            // A duplicate name logs a warning, and the sprite loaded later replaces the earlier
            // one.
            if (_sprites.ContainsKey(spr.name))
            {
                Debug.LogWarningFormat("SpriteManager - Duplicate sprite name '{0}'", spr.name);
            }
            _sprites[spr.name] = spr;
        }
    }

    public static Sprite FindSprite(string name, bool showError = true)
    {
        CheckDictionary();

        Sprite result = null;

        if (_sprites != null)
        {
            if (_sprites.ContainsKey(name))
            {
                result = _sprites[name];
            }

            // A missing name returns null, with an error logged unless showError is false.
            if (result == null && showError)
            {
                Debug.LogErrorFormat("SpriteManager.FindSprite - No sprite found with name '{0}'", name);
            }
        }
        else
        {
            Debug.LogErrorFormat("SpriteManager.FindSprite - Called before being initialised! '{0}'", name);
        }

        return result;
    }
}
