/// <summary>
/// The backing store of a Transient id; None (0) when the id was never set or read.
/// </summary>
public enum TransientType {
	None,
	Object,
	String,
	Bool,
	Float,
	Double,
	Int,
	Decimal
}
