/*
 * An int preference using PrefsManager's plain int storage; a key string converts to one
 * implicitly.
 */
using UnityEngine;

[System.Serializable] public class PrefInt : PrefValue<int>
{
    public PrefInt( string id ) : base( id ) { }

    public static implicit operator PrefInt(string id)
    {
        return new PrefInt( id );
    }

    protected override PrefPrimitive Primitive { get { return PrefPrimitive.Int; } }
}
