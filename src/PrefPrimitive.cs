/// <summary>
/// The kind of value a pref key was last read or written as; None (0) for an unknown key.
/// </summary>
public enum PrefPrimitive {
	None,
	Bool,
	SecuredBool,
	Float,
	SecuredFloat,
	Double,
	SecuredDouble,
	Int,
	SecuredInt,
	String,
	SecuredString
}
