/*
 * A bool preference using PrefsManager's plain bool storage; a key string converts to one
 * implicitly.
 */
using UnityEngine;

[System.Serializable] public class PrefBool : PrefValue<bool> 
{
    public PrefBool( string id ) : base( id ) { }

    public static implicit operator PrefBool(string id)
    {
        return new PrefBool( id );
    }

    protected override PrefPrimitive Primitive { get { return PrefPrimitive.Bool; } }
}
