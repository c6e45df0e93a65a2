/*
 * On each enable, calls SetActive with the configured index on the ToggleGroup that Awake found on
 * this object. Awake also gathers the child Toggles into a list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ToggleGroup))]
public class SetToggleGroupDefaultIndex : MonoBehaviour
{
    [UnityEngine.SerializeField]
    private int _defaultIndex = 0;

    private ToggleGroup _toggleGroup;
    private List<Toggle> _toggles = new List<Toggle>();
	
    private void Awake()
    {
        this.InitComponents();
    }
    
    private void InitComponents()
    {
        if (this._toggleGroup == null)
        {
            this._toggleGroup = GetComponent<ToggleGroup>();
            if (this._toggleGroup != null)
            {
                this._toggleGroup.GetComponentsInChildren<Toggle>(this._toggles);
            }
        }
    }

    void OnEnable()
    {
        if (this._toggleGroup != null)
        {
            // Runs on every enable, not only the first, so the group goes back to the default
            // index each time the object is enabled.
            this._toggleGroup.SetActive(this._defaultIndex);
        }
    }
}
