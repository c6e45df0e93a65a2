/*
 * Typed handles for stored preferences: each class binds a key string to a value type through
 * PrefValue<T> and reports which PrefPrimitive storage kind it uses. An implicit conversion lets a
 * bare key string stand for a handle. PrefEnum<T> reuses the int storage of PrefInt and converts
 * between the stored int and the enum type T by boxing through object.
 */
using System;
using UnityEngine;

[Serializable]
public class PrefSecuredInt : PrefValue<int>
{
    public PrefSecuredInt(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.SecuredInt; }
    }

    /// <summary>
    /// Each conversion builds a new handle, so assigning the same key string twice gives two
    /// separate objects for one key.
    /// </summary>
    public static implicit operator PrefSecuredInt(string id)
    {
        return new PrefSecuredInt(id);
    }
}

[Serializable]
public class PrefFloat : PrefValue<float>
{
    public PrefFloat(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.Float; }
    }

    public static implicit operator PrefFloat(string id)
    {
        return new PrefFloat(id);
    }
}

[Serializable]
public class PrefSecuredFloat : PrefValue<float>
{
    public PrefSecuredFloat(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.SecuredFloat; }
    }

    public static implicit operator PrefSecuredFloat(string id)
    {
        return new PrefSecuredFloat(id);
    }
}

[Serializable]
public class PrefDouble : PrefValue<double>
{
    public PrefDouble(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.Double; }
    }

    public static implicit operator PrefDouble(string id)
    {
        return new PrefDouble(id);
    }
}

[Serializable]
public class PrefSecuredDouble : PrefValue<double>
{
    public PrefSecuredDouble(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.SecuredDouble; }
    }

    public static implicit operator PrefSecuredDouble(string id)
    {
        return new PrefSecuredDouble(id);
    }
}

[Serializable]
public class PrefString : PrefValue<string>
{
    public PrefString(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.String; }
    }

    public static implicit operator PrefString(string id)
    {
        return new PrefString(id);
    }
}

[Serializable]
public class PrefSecuredString : PrefValue<string>
{
    public PrefSecuredString(string id) : base(id)
    {
    }

    protected override PrefPrimitive Primitive
    {
        get { return PrefPrimitive.SecuredString; }
    }

    public static implicit operator PrefSecuredString(string id)
    {
        return new PrefSecuredString(id);
    }
}

[Serializable]
public class PrefEnum<T> : PrefInt where T : struct, IComparable, IConvertible, IFormattable
{
    public PrefEnum(string id) : base(id)
    {
    }

    public static implicit operator PrefEnum<T>(string id)
    {
        return new PrefEnum<T>(id);
    }
	
	public T EnumValue
	{
		get { return (T)(object)GetValue(); }
		// Unboxing the boxed T as int works only for enums whose underlying type is int; a byte-
		// or long-backed enum throws InvalidCastException here.
		set { SetValue((int)(object)value); }
	}

	public void SetValue(T value)
	{
		SetValue((int)(object)value);
	}
	
	/// <summary>
	/// A T of equal value gives true, but another PrefEnum&lt;T&gt; or a plain int gives false,
	/// since a boxed enum equals only a boxed enum of the same type.
	/// </summary>
	public override bool Equals(object value)
	{
		return EnumValue.Equals(value);
	}

	public override int GetHashCode()
	{
		System.Enum o = EnumValue as System.Enum;
		return Convert.ToInt32(o);
	}

	/// <summary>
	/// Compares the stored Value with the integer form of b, so an enum member of value 3 matches a
	/// stored 3; a must not be null, because its Value is read.
	/// </summary>
	public static bool operator ==(PrefEnum<T> a, T b)
	{
		System.Enum o = b as System.Enum;
		return a.Value == Convert.ToInt32(o);
	}
	
	public static bool operator !=(PrefEnum<T> a, T b)
	{
		System.Enum o = b as System.Enum;
		return a.Value != Convert.ToInt32(o);
	}
}
