using System;

/// <summary>
/// Below are examples of typed transients that are serializable and easy to use inside the inspector.
/// 
/// Newer and future transients should inherit from this class to ensure compatibility with the inspector.
/// </summary>

/// <summary>
/// Typed Bool transient.
/// </summary>
[Serializable]
public class TransientBool : TransientValue<bool> {
	public TransientBool(string id) : base(id) {}
	/// <summary>
	/// Lets an inspector field be initialised from a plain id string, as in the class example.
	/// </summary>
	public static implicit operator TransientBool(string id) {
		return new TransientBool(id);
	}
}

/// <summary>
/// Typed Float transient.
/// </summary>
[Serializable]
public class TransientFloat : TransientValue<float> {
	public TransientFloat (string id) : base (id) {}
	/// <summary>
	/// Each conversion builds a new wrapper, so two fields from the same string are separate
	/// objects sharing one store entry.
	/// </summary>
	public static implicit operator TransientFloat (string id) {
		return new TransientFloat (id);
	}
}

/// <summary>
/// Typed Double transient.
/// </summary>
[Serializable]
public class TransientDouble : TransientValue<double> {
	public TransientDouble (string id) : base (id) {}
	public static implicit operator TransientDouble (string id) {
		return new TransientDouble (id);
	}
}

/// <summary>
/// Typed Int transient.
/// </summary>
[Serializable]
public class TransientInt : TransientValue<int> {
	public TransientInt (string id) : base (id) {}
	public static implicit operator TransientInt (string id) {
		return new TransientInt (id);
	}
}

/// <summary>
/// Typed Decimal transient.
/// </summary>
[Serializable]
public class TransientDecimal : TransientValue<decimal> {
	public TransientDecimal (string id) : base (id) {}
	public static implicit operator TransientDecimal (string id) {
		return new TransientDecimal (id);
	}
}

/// <summary>
/// Typed String transient.
/// </summary>
[Serializable]
public class TransientString : TransientValue<string> {
	/// <summary>
	/// Value on an unset id gives an empty string, since Transient.Get substitutes one for the null
	/// default.
	/// </summary>
	public TransientString (string id) : base (id) {}
	public static implicit operator TransientString (string id) {
		return new TransientString (id);
	}
}
