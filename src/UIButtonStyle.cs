/*
 * Inspector-edited asset holding a button's look: border width, normal, disabled, selected and
 * pressed colors with matching border colors, and the scale used while pressed. Values are
 * read-only to code, and UIButton reads Color, PressedColor, DisabledColor and PressedScale. The
 * default pressed scale of 1 means no size change, and [CreateAssetMenu] adds an entry for
 * creating the asset in the editor.
 */
using UnityEngine;

[CreateAssetMenu]
public class UIButtonStyle : ScriptableObject 
{
    [SerializeField]
    private float _borderWidth = 0.1f;
    public float BorderWidth { get { return _borderWidth; } }
	[SerializeField]
	private Color _color = Color.white;
	public Color Color { get { return _color; } }
	[SerializeField]
	private Color _disabledColor = new Color(0.5f,0.5f,0.5f);
	public Color DisabledColor { get { return _disabledColor; } }


	[SerializeField]
	private Color _borderColor = Color.black;
	public Color BorderColor { get { return _borderColor; } }

	[SerializeField]
	private Color _selectedColor = Color.white;
	public Color SelectedColor { get { return _selectedColor; } }

	[SerializeField]
	private Color _selectedBorderColor = Color.black;
	public Color SelectedBorderColor { get { return _selectedBorderColor; } }

	[SerializeField]
	private float _pressedScale = 1;
	public float PressedScale { get { return _pressedScale; } }

	[SerializeField]
	private Color _pressedColor = Color.white;
	public Color PressedColor { get { return _pressedColor; } }

	[SerializeField]
	private Color _pressedBorderColor = Color.black;
	public Color PressedBorderColor { get { return _pressedBorderColor; } }
}
