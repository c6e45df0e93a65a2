/*
 * A reusable asset holding a push button's normal and disabled top and shadow colours, a depth
 * value and a sound preset. PushButton reads the colours to redraw itself whenever its preset,
 * interactable or fake-disabled state changes.
 */
using UnityEngine;

[CreateAssetMenu]
public class PushButtonPreset : ScriptableObject
{
    [SerializeField]
    private SFXPreset           _sfxPreset;

    [SerializeField]
    private Color               _topColor           = Color.black;
    [SerializeField]
    private Color               _shadowColor        = Color.gray;

    [SerializeField]
    private Color               _disabledTopColor   = Color.gray;
    [SerializeField]
    private Color               _disabledShadowColor= Color.gray;

    [SerializeField]
    private float               _depth              = 5.0f;


    // Properties ============================================================
    public Color TopColor {
        get { return _topColor; }
    }
    public Color ShadowColor {
        get { return _shadowColor; }
    }
    public Color DisabledTopColor {
        get { return _disabledTopColor; }
    }
    public Color DisabledShadowColor {
        get { return _disabledShadowColor; }
    }
    public float Depth {
        get { return _depth; }
    }
    public SFXPreset SfxPreset {
        get { return _sfxPreset; }
    }
}
