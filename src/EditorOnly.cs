/*
 * Removes its GameObject on Awake, by destroying it when _destroyGameObject is set and otherwise
 * deactivating it; the local log flag is always false, so this runs every time.
 */
using UnityEngine;

public class EditorOnly : MonoBehaviour
{
    [SerializeField]
    private bool _destroyGameObject = true;

    void Awake ()
    {
        bool log = false;
        if (!log)
        {
            if (_destroyGameObject)
            {
                // Remove gameObject
                Object.Destroy(gameObject);
            }
            else
            {
                // Deactivate gameObject
                gameObject.SetActive(false);
            }
        }
    }
}
