/*
 * Start and Update have empty bodies, so this component has no effect of its own.
 */
using UnityEngine;

public class AddToWorldSpaceUI : MonoBehaviour
{
    // MONOBEHAVIOR METHODS

    void Start()
    {
    }

    void Update()
    {
    }
}
