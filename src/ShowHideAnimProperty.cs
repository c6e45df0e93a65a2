/// <summary>
/// The RectTransform property ShowHideComponent animates between its hidden and shown values.
/// </summary>
public enum ShowHideAnimProperty {
	Scale,
	Pivot,
	Position,
	AnchorX,
	AnchorY
}
