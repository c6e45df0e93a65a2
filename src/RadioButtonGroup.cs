/*
 * Keeps only the selected button of a list enabled, optionally mirrored to a Transient int. Start
 * subscribes to that value and applies it, hooks every button's click, then refreshes the buttons.
 * A click writes the clicked index to Transient and does not change _selected itself; that happens
 * in OnTransientValue.
 */
using System.Collections.Generic;
using UnityEngine;

public class RadioButtonGroup : MonoBehaviour
{
    // SERIALIZE FIELDS

    [SerializeField] int _selected;
    [SerializeField] string _transientId;
    [SerializeField] List<UIButton> _buttons = new List<UIButton> ();

    // MONOBEHAVIOR METHODS

    void Start()
    {
        // Transient
        if (!string.IsNullOrEmpty(_transientId))
        {
            Transient.AddChangedCallback(_transientId, OnTransientValue);
            OnTransientValue(_transientId);
        }

        // Connect to Buttons
        for (int btnIx = 0; btnIx < _buttons.Count; btnIx++)
        {
            _buttons[btnIx].sigClicked += OnButtonClicked;
        }

        // Update State
        UpdateButtons();
    }

    int Selected { get { return _selected; } set { SetSelected(value); } }

    // PRIVATE METHODS
    
    void SetSelected(int selected)
    {
        if (_selected != selected)
        {
            _selected = selected;
            UpdateButtons();
        }
    }

    void UpdateButtons()
    {
        for (int btnIx = 0; btnIx < _buttons.Count; btnIx++)
        {
            // Only the button whose index equals _selected is enabled; an out-of-range value such
            // as -1 disables them all.
            _buttons[btnIx].IsDisabled = btnIx != _selected;
        }
    }

    void OnTransientValue(string id)
    {
        int value = Transient.GetInt(id, 0);
        SetSelected(value);
    }

    void OnButtonClicked(UIButton button)
    {
        int selected = _buttons.IndexOf(button);
        if (!string.IsNullOrEmpty(_transientId))
        {
            Transient.SetInt(_transientId, selected);
        }
    }
}
