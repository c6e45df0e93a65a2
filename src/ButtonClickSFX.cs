/*
 * Plays the configured sound preset through SFXManager whenever a click is handled.
 */
using UnityEngine;

public class ButtonClickSFX : OnClickHandler
{
    [SerializeField] SFXPreset _sfxPreset = null;

    protected override void OnClick()
    {
        SFXManager.PlaySFX(_sfxPreset);
    }
}
