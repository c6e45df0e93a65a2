/*
 * Toggles its GameObject once at start from a serialized flag.
 */
using UnityEngine;

public class DemoVisibility : MonoBehaviour
{
    [SerializeField] private bool _showWhenValueIs;

    void Start()
    {
        bool value = false;

        // Active only when the flag is false.
        gameObject.SetActive(_showWhenValueIs == value);
    }
}
