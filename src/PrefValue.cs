/*
 * A typed handle on one PrefsManager key. The subclass's Primitive picks which PrefsManager getter
 * and setter the Value property routes to. The remaining members forward existence checks,
 * deletion and change callbacks for the same key.
 */
using UnityEngine;
using System;

[Serializable] public abstract class PrefValue<T>
{
    [SerializeField] string _id;

    public string Id { get { return _id; } set { SetId( value ); } }
    public T Value { get { return GetValue(); } set { SetValue(value); } }

    abstract protected PrefPrimitive Primitive { get; }

    /// <summary>
    /// Primitive is read here in the base constructor; the subclasses return a constant, so the key
    /// is registered with its storage kind before any value is read. An empty id registers nothing.
    /// </summary>
    public PrefValue( string id )
    {
        _id = id;        
                
        if ( string.IsNullOrEmpty( _id ) == false )
        {
            PrefsManager.UpdateKeyLookup( _id, Primitive );
        }
    }

    void SetId( string id )
    {
        if ( _id != id )
        {
            _id = id;
        }
    }

    public void Clear()
    {
        PrefsManager.DeleteKey( _id );
    }

    public bool IsSet
    {
        get { return PrefsManager.HasKey( _id ); }
    }

    /// <summary>
    /// The value is boxed and cast, so T must match the Primitive, and a mismatch throws
    /// InvalidCastException. An unlisted Primitive returns default(T).
    /// </summary>
    public T GetValue()
    {
        switch ( Primitive )
        {
            case PrefPrimitive.Bool: return (T)(object)PrefsManager.GetBool( _id );
            case PrefPrimitive.SecuredBool: return (T)(object)PrefsManager.GetSecuredBool( _id );

            case PrefPrimitive.Float: return (T)(object)PrefsManager.GetFloat( _id );
            case PrefPrimitive.SecuredFloat: return (T)(object)PrefsManager.GetSecuredFloat( _id );

            case PrefPrimitive.Double: return (T)(object)PrefsManager.GetDouble( _id );
            case PrefPrimitive.SecuredDouble: return (T)(object)PrefsManager.GetSecuredDouble( _id );

            case PrefPrimitive.Int: return (T)(object)PrefsManager.GetInt( _id );
            case PrefPrimitive.SecuredInt: return (T)(object)PrefsManager.GetSecuredInt( _id );

            case PrefPrimitive.String: return (T)(object)PrefsManager.GetString( _id );
            case PrefPrimitive.SecuredString: return (T)(object)PrefsManager.GetSecuredString( _id );

            default: return default(T);
        }
    }

    public void SetValue(T value)
    {
        switch ( Primitive )
        {
            case PrefPrimitive.Bool: PrefsManager.SetBool( _id, (bool)(object)value ); break;
            case PrefPrimitive.SecuredBool: PrefsManager.SetSecuredBool( _id, (bool)(object)value ); break;

            case PrefPrimitive.Float: PrefsManager.SetFloat( _id, (float)(object)value ); break;
            case PrefPrimitive.SecuredFloat: PrefsManager.SetSecuredFloat( _id, (float)(object)value ); break;

            case PrefPrimitive.Double: PrefsManager.SetDouble( _id, (double)(object)value ); break;
            case PrefPrimitive.SecuredDouble: PrefsManager.SetSecuredDouble( _id, (double)(object)value ); break;

            case PrefPrimitive.Int: PrefsManager.SetInt( _id, (int)(object)value ); break;
            case PrefPrimitive.SecuredInt: PrefsManager.SetSecuredInt( _id, (int)(object)value ); break;

            case PrefPrimitive.String: PrefsManager.SetString( _id, (string)(object)value ); break;
            case PrefPrimitive.SecuredString: PrefsManager.SetSecuredString( _id, (string)(object)value ); break;

            default: break;
        }
    }

    /// <summary>
    /// Writes only when the key is absent, so a stored false or 0 is kept.
    /// </summary>
    public void SetDefaultValue( T value )
    {
        if ( PrefsManager.HasKey( _id ) == false )
        {
            SetValue( value );
        }
    }

    public void DeleteValue()
    {
        PrefsManager.DeleteKey( _id );
    }

    /// <summary>
    /// With callImmediately set, the callback runs at once with the key id, before any change.
    /// </summary>
    public void AddChangedCallback( Action<string> callback, bool callImmediately )
    {
        PrefsManager.AddChangedCallback( _id, callback );

        if ( callImmediately )
        {
            callback( _id );
        }
    }

    public void RemoveChangedCallback( Action<string> callback )
    {
        PrefsManager.RemoveChangedCallback( _id, callback );
    }
}
